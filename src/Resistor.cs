/*
 * Applies Ohm's law on each evaluation, writing equal and opposite currents to its two pins, and
 * exposes its pins' synchronizable properties plus its resistance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Syvelio.Synchronisation;

[GlobalClass]
public partial class Resistor : ElectricalComponent
{
	[Export]
	private float _resistanceOhm = 1.0f;
	
	public override void Evaluate(double delta)
	{
		if (PositivePin == null || NegativePin == null)
		{
			return;
		}
		
		// Example: 10 V and 4 V across 2 Ω gives 3 A on the positive pin and -3 A on the negative
		// pin.
		float current = (PositivePin.Voltage - NegativePin.Voltage) / _resistanceOhm;
		PositivePin.Current = current;
		NegativePin.Current = -current;
	}

	public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		// A null Pins collection becomes an empty sequence, so only the resistance property is
		// yielded.
		foreach (var property in this.Pins?.SelectMany(p => p.GetSynchronizableProperties()) ?? Array.Empty<SynchronizableProperty>())
		{
			yield return property;
		}
		yield return new SynchronizableProperty(PropertyName._resistanceOhm, false, this);
	}
}
