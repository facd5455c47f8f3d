/*
 * Turns its parent Button into a teleport trigger. In _Ready it resolves the event, loading-screen
 * and map services and subscribes to the parent's Pressed signal. A press then notifies the map
 * service and requests a teleport to the exported room and spawn point group, but only while the
 * loading screen's fade state is Clear.
 */
using Godot;
using Syvelio.App;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.UI.Clipboard.Map;

/// <summary>
/// A button that automatically teleports to a spawn point group on press.
/// </summary>
[GlobalClass]
public partial class MapAreaTeleportButton : Node
{
    [Export]
    private StringName _spawnPointGroup;

    [Export]
    private string _roomName;

    protected StringName SpawnPointGroup => _spawnPointGroup;
    protected StringName RoomName => _roomName;

    private IAppEventService _appEventService;
    private IAppLoadingScreen _appLoadingScreen;
    private IMapService _mapService;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _spawnPointGroup);

        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _appLoadingScreen = AppServiceLocator.Get<IAppLoadingScreen>();
        _mapService = AppServiceLocator.Get<IMapService>();

        // GetParent<Button> requires the direct parent to be a Button.
        GetParent<Button>().Pressed += OnPressed;
    }

    protected virtual void OnPressed()
    {
        // Presses in any other fade state are dropped, not queued.
        if (_appLoadingScreen.FadeState == Syvelio.App.LoadingScreen.AppLoadingScreen.FadeState.Clear)
        {
            // This runs before the teleport request, so OnBeforeTeleported listeners run first.
            _mapService.BeforeTeleported();
            _appEventService.TeleportToSpawnPointGroup(_roomName, _spawnPointGroup);
        }
    }
}
