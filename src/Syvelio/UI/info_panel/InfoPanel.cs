/*
 * Fades a content panel in and out and shares its open state across the multiplayer session.
 * IsOpened is registered with a MultiplayerSynchronizer, and only the authority changes it; other
 * peers send their requests by RPC to peer 1. Local changes and received synchronizations both
 * emit PanelStateChanged and run the fade tween.
 */
using Godot;
using System.Collections.Generic;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;

namespace Syvelio.UI.info_panel;

public partial class InfoPanel : Control, ISynchronizable
{
    [Export(PropertyHint.None, "")]
    private bool _openByDefault = false;
    [Export(PropertyHint.None, "")]
    private float _transitionDuration = 1f;
    [Export(PropertyHint.None, "")]
    private Control _panelContent;

    private Vector2 _originalPanelSize;
    /// <summary>
    /// Current fade tween; it is killed before each new fade and on exit, so two tweens never drive
    /// modulate at the same time.
    /// </summary>
    private Tween _tween;
    
	private MultiplayerSynchronizer _synchronizer;

	[Signal]
	public delegate void PanelStateChangedEventHandler(bool isOpened);
	public bool IsOpened { get; private set; }

	[Signal]
	public delegate void TweenAnimationFinishedEventHandler();
	
    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _panelContent);
        
        _originalPanelSize = _panelContent.Size;
		_synchronizer = SynchronizationUtils.CreateSynchronizer<InfoPanel>(
			this,
			GetSynchronizableProperties());
		_synchronizer.Synchronized += OnSynchronized;
		_synchronizer.DeltaSynchronized += OnSynchronized;
		
		// Only the authority sets the default; other peers keep false until a synchronization
		// arrives.
		if (IsMultiplayerAuthority())
		{
			IsOpened = _openByDefault;	
		}
		
		// Sets alpha without animating, so the panel does not fade on load; node visibility is
		// left as it is in the scene.
		ApplyVisualImmediate();
    }

    public override void _ExitTree()
    {
	    AssertionExceptionCustom.AssertNotNull(this, _synchronizer);
		_synchronizer.Synchronized -= OnSynchronized;
		_synchronizer.DeltaSynchronized -= OnSynchronized;
	    
        _tween?.Kill();
    }

    public void Toggle()
    {
        SetVisibility(open: !IsOpened);
    }

    public void SetVisibility(bool open)
    {
        if (!IsMultiplayerAuthority())
        {
            // A non-authority peer changes nothing locally; its view updates only when the synced
            // IsOpened arrives through OnSynchronized.
            RpcId(1, nameof(ServerSetVisibility), open);
            return;
        }

        IsOpened = open;
        EmitSignal(SignalName.PanelStateChanged, IsOpened);
        ApplyVisual();
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void ServerSetVisibility(bool open)
    {
        // AnyPeer lets any peer call this, so a call that lands on a non-authority peer is
        // dropped.
        if (!IsMultiplayerAuthority()) return;

        IsOpened = open;
        EmitSignal(SignalName.PanelStateChanged, IsOpened);
        ApplyVisual();
    }

    private void ApplyVisual()
    {
	    _tween?.Kill();

	    if (IsOpened)
	    {
		    // Shown before fading in so the fade can be seen; hiding on close waits for the tween
		    // callback below.
		    _panelContent.SetVisible(true);
	    }

			 _tween = CreateTween();
			 _tween.Finished += EmitSignalTweenAnimationFinished;
	    _tween.SetTrans(Tween.TransitionType.Cubic);
	    _tween.SetEase(Tween.EaseType.Out);

	   var visibility = IsOpened
		   ? new Color(1, 1, 1, 1)
		   : new Color(1, 1, 1, 0);
	    
	   _tween.TweenProperty(_panelContent, "modulate", visibility, _transitionDuration);
	   _tween.TweenCallback(Callable.From(() => {
		   // Runs after the fade and reads IsOpened at that point. For example, closing with a
		   // duration of 1 takes alpha from 1 to 0 over one second and then hides the content.
		   _panelContent.SetVisible(IsOpened);
	   }));
    }
    
    private void ApplyVisualImmediate()
    {
        _panelContent.Modulate=  IsOpened
            ? new Color(1, 1, 1, 1)
            : new Color(1, 1, 1, 0);
    }

	private void OnSynchronized()
	{
		// Runs on each full or delta sync without comparing against the previous value, so
		// listeners can receive the same state again.
		EmitSignal(SignalName.PanelStateChanged, IsOpened);
		ApplyVisual();
	}
	
	public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		// IsOpened is the only replicated property; tween progress is not shared between peers.
		yield return new SynchronizableProperty(nameof(IsOpened), false, this);
	}
}
