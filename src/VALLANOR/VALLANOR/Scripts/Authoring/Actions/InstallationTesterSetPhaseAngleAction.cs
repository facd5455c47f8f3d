/*
 * Sets the RCDScreen phase angle on the installation tester's screen to the exported whole-number
 * angle whenever the action performs.
 */
using Godot;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetPhaseAngleAction : Syvelio.Authoring.Actions.SyvelioAction
{
    [Export]
    private Tools.Installationtester.InstallationTester _installationTester;

    [Export]
    private int _angle;
    
    public override void Perform()
    {
        _installationTester.Screen.RCDScreen.PhaseAngle = _angle;
    }
}
