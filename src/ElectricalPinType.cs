using Godot;

/// <summary>
/// V1 Measurement
/// </summary>
public enum ElectricalPinType
{
	/// <summary>
	/// Positive is 0, so it is the default for an unset value.
	/// </summary>
	Positive = 0, 
	Negative = 1, 
}
