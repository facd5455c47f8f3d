/*
 * Shows and hides one exported UIDialog, wrapping the caller's callbacks so either button runs its
 * callback and then hides the dialog. Showing restores processing and, when both collider
 * references are set, enables the shape and applies a layer mask; hiding disables processing and
 * the shape and clears the mask to 0.
 */
using System;
using Syvelio.Foundation.Debug;
using Godot;

namespace Syvelio.Lobby;

public partial class DialogManager : Node
{
    [Export] private UIDialog _dialog;
    [Export] private CollisionShape3D _colliderShape;
    [Export] private CollisionObject3D _colliderObject;
    [Export] private uint _originalLayers = 0b0101_0000_0000_0000_0000_0001;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _dialog);

        HideDialog();
    }

    public void ShowDialog(string title, string message, Action onConfirmPressed = null, Action onCancelPressed = null,
        bool hideCancelButton = false)
    {
        _dialog.Populate(title, message, () =>
            {
                onConfirmPressed?.Invoke();
                // Runs after the callback, so a dialog the callback opens through this manager is
                // hidden again at once.
                HideDialog();
            },
            () =>
            {
                onCancelPressed?.Invoke();
                HideDialog();
            },
            hideCancelButton);

        _dialog.ProcessMode = ProcessModeEnum.Inherit;
        _dialog.Show();
        if (_colliderShape != null && _colliderObject != null)
        {
            _colliderShape.Disabled = false;
            _colliderObject.CollisionLayer = 0b0101_0000_0000_0000_0000_0001;
        }
    }

    public void HideDialog()
    {
        _dialog.Hide();
        _dialog.ProcessMode = ProcessModeEnum.Disabled;
        if (_colliderShape != null && _colliderObject != null)
        {
            _colliderShape.Disabled = true;
            _colliderObject.CollisionLayer = 0;
        }
    }

    public UIDialog CurrentDialog() => _dialog;
}
