/*
 * An authoring action that, when performed, sets the current stage of the tester's UScreen to the
 * UScreenStage value chosen in the inspector.
 */
using Syvelio.Authoring.Actions;
using VALLANOR.VALLANOR.Scripts.Authoring.Actions;
using Godot;
using VALLANOR.VALLANOR.Tools.Installationtester;
using static VALLANOR.VALLANOR.Tools.Installationtester.InstallationTesterUScreen;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetUScreenStageAction : SyvelioAction
{
    [Export] private InstallationTester _installationTester;
    /// <summary>
    /// UScreenStage is the type nested in InstallationTesterUScreen, reached through the static
    /// using above.
    /// </summary>
    [Export] private UScreenStage _stage;
    
    public override void Perform()
    {
        _installationTester.Screen.UScreen.CurrentStage = _stage;
    }
}
