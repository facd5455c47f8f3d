using Godot;
using Syvelio.App.LoadingScreen;
using Syvelio.Player.PC;

namespace Syvelio.Player.Common;

public class LocalPlayerService : ILocalPlayerService
{
    public LoadingScreen? LoadingScreen { get; private set; }
    public LocalPlayerSyncedProperties? LocalPlayerSyncDataSource { get; private set; }

    private IMovementOverride? _currentMovementOverride;

    public IMovementOverride? CurrentMovementOverride
    {
        get
        {
            // Discard stale reference if the override was destroyed externally (e.g. a controlled controller).
            if (_currentMovementOverride is GodotObject godotObject && !GodotObject.IsInstanceValid(godotObject))
            {
                _currentMovementOverride = null;
            }

            return _currentMovementOverride;
        }
        set
        {
            // Setting the same override again is a no-op, so it is not removed and re-added.
            if (_currentMovementOverride == value)
            {
                return;
            }

            // The old override is told it is removed before the new one is told it is added.
            _currentMovementOverride?.OnMovementOverrideRemoved();
            _currentMovementOverride = value;
            _currentMovementOverride?.OnMovementOverrideAdded();
        }
    }

    // when we are doing a mouse mode visible request, we don't actually need that controller anymore, it is the 
    // component who requested it.  We need to handle resetting this when the controller is disabled.
    private object? _currentMouseModeVisibleRequest;

    public object? CurrentMouseModeVisibleRequest
    {
        get
        {
            // Discard stale reference if the object was destroyed externally.
            if (_currentMouseModeVisibleRequest is Godot.GodotObject godotObject && !Godot.GodotObject.IsInstanceValid(godotObject))
            {
                _currentMouseModeVisibleRequest = null;
            }

            return _currentMouseModeVisibleRequest;
        }
        set
        {
            _currentMouseModeVisibleRequest = value;
        }
    }

    public void RegisterLoadingScreen(LoadingScreen instance)
    {
        LoadingScreen = instance;
    }

    public void UnRegisterLoadingScreen(LoadingScreen instance)
    {
        // Only the registered instance may clear itself, so a late unregister from an old instance
        // does not erase a newer registration.
        if (LoadingScreen == instance)
        {
            LoadingScreen = null;
        }
    }

    public void RegisterLocalPlayerSyncDataSource(LocalPlayerSyncedProperties instance)
    {
        LocalPlayerSyncDataSource = instance;
    }

    public void UnRegisterLocalPlayerSyncDataSource(LocalPlayerSyncedProperties instance)
    {
        // Same rule as the loading screen: an unregister from a replaced instance is ignored.
        if (LocalPlayerSyncDataSource == instance)
        {
            LocalPlayerSyncDataSource = null;
        }
    }
}
