using System;
using System.Collections.Generic;
using Godot;
using Syvelio.CrossRoom;

namespace Syvelio.UI.Clipboard.Map;

/// <summary>
/// Keeps track of the map provider for the current scene and the players in each map area.
/// </summary>
public interface IMapService
{
    /// <summary>
    /// Event to notify when a MapProvider is registered, through <see cref="RegisterMapProvider(MapProvider)"/>.
    /// </summary>
    event Action<MapProvider> MapProviderAdded;
    
    /// <summary>
    /// Event to notify when a MapProvider is unregistered, through <see cref="UnregisterMapProvider(MapProvider)"/>.
    /// </summary>
    event Action<MapProvider> MapProviderRemoved;

    /// <summary>
    /// Returns the current MapProvided, if any.
    /// </summary>
    MapProvider CurrentMapProvider { get; }

    /// <summary>
    /// Raised by BeforeTeleported, before a map-driven teleport.
    /// </summary>
    event Action OnBeforeTeleported;

    /// <summary>
    /// Returns players in given areaName.
    /// </summary>
    /// <param name="areaName"></param>
    /// <returns></returns>
    IEnumerable<CrossRoomPlayer> GetPlayersInArea(string roomName, StringName areaName);

    /// <summary>
    /// Used to register a MapProvider, but also triggers event <see cref="MapProviderAdded"/>.
    /// </summary>
    /// <param name="mapProvider"></param>
    void RegisterMapProvider(MapProvider mapProvider);

    /// <summary>
    /// Used to unregister a MapProvider, but also triggers event <see cref="MapProviderRemoved"/>.
    /// </summary>
    /// <param name="mapProvider"></param>
    void UnregisterMapProvider(MapProvider mapProvider);
    /// <summary>
    /// Returns the spawn-point group of the map area closest to globalPosition.
    /// </summary>
    StringName GetClosestAreaSpawnPointGroup(SceneTree sceneTree, Vector3 globalPosition);
    void BeforeTeleported();
}
