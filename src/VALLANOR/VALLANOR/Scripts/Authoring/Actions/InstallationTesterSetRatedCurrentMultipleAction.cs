/*
 * Each time the action is performed, it assigns the exported multiple to the RatedCurrentMultiple
 * of the installation tester's RCD screen, replacing the previous value.
 */
using Godot;
using Syvelio.Authoring.Actions;

using Installationtester = VALLANOR.VALLANOR.Tools.Installationtester;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetRatedCurrentMultipleAction : SyvelioAction
{

    /// <summary>
    /// Must be assigned in the inspector, because Perform uses it without a null check.
    /// </summary>
    [Export] private Installationtester.InstallationTester _installationTester;
    [Export] private Installationtester.InstallationTesterRCDtScreen.Multiple _multiple;

    public override void Perform()
    {
        _installationTester.Screen.RCDScreen.RatedCurrentMultiple = _multiple;
    }
}
