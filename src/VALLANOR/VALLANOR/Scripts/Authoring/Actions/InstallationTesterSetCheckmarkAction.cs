/*
 * Shows or hides the checkmark icon on the tester screen's ZsScreen by copying the exported flag
 * straight to its visibility.
 */
using Godot;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetCheckmarkAction : Syvelio.Authoring.Actions.SyvelioAction
{
    [Export]
    private Tools.Installationtester.InstallationTester _installationTester;

    [Export]
    private bool _showCheckmark;
    
    public override void Perform()
    {
        _installationTester.Screen.ZsScreen.CheckmarkIcon.Visible = _showCheckmark;
    }
}
