/*
 * Editor dialog that asks for a Scaleway secret key and hands it back to async code. GetSecretKey
 * pops the dialog up and awaits a TaskCompletionSource, which the Confirmed and Canceled handlers
 * wired in _Ready complete, so _Ready must have run before the first call. ShowWarning adds or
 * removes a login-failure label that _Ready creates but leaves out of the layout, which lets a
 * caller prompt again after a rejected key.
 */
using Godot;
using Syvelio.Foundation.Debug;
using System;
using System.Threading.Tasks;

namespace Syvelio.Editor.Export.AgonesServer;

[Tool]
public partial class ScalewayApiDialog : AcceptDialog
{
    private TaskCompletionSource<string> _tcs;
    private VBoxContainer _vBoxContainer;
    private Label _warningLabel;

    public async Task<string> GetSecretKey()
    {
        // Each call replaces the previous source, so the handlers only complete the latest
        // awaiter.
        _tcs = new TaskCompletionSource<string>();
        PopupCentered();
        // Confirmed sets a result; cancelling or closing the dialog cancels this task.
        return await _tcs.Task;
    }

    public void ShowWarning(bool show)
    {
        AssertionExceptionCustom.AssertNotNull(this, _vBoxContainer);
        if (show)
        {
            _vBoxContainer.AddChild(_warningLabel);
            return;
        }
        _vBoxContainer.RemoveChild(_warningLabel);
    }

    public override void _Ready()
    {
        Title = "Scaleway API Configuration";
        Size = new Vector2I(300, 150);

        _vBoxContainer = new()
        {
            SizeFlagsHorizontal = Control.SizeFlags.ExpandFill,
            SizeFlagsVertical = Control.SizeFlags.ExpandFill
        };

        HBoxContainer hBoxContainer = new();

        Label label = new()
        {
            Text = "Secret Key: ",
        };

        LineEdit secretKeyInput = new()
        {
            PlaceholderText = "Secret Key",
            SizeFlagsHorizontal = Control.SizeFlags.ExpandFill,
            Secret = true,
            SecretCharacter = "*",
        };

        hBoxContainer.AddChild(label);
        hBoxContainer.AddChild(secretKeyInput);

        _warningLabel = new()
        {
            Text = "Failed to login to Scaleway, \nplease ensure the correct Secret Key.",
            Modulate = Colors.OrangeRed,
        };

        _vBoxContainer.AddChild(hBoxContainer);

        AddChild(_vBoxContainer);

        Confirmed += () =>
        {
            // The typed text is read when the dialog is confirmed, not when it opens.
            _tcs?.SetResult(secretKeyInput.Text);
        };

        Canceled += () =>
        {
            // Awaiting callers then get a TaskCanceledException instead of a string, and
            // TrySetCanceled leaves an already completed task as it is.
            _tcs?.TrySetCanceled();
        };
    }
}
