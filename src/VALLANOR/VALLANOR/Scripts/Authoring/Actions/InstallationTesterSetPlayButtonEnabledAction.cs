/*
 * Switches the play button in two places: the tester's own PlayButton takes the flag directly,
 * while the screen's button takes its inverse through Disabled.
 */
using Godot;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetPlayButtonEnabledAction : Syvelio.Authoring.Actions.SyvelioAction
{
    [Export]
    private Tools.Installationtester.InstallationTester _installationTester;

    [Export]
    private bool _enabled;
    
    public override void Perform()
    {
        _installationTester.PlayButton.Enabled = _enabled;
        _installationTester.Screen.PlayButton.Disabled = !_enabled;
    }
}
