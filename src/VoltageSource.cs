/*
 * Abstract base for voltage sources with exported voltage, frequency and phase settings.
 * Initialize marks both pins as sources and passes the display flag on to them.
 */
using System.Collections.Generic;
using Godot;
using Syvelio.Synchronisation;

public abstract partial class VoltageSource : ElectricalComponent
{
	[Export]
	public bool InstantVoltage;
	
	[Export]
	public float Voltage = 50f;

	[Export]
	public float Frequency;

	[Export]
	public float Phase;
	
	[Export]
	public bool DisplayDcAcAsOpposite;
	
	public override void Initialize()
	{
		base.Initialize();

		// The pins are updated only after base.Initialize has run, and only when both pins exist,
		// so a source with one pin marks neither pin.
		if (PositivePin != null && NegativePin != null)
		{
			PositivePin.IsSource = true;
			NegativePin.IsSource = true;
			PositivePin.DisplayDcAcAsOpposite = DisplayDcAcAsOpposite;
			NegativePin.DisplayDcAcAsOpposite = DisplayDcAcAsOpposite;
		}
	}

	/// <summary>
	/// InstantVoltage is not synchronized, and unlike Resistor, the pins' own properties are not
	/// included.
	/// </summary>
	public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield return new SynchronizableProperty(PropertyName.Voltage, false, this);
		yield return new SynchronizableProperty(PropertyName.Frequency, false, this);
		yield return new SynchronizableProperty(PropertyName.Phase, false, this);
		yield return new SynchronizableProperty(PropertyName.DisplayDcAcAsOpposite, false, this);
	}
}
