/*
 * An authoring action that, when performed, sets the current stage of the tester's ZLineScreen to
 * the Stage value chosen in the inspector.
 */
using Syvelio.Authoring.Actions;
using VALLANOR.VALLANOR.Scripts.Authoring.Actions;
using Godot;
using VALLANOR.VALLANOR.Tools.Installationtester;
using VALLANOR.VALLANOR.Tools.Installationtester.Screens;
using static VALLANOR.VALLANOR.Tools.Installationtester.Screens.InstalllationTesterZLineScreen;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetZLineScreenStageAction : SyvelioAction
{
    [Export] private InstallationTester _installationTester;
    /// <summary>
    /// This Stage is the type nested in InstalllationTesterZLineScreen, brought in by the static
    /// using, and is distinct from the RCD screen's Stage.
    /// </summary>
    [Export] private Stage _stage;
    
    public override void Perform()
    {
        _installationTester.Screen.ZLineScreen.CurrentStage = _stage;
    }
}
