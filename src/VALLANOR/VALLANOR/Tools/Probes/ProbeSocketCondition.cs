/*
 * Holds the exported color, step, channel and disabled flag of a probe socket condition, with
 * methods that each test one of them.
 */
namespace VALLANOR.VALLANOR.Tools.Probes;

using Godot;


[GlobalClass]
public partial class ProbeSocketCondition : Node {
    [Export] private Probe.ProbeColor _probeColor;
    [Export] private Probe.ProbeStep _probeStep;
    [Export] private int _channel;
    [Export] private int _probeIndex;
    [Export] private bool _disabled;

    public Probe.ProbeColor ProbeColor => _probeColor;
    public Probe.ProbeStep ProbeStep => _probeStep;
    public bool Disabled => _disabled;

    public int Channel => _channel;

    public void SetConditionDisabled(bool disabled) {
        _disabled = disabled;
    }

    public bool CheckStep(Probe.ProbeStep probeStep) {
        return probeStep == _probeStep;
    }

    /// <summary>
    /// Passing false always gives true, and otherwise the result is true only while the condition
    /// is not disabled.
    /// </summary>
    public bool CheckEnabled(bool conditionMustBeActive = true) {
        return !conditionMustBeActive || !_disabled;
    }

    /// <summary>
    /// ProbeColor.None matches any color, and otherwise the colors must be equal.
    /// </summary>
    public bool CheckColor(Probe.ProbeColor probeColor) {
        return _probeColor == Probe.ProbeColor.None || probeColor == _probeColor;
    }
}
