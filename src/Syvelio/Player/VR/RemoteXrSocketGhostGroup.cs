/*
 * Forwards each socket's overlap and visibility events to the ghost with the same index in a local
 * ghost group, which keeps the ghost material and visibility in step with the remote sockets.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.InteractionAreas;

namespace Syvelio.Player.VR;

public partial class RemoteXrSocketGhostGroup : Node
{
    [Export]
    public Array<Socket> Sockets = new();

    /// <summary>
    /// Adds handlers on each call and removes none, so every extra call forwards each event once
    /// more.
    /// </summary>
    public void Initialize(LocalXrSocketGhostGroup localXrSocketGhostGroup)
    {
        AssertionExceptionCustom.AssertNotNull(this, Sockets);
        for (var i = 0; i < Sockets.Count; i++)
        {
            // Copies the loop index because a C# for-loop variable is shared by all iterations;
            // closures that captured i would all see Sockets.Count.
            var socketIndex = i;
            var socket = Sockets[i];
            socket.OnSocketOverlapped += show =>
            {
                localXrSocketGhostGroup.ChangeGhostMeshMaterial(socketIndex, show);
            };

            socket.VisibilityChanged += () =>
            {
                localXrSocketGhostGroup.ChangeGhostMeshVisibility(socketIndex, socket.Visible);
            };
        }
    }
}
