/*
 * Each time the action is performed, it sets the CurrentTest of the installation tester's RCD
 * screen to the exported test value.
 */
using Godot;
using Syvelio.Authoring.Actions;

using Installationtester = VALLANOR.VALLANOR.Tools.Installationtester;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetTestAction : SyvelioAction
{
    [Export] private Installationtester.InstallationTester _installationTester;
    [Export] private Installationtester.InstallationTesterRCDtScreen.Test _test;

    public override void Perform()
    {
        _installationTester.Screen.RCDScreen.CurrentTest = _test;
    }
}
