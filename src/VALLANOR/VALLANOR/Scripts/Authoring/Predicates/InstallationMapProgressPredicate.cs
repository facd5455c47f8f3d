/*
 * Treats installation map progress as complete once the manager holds enough progress entries,
 * checked on each Evaluate call; _Ready asserts the manager is assigned.
 */
using VALLANOR.VALLANOR.Scripts.Helper;
using VALLANOR.VALLANOR.Tools.MSBox;
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;
using System;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates
{
    [GlobalClass]
    public partial class InstallationMapProgressPredicate : SyvelioPredicate
    {
        [Export] private InstallationMapManager _installationMapManager;

        public override void _Ready()
        {
            base._Ready();
            AssertionExceptionCustom.AssertNotNull(this, _installationMapManager);
        }

        public override bool Evaluate()
        {
            // The threshold is one less than the number of Outlet values: with six values, five
            // entries suffice.
            return _installationMapManager.InstallationMapProgress.Count >= Enum.GetValues(typeof(Outlet)).Length - 1;
        }
    }
}
