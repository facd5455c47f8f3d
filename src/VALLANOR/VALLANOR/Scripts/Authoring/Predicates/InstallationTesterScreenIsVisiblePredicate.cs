/*
 * True while the tester's screen reports the exported state as visible.
 */
using VALLANOR.VALLANOR.Tools;
using Godot;
using Godot.Bridge;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class InstallationTesterScreenIsVisiblePredicate : SyvelioPredicate
{
    [Export] private global::VALLANOR.VALLANOR.Tools.Installationtester.InstallationTester? _installationTester;
    /// <summary>
    /// The state passed to IsScreenVisible, which decides what counts as visible for it.
    /// </summary>
    [Export] private InstallationTesterScreenState _screenState;

    public override void _Ready()
    {
        base._Ready();
        // Only the tester is asserted here, yet Evaluate also needs its Screen to be non-null.
        AssertionExceptionCustom.AssertNotNull(this, _installationTester);
    }

    public override bool Evaluate()
    {
        return _installationTester.Screen.IsScreenVisible(_screenState);
    }
}
