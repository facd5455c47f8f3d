using Godot;

/// <summary>
/// V1 Measurement, AC = Alternating current or DC = Direct current
/// </summary>
public enum ElectricalMeasurementMode
{
	/// <summary>
	/// DC is 0, so it is the default for an unset value.
	/// </summary>
	DC = 0, // Direct current
	AC = 1, // Alternating current
}
