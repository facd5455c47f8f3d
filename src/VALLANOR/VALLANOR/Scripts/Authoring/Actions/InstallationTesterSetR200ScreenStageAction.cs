/*
 * Each time the action is performed, it sets the installation tester's R200 screen to the stage
 * chosen in the inspector, replacing the previous stage.
 */
using Godot;
using Syvelio.Authoring.Actions;

using Installationtester = VALLANOR.VALLANOR.Tools.Installationtester;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetR200ScreenStageAction : SyvelioAction
{

    [Export] private Installationtester.InstallationTester _installationTester;
    [Export] private Installationtester.InstallationTesterR200Screen.Stage _stage;

    public override void Perform()
    {
        _installationTester.Screen.R200Screen.CurrentStage = _stage;
    }
}
