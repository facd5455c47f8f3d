/*
 * Tracks the remote players that RemotePlayer nodes register when entering the scene tree and
 * unregister when leaving, and raises an event after each add or remove.
 */
using System.Collections.Generic;

namespace Syvelio.Player.Common;

public class RemotePlayerService : IRemotePlayerService
{
    private readonly HashSet<RemotePlayer> _players = [];

    public IReadOnlyCollection<RemotePlayer> Players => _players;

    public event OnRemotePlayerChanged OnRemotePlayerAdded;
    public event OnRemotePlayerChanged OnRemotePlayerRemoved;

    public void Add(RemotePlayer remotePlayer)
    {
        _players.Add(remotePlayer);
        // Raised even when the player was already in the set, because the result of the HashSet
        // add is not checked.
        OnRemotePlayerAdded?.Invoke(remotePlayer);
    }

    public void Remove(RemotePlayer remotePlayer)
    {
        _players.Remove(remotePlayer);
        OnRemotePlayerRemoved?.Invoke(remotePlayer);
    }
}
