/*
 * Sets the installation tester's RIsoScreen to an editor-chosen stage when the authoring system
 * performs this action.
 */
using VALLANOR.VALLANOR.Tools.Installationtester;
using VALLANOR.VALLANOR.Tools.Installationtester.Screens;
using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetRIsoScreenStageAction : SyvelioAction
{
    #region Exportvariablen

    [Export] private InstallationTester _installationTester;

    [Export] private InstallationTesterRIsoScreen.ScreenStage _stage;

    #endregion

    #region Manuelle Methoden

    public override void Perform()
    {
        // Reached through the tester's Screen property, so _installationTester must be assigned in
        // the editor before Perform runs.
        _installationTester.Screen.RIsoScreen.CurrentStage = _stage;
    }

    #endregion
}
