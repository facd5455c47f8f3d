/*
 * Plays a VR clip on XR devices and a PC clip elsewhere through one player node. The authority
 * broadcasts an RPC that also runs locally, so every peer with a local player picks its own clip.
 * Non-authority peers that perform the action play directly.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.Audio;

[GlobalClass]
public partial class PlayAudioStreamDependingOnDeviceAction : SyvelioAction
{
    [Export] private AudioStreamPlayer _player;
    [Export] private AudioStream _audioVr;
    [Export] private AudioStream _audioPc;

    private IPlatformInfo _platformInfo;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _player);

        // Fetched here, so Perform and the RPC need the node to be ready first.
        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();
    }

    public override void Perform()
    {
        if (IsMultiplayerAuthority())
        {
            Rpc(MethodName.PlayOnClient);
        }
        else
        {
            PlayAudioDependingOnDevice();
        }
    }

    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
    private void PlayOnClient()
    {
        // Any peer lacking a local player, the authority included, stays silent.
        if (!_platformInfo.HasLocalPlayer)
        {
            return;
        }

        PlayAudioDependingOnDevice();
    }

    private void PlayAudioDependingOnDevice()
    {
        if (_platformInfo.IsXrDevice)
        {
            _player.SetStream(_audioVr);
        }
        else
        {
            _player.SetStream(_audioPc);
        }

        // Playback starts at 0 seconds of the stream that was just set.
        _player.Play(0.0f);
    }
}
