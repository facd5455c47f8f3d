/*
 * Plays this 3D sound on each peer when the exported socket raises OnDesocket. Only the
 * multiplayer authority reacts to the event, by sending the PlayOnClient RPC, which CallLocal also
 * runs on the authority itself; a peer then plays the sound only if it has a local player.
 */
namespace Syvelio.Sounds;

using Foundation;
using Foundation.Debug;
using Foundation.DependencyInversion.Services;
using Godot;
using Interaction.InteractionAreas;

[GlobalClass]
public partial class OnDesocketSound : AudioStreamPlayer3D
{
    [Export]
    private Socket _socket;

    private IPlatformInfo _platformInfo;

    public override void _Ready()
    {
        base._Ready();

        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();

        AssertionExceptionCustom.AssertNotNull(this, _socket);

        _socket.OnDesocket += OnDesocket;
    }

    public override void _ExitTree()
    {
        base._ExitTree();

        // Unsubscribing stops the socket from calling into this node after it has left the tree.
        _socket.OnDesocket -= OnDesocket;
    }

    private void OnDesocket()
    {
        if (IsMultiplayerAuthority())
        {
            Rpc(MethodName.PlayOnClient);
        }
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void PlayOnClient()
    {
        // Only play if we have a local player to hear
        if (!_platformInfo.HasLocalPlayer)
        {
            return;
        }

        this.Play();
    }
}
