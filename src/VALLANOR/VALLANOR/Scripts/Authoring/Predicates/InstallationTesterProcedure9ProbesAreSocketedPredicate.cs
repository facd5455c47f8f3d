/*
 * Hands the whole check to the tester's Procedure9ProbesAreSocketedCorrectly, so the socketing
 * rules live on the tester and this node only exposes them as a predicate.
 */
using VALLANOR.VALLANOR.Tools;
using Godot;
using Godot.Bridge;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class InstallationTesterProcedure9ProbesAreSocketedPredicate : SyvelioPredicate
{
    [Export] private global::VALLANOR.VALLANOR.Tools.Installationtester.InstallationTester? _installationTester;

    public override void _Ready()
    {
        base._Ready();
        // Evaluate dereferences the tester unchecked, so it must be set by now.
        AssertionExceptionCustom.AssertNotNull(this, _installationTester);
    }

    public override bool Evaluate()
    {
        return _installationTester.Procedure9ProbesAreSocketedCorrectly();
    }
}
