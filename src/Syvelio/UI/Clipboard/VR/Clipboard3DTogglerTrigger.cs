using Godot;


using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.Common;
using Syvelio.Sounds;
using Syvelio.Session;
using Syvelio.UI.Clipboard.Map;
using Syvelio.UI.Clipboard.PC;
using Syvelio.Utilities;

namespace Syvelio.UI.Clipboard.VR;

/// <summary>
/// Responsible for triggering the clipboard toggle action when the player presses a specific button.
/// This script acts as a bridge between user input and the clipboard toggler's functionality.
/// </summary>
public partial class Clipboard3DTogglerTrigger : Node
{
    [Export]
    private XRCamera3D _playerCamera;
    [Export]
    private Node3D _clipboardPivotLeft;
    [Export]
    private Node3D _clipboardPivotRight;
    [Export]
    private bool _isClipboardGrabbable;

    private Clipboard3DToggler _clipboard3DToggler;

    /// <summary>
    /// A clipboard that is only visible on client side.
    /// Used when local player is a spectator-type player.
    /// </summary>
    private Node3D _instantiatedClipboard;
    
    private ISoundEffectService _soundEffectService;
    private IMapService        _mapService;

	
    /// <summary>
    /// Sets the reference to the Clipboard3DToggler script.
    /// </summary>
    public void SetClipboard3DToggler(Clipboard3DToggler toggler)
    {
        this._clipboard3DToggler = toggler;
    }

    public override void _Ready()
    {
        _soundEffectService = AppServiceLocator.Get<ISoundEffectService>();
        _mapService         = AppServiceLocator.Get<IMapService>();
        
        _mapService.OnBeforeTeleported += MapServiceOnBeforeTeleported;

        AppServiceLocator.Get<IAppEventService>().OnSessionEnded += OnServerDisconnected;
    }

    public override void _ExitTree()
    {
        if (_mapService != null)
        {
            _mapService.OnBeforeTeleported -= MapServiceOnBeforeTeleported;
            AppServiceLocator.Get<IAppEventService>().OnSessionEnded -= OnServerDisconnected;
            RequestReady();
        }
    }

    /// <summary>
    /// Responsible for checking if user has pressed the designated button to show virtual clipboard.
    /// </summary>
    private void OnButtonPressed(bool isLeft)
    {
        // Toggle the clipboard visibility
        if (this._clipboard3DToggler == null)
        {
            // Presses before SetClipboard3DToggler has been called are ignored, and no sound
            // plays.
            return;
        }

        Node3D clipboardPivot = isLeft ? _clipboardPivotLeft : _clipboardPivotRight;
        Vector3 playerPosition = _playerCamera.GlobalTransform.Origin;

        if (_isClipboardGrabbable)
        {
            // In grabbable mode the toggler shows and places the clipboard, using the camera
            // position and the pressed hand's pivot position.
            _clipboard3DToggler.Toggle(playerPosition, clipboardPivot.GlobalTransform.Origin, isLeft);
        }
        else
        {
            ToggleClientOnlyClipboard(isLeft);
        }

        // Plays on both paths, even when ToggleClientOnlyClipboard returns early because no
        // clipboard scene is set.
        _soundEffectService?.PlayClipboardToggle();
    }
    
    /// <summary>
    /// Responsible for checking if user has released the designated button to hide virtual clipboard.
    /// </summary>
    private void OnButtonReleased(bool isLeft)
    {
        if (this._clipboard3DToggler == null)
        {
            return;
        }
        
        // Releasing only disengages through the toggler. The client-only clipboard stays open
        // until a press, a teleport or the session end.
        _clipboard3DToggler.DisengageClipboard(isLeft);
    }
    
    /// <summary>
    /// Responsible for showing or hiding the clipboard that is only visible on client side.
    /// </summary>
    private void ToggleClientOnlyClipboard(bool isLeft)
    {
        if (_clipboard3DToggler == null || _clipboard3DToggler.ClipboardScene == null)
        {
            return;
        }

        Node3D clipboardPivot = isLeft ? _clipboardPivotLeft : _clipboardPivotRight;
        
        var remotePlayer = _clipboard3DToggler.GetParentOfType<RemotePlayer>();

        // A hidden clipboard skips this block and is shown again in the pressed hand.
        if ((_instantiatedClipboard != null) && (_instantiatedClipboard.IsVisible()))
        {
            // Pressing the button of the hand holding the clipboard closes it;
            // the other hand closes it and opens it again in that hand.
            if (_instantiatedClipboard.GetParentNode3D() == clipboardPivot)
            {
                CloseClientOnlyClipboard();
                
                if (remotePlayer != null)
                {
                    // Only a close by the same hand clears the flag. A hand switch leaves it set,
                    // and the callback below sets it again.
                    remotePlayer.IsShowingClipboard = false;
                }
                
                return;
            }
            else
            {
                CloseClientOnlyClipboard();
            }            
        }
        
        // In theory the instantiated clipboard could get despawned or something
        // Just make sure it doesn't go invalid.
        if ((_instantiatedClipboard == null) || (!GodotObject.IsInstanceValid(_instantiatedClipboard)))
        {
            // Instantiate the clipboard only once since the object is reused every time.
            _instantiatedClipboard = new Node3D();
            // The wrapper holds the scene instance as its only child, so index 0 below finds it.
            Node3D newClipboardInstance = _clipboard3DToggler.ClipboardScene.Instantiate() as Node3D;
            _instantiatedClipboard.AddChild(newClipboardInstance);
            clipboardPivot.AddChild(_instantiatedClipboard);
        }
        
        // Assumes the scene root is a ClipboardGrabbable. The callback waits for any close started
        // above, so the clipboard is never moved between hands mid-animation.
        ClipboardGrabbable clipboardGrabbable = _instantiatedClipboard.GetChild<ClipboardGrabbable>(0);

        // Wait for the existing animation on closing the clipboard to finish.
        clipboardGrabbable.RunAfterAnimationFinished(() =>
        {
            // Move the clipboard under the pivot of the hand that was used.
            if (_instantiatedClipboard.GetParent() != clipboardPivot)
            {
                // After a hand switch, a reused wrapper still hangs under the other hand's pivot.
                // A new wrapper is already under the pressed one.
                _instantiatedClipboard.GetParent().RemoveChild(_instantiatedClipboard);
                clipboardPivot.AddChild(_instantiatedClipboard);                
            }

            _instantiatedClipboard.SetName($"(Spawned) {_instantiatedClipboard.Name}");
            // Resets a fixed tilt of -30 degrees about X, relative to the pivot, on every open.
            _instantiatedClipboard.SetRotationDegrees(new Vector3(-30, 0, 0));
            
            // Searches all descendants and takes the first match, so the scene must contain a
            // Clipboard2D.
            Clipboard2D clipboard2D = _instantiatedClipboard.GetChildrenOfType<Clipboard2D>(true)[0];
            var currentTab = clipboard2D.Controller.GetCurrentTab();

            if (currentTab != null)
            {
                // Last tab will also trigger on enter so we can skip it manually here.
                clipboard2D.Controller.GoToTab(currentTab, false);
            }
            
            // Disable the collisions since we won't grab these on a client
            foreach (CollisionShape3D collisionShape in clipboardGrabbable.GetChildrenOfType<CollisionShape3D>(false))
            {
                // This is redone on every open because the instance is reused.
                collisionShape.Disabled = true;
            }
            
            // Shown before Enter so the enter animation is visible.
            _instantiatedClipboard.Visible = true;

            clipboardGrabbable.Enter(null);

            if (remotePlayer != null)
            {
                remotePlayer.IsShowingClipboard = true;
            }
        });
    }

    /// <summary>
    /// Responsible for hiding the clipboard that is only visible on client side.
    /// </summary>
    private void CloseClientOnlyClipboard()
    {
        if (_instantiatedClipboard == null)
        {
            return;
        }

        // Wait for the grab animation to finish
        _instantiatedClipboard.GetChild<ClipboardGrabbable>(0).Exit(() =>
        {
            _instantiatedClipboard.Visible = false;
        });
    }

    private void MapServiceOnBeforeTeleported()
    {
        // If the clipboard in hand is visible and we are teleporting, close it.
        // We're making an assumption here that teleporting will alter the player's position significantly that
        // the distance is considered too far. In theory we could measure the distance between player and clipboard
        // to make sure it's within handling distance (too far away would cause the clipboard anim to strain)
        if (_instantiatedClipboard == null || !GodotObject.IsInstanceValid(_instantiatedClipboard) || !_instantiatedClipboard.Visible)
        {
            return;
        }

        // Presses with the hand currently holding it, so the same-hand close branch runs and the
        // toggle sound plays.
        OnButtonPressed(_instantiatedClipboard.GetParent() == _clipboardPivotLeft);
    }

    private void OnServerDisconnected(SessionEndedReason endedReason)
    {
        Node3D instantiatedClipboard = _instantiatedClipboard;
        
        // Closes only an open, still-valid clipboard, through the same press path as a teleport.
        if (GodotObject.IsInstanceValid(instantiatedClipboard) && instantiatedClipboard.Visible)
        {
            OnButtonPressed(_instantiatedClipboard.GetParent() == _clipboardPivotLeft);
        }
    }
}
