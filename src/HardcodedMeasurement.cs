/*
 * Holds a fixed measurement value tied to one target pin and one measurement mode. ResolvePins
 * must run before AppliesTo because it finds the target pin. When _useSourceValue is set, it also
 * copies the voltage of a FakeVoltageSource into Value.
 */
using Godot;
using Syvelio.Foundation.Observability;

[GlobalClass]
public partial class HardcodedMeasurement : Resource
{
	[Export]
	public float Value;

	[Export]
	private ElectricalMeasurementMode _mode = ElectricalMeasurementMode.AC;

	[Export]
	private bool _useSourceValue;
	
	[Export]
	private NodePath _sourcePath;

	[Export]
	private NodePath _targetPinPath;

	private ElectricalPin _targetPin;
	private FakeVoltageSource _voltageSource;

	public bool ResolvePins(Node root)
	{
		if (_targetPinPath != null)
			_targetPin = root.GetNodeOrNull<ElectricalPin>(_targetPinPath);
		
		// The voltage is copied only when ResolvePins runs, so later changes to the source voltage
		// do not reach Value.
		if (_useSourceValue)
		{
			if (_sourcePath == null)
			{
				Log.Write("Hardcoded measurement uses source voltage as value, but no voltage source path defined!", LogLevel.Error);
				return false;
			}
			
			_voltageSource = root.GetNodeOrNull<FakeVoltageSource>(_sourcePath);
			Value = _voltageSource.Voltage;
		}

		return _targetPin != null;
	}

	public bool AppliesTo(ElectricalPin redPin, ElectricalPin blackPin, ElectricalMeasurementMode measurementMode)
	{
		if (_mode != measurementMode)
			return false;
		
		// The measurement matches when the target pin is on either probe, so swapping red and
		// black gives the same result.
		return _targetPin == redPin || _targetPin == blackPin;
	}

	public ElectricalMeasurementMode GetMeasurementMode()
	{
		return _mode;
	}
}
