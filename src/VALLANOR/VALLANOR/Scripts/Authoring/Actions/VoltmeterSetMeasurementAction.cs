/*
 * Scene action that, when performed, passes a fixed exported integer to an exported Voltmeter's
 * SetMeasurement; the voltmeter reference is checked once, when the node is ready.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;
using VALLANOR.VALLANOR.Tools.Voltmeter;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

/// <summary>
/// Action to set a Voltmeter's measurement.
/// </summary>
[GlobalClass]
public partial class VoltmeterSetMeasurementAction : SyvelioAction
{
    [Export] private Voltmeter _voltmeter;
    /// <summary>
    /// Defaults to 0 unless it is changed in the inspector.
    /// </summary>
    [Export] private int _measurement = 0;

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _voltmeter);
    }

    public override void Perform()
    {
        _voltmeter.SetMeasurement(_measurement);
    }
}
