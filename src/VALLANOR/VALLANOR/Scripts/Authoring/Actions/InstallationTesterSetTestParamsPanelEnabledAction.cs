/*
 * An authoring action that, when performed, sets Disabled on each item of the installation
 * tester's TestParamsPanel from one exported flag.
 */
using Syvelio.Authoring.Actions;
using VALLANOR.VALLANOR.Scripts.Authoring.Actions;
using Godot;
using VALLANOR.VALLANOR.Tools.Installationtester;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetTestParamsPanelEnabledAction : SyvelioAction
{
    [Export] private InstallationTester _installationTester;
    [Export] private bool _enabled;
    
    public override void Perform()
    {
        foreach (var b in _installationTester.TestParamsPanel)
        {
            // Disabled is the inverse of _enabled, so true enables every item and false disables
            // them all.
            b.Disabled = !_enabled;
        }
    }
}
