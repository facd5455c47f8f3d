/*
 * Networked node that represents one player's presence in a cross-room session and replicates two
 * values: the room name and the map area the player is closest to. _Ready builds a synchronizer
 * over the properties from GetSynchronizableProperties, and only the peer with multiplayer
 * authority runs _Process. That peer recomputes MapAreaName every frame from the local player's
 * head position, and the synchronizer carries it to the other peers.
 */
using System.Collections.Generic;
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.Common;
using Syvelio.Synchronisation;
using Syvelio.UI.Clipboard.Map;

namespace Syvelio.CrossRoom;

[GlobalClass]
public partial class CrossRoomPlayer : Node, ISynchronizable
{
    private readonly ILocalPlayerService _localPlayerService;
    private readonly IMapService _mapService;

    /// <summary>
    /// Both services are fetched here, so they must be registered with AppServiceLocator before any
    /// instance is created, including instances built by the spawner.
    /// </summary>
    public CrossRoomPlayer(string playerName, string roomName)
    {
        RoomName = roomName;
        PlayerName = playerName;
        _localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();
        _mapService = AppServiceLocator.Get<IMapService>();
    }

    public string RoomName { get; set; }
    public StringName MapAreaName { get; private set; }

    public string PlayerName { get; }
    public int PeerId { get; set; }

    public override void _Ready()
    {
        SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());

        // let the authority handle the processing
        SetProcess(IsMultiplayerAuthority());
    }

    public override void _Process(double delta)
    {
        // Throws every frame while no local player data source exists, because a missing head
        // position cannot be turned into an area.
        Vector3 playerPosition = _localPlayerService.LocalPlayerSyncDataSource?.HeadGlobalTransform.Origin ?? 
                                 throw new System.InvalidOperationException($"CrossRoomPlayer: Expected local player to be present, but found none.");
        

        MapAreaName = _mapService.GetClosestAreaSpawnPointGroup(GetTree(), playerPosition);
    }

    /// <summary>
    /// Property names here must match real members, since the synchronizer looks them up by name;
    /// adding a replicated field means adding a line here.
    /// </summary>
    public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        yield return new SynchronizableProperty(nameof(CrossRoomPlayer.RoomName), false, this);
        yield return new SynchronizableProperty(nameof(CrossRoomPlayer.MapAreaName), false, this);
    }
}
