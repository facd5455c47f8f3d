/*
 * An authoring action that, when performed, sets the current test type on the tester's RCD screen
 * to the TestType value chosen in the inspector.
 */
using Syvelio.Authoring.Actions;
using VALLANOR.VALLANOR.Scripts.Authoring.Actions;
using Godot;
using VALLANOR.VALLANOR.Tools.Installationtester;
using static VALLANOR.VALLANOR.Tools.Installationtester.InstallationTesterRCDtScreen;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetTestTypeAction : SyvelioAction
{
    [Export] private InstallationTester _installationTester;
    /// <summary>
    /// TestType is the type nested in InstallationTesterRCDtScreen, reached through the static
    /// using above.
    /// </summary>
    [Export] private TestType _testType;
    
    public override void Perform()
    {
        _installationTester.Screen.RCDScreen.CurrentTestType = _testType;
    }
}
