/*
 * Moves the player to an exported target node's global position and rotation when the button is
 * pressed, optionally fading first. It does this through a teleport service that _Ready fetches
 * from the app service locator.
 */
using System.Threading.Tasks;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.Common.Teleport;
using static Syvelio.Foundation.Debug.AssertionExceptionCustom;

namespace Syvelio.UI.TeleportButton;

public partial class TeleportButton : Control
{
    [Export] private Button _teleportButton;
    [Export] private Node3D _teleportTo;
    [Export] private bool _fadeBeforeMovingThePlayer;

    private ITeleportService _teleportService;

    public override void _Ready()
    {
        this.AssertNotNull(_teleportButton);
        this.AssertNotNull(_teleportTo);

        _teleportButton.Pressed += OnTeleportPressed;

        _teleportService = AppServiceLocator.Get<ITeleportService>();
    }

    public override void _ExitTree()
    {
        _teleportButton.Pressed -= OnTeleportPressed;
    }

    private void OnTeleportPressed()
    {
        // The returned task is not awaited, so focus is released right away while the teleport may
        // still be running.
        OnTeleportPressedAsync();
        _teleportButton.ReleaseFocus();
    }

    private async Task OnTeleportPressedAsync()
    {
        await _teleportService.TeleportPlayer(
            _teleportTo.GlobalPosition,
            _teleportTo.GlobalRotation,
            _fadeBeforeMovingThePlayer);
    }
}
