/*
 * Lets a popup control the mouse-visible request on the local player service. Showing the popup
 * sets the request to itself, and the close button hides it and clears the request only while this
 * popup still holds it.
 */
using Godot;
using Godot.Bridge;
using Godot.NativeInterop;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.Common;

namespace VALLANOR.VALLANOR.Scripts;

[GlobalClass]
public partial class SimplePopup : Control
{
    [Export] private Button _closeButton;
    private readonly ILocalPlayerService _localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _closeButton);
        VisibilityChanged += () =>
        {
            if (IsVisible())
                _localPlayerService.CurrentMouseModeVisibleRequest = this;
        };
        _closeButton.Pressed += () =>
        {
            Hide();
            // The check avoids clearing a request that another object took over after this popup
            // was shown.
            if (_localPlayerService.CurrentMouseModeVisibleRequest == this)
                _localPlayerService.CurrentMouseModeVisibleRequest = null;
        };
    }
}
