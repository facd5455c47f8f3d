using Godot;

/// <summary>
/// V1 Measurement, DcVoltage = Direct current Voltage or AcVoltage = Alternating current Voltage
/// </summary>
public enum MultimeterMode
{
	/// <summary>
	/// Off is 0, so a default-initialized value means the meter is off.
	/// </summary>
	Off = 0, 
	DcVoltage = 1, 
	AcVoltage = 2,
}
