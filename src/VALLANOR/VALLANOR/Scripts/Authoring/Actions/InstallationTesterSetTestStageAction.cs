/*
 * An authoring action that, when performed, sets the current stage on the tester's RCD screen to
 * the Stage value chosen in the inspector.
 */
using Syvelio.Authoring.Actions;
using VALLANOR.VALLANOR.Scripts.Authoring.Actions;
using Godot;
using VALLANOR.VALLANOR.Tools.Installationtester;
using static VALLANOR.VALLANOR.Tools.Installationtester.InstallationTesterRCDtScreen;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetTestStageAction : SyvelioAction
{
    [Export] private InstallationTester _installationTester;
    /// <summary>
    /// Stage is the type nested in InstallationTesterRCDtScreen, reached through the static using
    /// above.
    /// </summary>
    [Export] private Stage _stage;
    
    public override void Perform()
    {
        _installationTester.Screen.RCDScreen.CurrentStage = _stage;
    }
}
