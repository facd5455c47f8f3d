/*
 * Plays this 3D sound on each peer when the exported interactable raises OnStart. Only the
 * multiplayer authority turns the event into the PlayOnClient RPC, which CallLocal also runs
 * locally, and peers without a local player skip playback.
 */
namespace Syvelio.Sounds;

using Foundation;
using Foundation.Debug;
using Foundation.DependencyInversion.Services;
using Godot;
using Interaction.Common;

[GlobalClass]
public partial class OnInteractSound : AudioStreamPlayer3D
{
    [Export]
    private Interactable _interactable;

    private IPlatformInfo _platformInfo;

    public override void _Ready()
    {
        base._Ready();

        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();

        AssertionExceptionCustom.AssertNotNull(this, _interactable);

        _interactable.OnStart += OnStartInteract;
    }

    public override void _ExitTree()
    {
        base._ExitTree();

        _interactable.OnStart -= OnStartInteract;
    }

    private void OnStartInteract()
    {
        if (IsMultiplayerAuthority())
        {
            Rpc(MethodName.PlayOnClient);
        }
    }

    /// <summary>
    /// This RPC reads _platformInfo, which is set in _Ready, so it relies on _Ready having run on
    /// the receiving peer.
    /// </summary>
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
