/*
 * Enables or disables the calibrate button on the tester's screen; the flag is inverted because
 * the button exposes Disabled, not Enabled.
 */
using Godot;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetCalibrateButtonEnabledAction : Syvelio.Authoring.Actions.SyvelioAction
{
    [Export]
    private Tools.Installationtester.InstallationTester _installationTester;

    [Export]
    private bool _enabled;
    
    public override void Perform()
    {
        _installationTester.Screen.CalibrateButton.Disabled = !_enabled;
    }
}
