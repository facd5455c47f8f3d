/*
 * Declares the delegate type used by the remote player added and removed events.
 */
namespace Syvelio.Player.Common;

public delegate void OnRemotePlayerChanged(RemotePlayer remotePlayer);
