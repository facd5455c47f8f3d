/*
 * Plays one of the installation tester's waiting sounds, chosen by the exported waiting type.
 * Perform on the server sends an RPC to the connected peers, and the RPC also runs locally.
 * PlaySound's switch then starts the matching player.
 */
using System;
using Godot;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterPlayWaitingSoundAction : Syvelio.Authoring.Actions.SyvelioAction
{
    [Export]
    private Tools.Installationtester.InstallationTester _installationTester;

    [Export]
    private WaitingType _waitingType;

    public override void Perform()
    {
        // Clients skip this and only the server sends the RPC, which fits PlaySound accepting
        // calls only from the multiplayer authority.
        if (Multiplayer.IsServer())
        {
            Rpc(MethodName.PlaySound);
        }
    }

    /// <summary>
    /// CallLocal makes the calling server play the sound as well, not only the remote peers.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
    private void PlaySound()
    {
        switch (_waitingType)
        {
            case WaitingType.Wait2_65:
                _installationTester.TestingWaiting2_65Sound.Play();
                break;
            case WaitingType.Wait0_86:
                _installationTester.TestingWaiting0_86Sound.Play();
                break;
            case WaitingType.Wait0_55:
                _installationTester.TestingWaiting0_55Sound.Play();
                break;
            case WaitingType.Wait0_78:
                _installationTester.TestingWaiting0_78Sound.Play();
                break;
            case WaitingType.Procedure3:
                _installationTester.TestingWaitingProcedure3Sound.Play();
                break;
            case WaitingType.Procedure4_Short:
                _installationTester.TestingWaitingProcedure4ShortSound.Play();
                break;
            default:
                // Reached only when the field holds a value outside the six named members, such as
                // an integer cast into the enum.
                throw new ArgumentOutOfRangeException();
        }
    }

    private enum WaitingType
    {
        Wait2_65,
        Wait0_86,
        Wait0_55,
        Wait0_78,
        Procedure3,
        Procedure4_Short
    }
}
