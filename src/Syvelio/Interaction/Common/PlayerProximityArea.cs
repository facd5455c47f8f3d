/*
 * Tracks which remote players overlap this 3D area, with the player layer added to its collision
 * mask. The base class's enter and exit checks admit only PlayerCollider areas, keep PlayersInArea
 * free of duplicates and raise the matching event. When the active state changes, the list is
 * rebuilt from the current overlaps without raising events.
 */
using Godot;
using Syvelio.Player.Common;
using Syvelio.Physics;

namespace Syvelio.Interaction.Common;

public partial class PlayerProximityArea : BaseProximityArea3D
{
    public Godot.Collections.Array<RemotePlayer> PlayersInArea { get; private set; } = [];

    public override void _EnterTree()
    {
        base._EnterTree();
        // The bitwise OR keeps any layers already set in the mask.
        CollisionMask |= Layers.Player;
    }

    public override void _Ready()
    {
        base._Ready();
        OnActiveStateChanged += ForceUpdatePlayersInArea;
    }

    protected override bool CheckEnter(object type)
    {
        if (type is not PlayerCollider player)
            return false;

        // Returning false for a player already listed blocks a second Enter, so each player
        // appears once.
        return !PlayersInArea.Contains(player.GetRemotePlayer());
    }

    protected override bool CheckExit(object type)
    {
        if (type is not PlayerCollider player)
            return false;

        return PlayersInArea.Contains(player.GetRemotePlayer());
    }

    protected override void Enter(object type)
    {
        var player= ((PlayerCollider)type).GetRemotePlayer();
        PlayersInArea.Add(player);
        OnEnterProximityArea?.Invoke(player);
    }

    protected override void Exit(object type)
    {
        var player = ((PlayerCollider)type).GetRemotePlayer();
        PlayersInArea.Remove(player);
        OnExitProximityArea?.Invoke(player);
    }
    public delegate void ProximityAreaEventArgs(RemotePlayer remotePlayer);
    public event ProximityAreaEventArgs OnEnterProximityArea;
    public event ProximityAreaEventArgs OnExitProximityArea;

    private void ForceUpdatePlayersInArea(bool active)
    {
        var overlappingAreas = GetOverlappingAreas();
        var playersInArea = new Godot.Collections.Array<RemotePlayer>();
        foreach(var area in overlappingAreas)
        {
            if (area is not PlayerCollider player) 
                continue;
            playersInArea.Add(player.GetRemotePlayer());
        }
        
        // The whole list is replaced, and no enter or exit events are raised for players gained or
        // lost.
        PlayersInArea = playersInArea;
    }

}
