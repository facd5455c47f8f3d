/*
 * Declares a service that holds the local player's loading screen and synced-properties source
 * through register and unregister pairs. It also has settable slots for the current movement
 * override and for an untyped mouse-mode visibility request object.
 */
using Godot;
using Syvelio.App.LoadingScreen;
using Syvelio.Player.PC;

namespace Syvelio.Player.Common;

public interface ILocalPlayerService
{
    LocalPlayerSyncedProperties LocalPlayerSyncDataSource { get; }
    LoadingScreen LoadingScreen { get; }
    void RegisterLoadingScreen(LoadingScreen instance);
    void UnRegisterLoadingScreen(LoadingScreen instance);
    void RegisterLocalPlayerSyncDataSource(LocalPlayerSyncedProperties instance);
    void UnRegisterLocalPlayerSyncDataSource(LocalPlayerSyncedProperties instance);
    IMovementOverride CurrentMovementOverride { get; set; }
    object CurrentMouseModeVisibleRequest { get; set; }
}
