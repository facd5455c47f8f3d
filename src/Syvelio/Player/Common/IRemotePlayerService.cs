/*
 * Declares a read-only collection of remote players, with Add, Remove and events typed to carry
 * the affected player.
 */
using System.Collections.Generic;

namespace Syvelio.Player.Common;

public interface IRemotePlayerService
{
    IReadOnlyCollection<RemotePlayer> Players { get; }
    void Add(RemotePlayer remotePlayer);
    void Remove(RemotePlayer remotePlayer);
    event OnRemotePlayerChanged OnRemotePlayerAdded;
    event OnRemotePlayerChanged OnRemotePlayerRemoved;
}
