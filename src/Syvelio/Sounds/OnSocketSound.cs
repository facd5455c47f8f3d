/*
 * Plays this 3D sound for the exported socket's OnSocket event. The multiplayer authority sends
 * PlayOnClient to all peers and, through CallLocal, to itself, and each peer plays the sound only
 * when a local player is present.
 */
namespace Syvelio.Sounds;

using Foundation;
using Foundation.Debug;
using Foundation.DependencyInversion.Services;
using Godot;
using Interaction.InteractionAreas;

[GlobalClass]
public partial class OnSocketSound : AudioStreamPlayer3D
{
    [Export]
    private Socket _socket;
    
    private IPlatformInfo _platformInfo;

    public override void _Ready()
    {
        base._Ready();

        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();

        // Checks that the socket export is assigned before the subscription below uses it.
        AssertionExceptionCustom.AssertNotNull(this, _socket);

        _socket.OnSocket += OnSocketed;
    }

    public override void _ExitTree()
    {
        base._ExitTree();

        _socket.OnSocket -= OnSocketed;
    }

    private void OnSocketed()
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
