/*
 * True only when exactly one probe of the current procedure that needs socketing is out of its
 * socket; null entries and probes with RequiresSocketing false are skipped.
 */
using VALLANOR.VALLANOR.Tools;
using Godot;
using Godot.Bridge;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class InstallationTesterOneProbeIsDesocketedPredicate : SyvelioPredicate
{
    [Export] private global::VALLANOR.VALLANOR.Tools.Installationtester.InstallationTester? _installationTester;

    public override bool Evaluate()
    {
        int desocketedProbes = 0;
        foreach (var probe in _installationTester.CurrentProcedureProbes)
        {
            if (probe is not null
                && !probe.IsSocketed
                && probe.RequiresSocketing)
            {
                desocketedProbes += 1;
            }
        }

        // Zero unsocketed probes, or two or more, both give false.
        return desocketedProbes == 1;
    }
}
