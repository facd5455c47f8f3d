/*
 * Authoring action that plays one of two completion sounds on the exported InstallationTester
 * across a multiplayer session. Only the server acts in Perform, by sending an RPC. CallLocal
 * makes the server play the sound as well, and each receiving peer picks the sound from its own
 * _soundType.
 */
using System;
using VALLANOR.VALLANOR.Tools.Installationtester;
using Godot;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterPlayCompleteSoundAction : Syvelio.Authoring.Actions.SyvelioAction
{
    private enum SoundType
    {
        Beep,
        Clugg
    }

    [Export] private InstallationTester _installationTester;
    [Export] private SoundType _soundType;

    public override void Perform()
    {
        // Peers other than the server skip Perform entirely, so playback rests on the server's RPC
        // alone.
        if (Multiplayer.IsServer())
        {
            Rpc(MethodName.PlaySound);
        }
    }

    /// <summary>
    /// Authority mode accepts the call only from this node's multiplayer authority.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
    void PlaySound()
    {
        switch (_soundType)
        {
            case SoundType.Beep:
                // Beep maps to TestingCompleteSound and Clugg maps to TestingConcludedSound.
                _installationTester.TestingCompleteSound.Play();
                break;
            case SoundType.Clugg:
                _installationTester.TestingConcludedSound.Play();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
