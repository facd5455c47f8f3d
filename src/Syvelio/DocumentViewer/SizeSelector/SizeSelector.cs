/*
 * Lets a user pick one of three preset sizes for a target 3D node through toggle buttons and keeps
 * that choice in step across multiplayer peers. A pressed button sends an RPC to peer 1, and the
 * multiplayer authority applies it by assigning CurrentSizeEnum. On a real change, that setter
 * raises OnSizeSelectionChanged, rescales the target and re-marks the buttons. The new scale is
 * the stored initial size times the factor from SizeSelectorSize.
 */
using System;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactions;

namespace Syvelio.DocumentViewer.SizeSelector;

public partial class SizeSelector : Control
{
    [Export] private Node3D _targetNode3D;
    [Export] private BaseButton _largeButton;
    [Export] private BaseButton _mediumButton;
    [Export] private BaseButton _smallButton;

    [Export]
    private SizeSelectorEnum CurrentSizeEnum
    {
        get => _currentSizeEnum;
        set
        {
            var prev = _currentSizeEnum;

            _currentSizeEnum = value;

            // Assigning the current value does nothing, so repeated requests for the same size
            // neither rescale nor raise the event.
            if (prev != _currentSizeEnum)
            {
                OnSizeSelectionChanged?.Invoke(_currentSizeEnum);
                SetSize(_currentSizeEnum);
                SetToggleButtonPressed(_currentSizeEnum);
            }
        }
    }

    public event Action<SizeSelectorEnum> OnSizeSelectionChanged;

    private SizeSelectorEnum _currentSizeEnum = SizeSelectorEnum.Large;
    /// <summary>
    /// This is the base scale that the preset factors multiply; it is taken from the target in
    /// _Ready and can be replaced through Initialize.
    /// </summary>
    private Vector3 _initialSize = Vector3.One;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _largeButton);
        AssertionExceptionCustom.AssertNotNull(this, _mediumButton);
        AssertionExceptionCustom.AssertNotNull(this, _smallButton);

        if (_targetNode3D != null)
            _initialSize = _targetNode3D.Scale;

        _largeButton.Toggled += on => SendSetSizeToggleRpcOnButtonToggled(on, SizeSelectorEnum.Large);
        _mediumButton.Toggled += on => SendSetSizeToggleRpcOnButtonToggled(on, SizeSelectorEnum.Medium);
        _smallButton.Toggled += on => SendSetSizeToggleRpcOnButtonToggled(on, SizeSelectorEnum.Small);

        // The default Large never passes the setter's change check, so the target is scaled
        // explicitly here.
        SetSize(CurrentSizeEnum);
    }

    public void Initialize(SizeSelectorEnum? size, Vector3 initialSize)
    {
        if (size == null) return;
        if (_targetNode3D == null) return;

        // This is stored before the size so the setter scales from the new base; if size equals
        // the current value, nothing is rescaled.
        _initialSize = initialSize;
        CurrentSizeEnum = size.Value;
    }

    private void SetSizeToggle(SizeSelectorEnum value)
    {
        // Peers that are not the multiplayer authority ignore the request.
        if (!this.IsMultiplayerAuthority()) return;
        
        CurrentSizeEnum = value;
    }

    private void SendSetSizeToggleRpcOnButtonToggled(bool isOn, SizeSelectorEnum sizeEnum)
    {
        // If isOn is false it doesnt perform the RPC call.
        if (isOn)
        {
            // Peer 1 is the server in Godot's high-level multiplayer, and CallLocal also runs the
            // method when this peer is the server. Released buttons send nothing.
            RpcId(1, MethodName.SetSizeToggleRpc, (int)sizeEnum);
        }
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void SetSizeToggleRpc(int value)
    {
        SetSizeToggle((SizeSelectorEnum)value);
    }

    private void SetSize(SizeSelectorEnum size)
    {
        if (_targetNode3D == null) return;

        SetSize(SizeSelectorSize.GetSize(size));
    }

    private void SetSize(float size)
    {
        if (_targetNode3D == null) return;

        if (_targetNode3D is Interactable interactable)
        {
            var grabInteraction = interactable.GetNode<GrabInteraction>("GrabInteraction");

            // The grab transform is scaled in place, so the factor is relative: target size
            // divided by current scale. For example, with initial X 1, current X 4 and Small (1),
            // the X factor is 1 / 4 * 1 = 0.25.
            var vectorSize = new Vector3(
                _initialSize.X / _targetNode3D.Scale.X * size,
                _initialSize.Y / _targetNode3D.Scale.Y * size,
                _initialSize.Z / _targetNode3D.Scale.Z * size
            );

            grabInteraction.TransformPredictedOrServer =
                grabInteraction.TransformPredictedOrServer.ScaledLocal(vectorSize);
        }
        else
        {
            // Depth keeps its current value, and only X and Y follow the preset.
            _targetNode3D.Scale = new Vector3(
                _initialSize.X * size,
                _initialSize.Y * size,
                _targetNode3D.Scale.Z
            );
        }
    }

    private void SetToggleButtonPressed(SizeSelectorEnum sizeEnum)
    {
        // Clearing all three first leaves exactly one pressed. SetPressedNoSignal keeps Toggled
        // from firing, which would otherwise send another RPC.
        _largeButton.SetPressedNoSignal(false);
        _mediumButton.SetPressedNoSignal(false);
        _smallButton.SetPressedNoSignal(false);

        switch (sizeEnum)
        {
            case SizeSelectorEnum.Large:
                _largeButton.SetPressedNoSignal(true);
                break;
            case SizeSelectorEnum.Medium:
                _mediumButton.SetPressedNoSignal(true);
                break;
            case SizeSelectorEnum.Small:
                _smallButton.SetPressedNoSignal(true);
                break;
        }
    }
}
