using Godot;
using Syvelio.Authoring.Actions;
using VALLANOR.VALLANOR.Scripts.SituationNodeSystem;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

/// <summary>
/// Action to try and do a wire measurement.
/// </summary>
[GlobalClass]
public partial class TryDoWireMeasurementAction : SyvelioAction
{
    /// <summary>
    /// A fresh tester is created per action unless the scene assigns one, so an unassigned action
    /// measures with its own unconfigured tester.
    /// </summary>
    [Export] private WireTester _wireTester = new WireTester();

    public override void Perform()
    {
        _wireTester.TryDoMeasurement();
    }
}
