/*
 * An editor-placeable action that, when performed, tells an inspector-assigned installation tester
 * to reset its cable drum.
 */
namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

using global::VALLANOR.VALLANOR.Tools.Installationtester;
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;

[GlobalClass]
public partial class ResetCableDrumAction : SyvelioAction
{
    [Export]
    private InstallationTester? _installationTester;

    public override void _Ready()
    {
        base._Ready();
        // Checking the exported reference on ready lets Perform dereference it without a null
        // check.
        AssertionExceptionCustom.AssertNotNull(this, _installationTester);
    }

    public override void Perform()
    {
        _installationTester!.ResetCableDrum();
    }
}
