/*
 * An authoring action that, when performed, sets the current stage of the tester's ZsScreen to the
 * ZsScreenStage value chosen in the inspector.
 */
using Syvelio.Authoring.Actions;
using VALLANOR.VALLANOR.Scripts.Authoring.Actions;
using Godot;
using VALLANOR.VALLANOR.Tools.Installationtester;
using static VALLANOR.VALLANOR.Tools.Installationtester.InstallationTesterZsScreen;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetZsScreenStageAction : SyvelioAction
{
    [Export] private InstallationTester _installationTester;
    /// <summary>
    /// ZsScreenStage is the type nested in InstallationTesterZsScreen, reached through the static
    /// using above.
    /// </summary>
    [Export] private ZsScreenStage _stage;
    
    public override void Perform()
    {
        _installationTester.Screen.ZsScreen.CurrentStage = _stage;
    }
}
