/*
 * Models a circuit part as a Godot node. Initialize finds the parent ElectricalCircuit and passes
 * it to each pin. Subclasses supply Evaluate and the properties to synchronise. The positive and
 * negative pins are looked up by type on each access.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Observability;
using Syvelio.Synchronisation;

[GlobalClass]
public abstract partial class ElectricalComponent : ElectricalNode, ISynchronizable
{
	public ElectricalCircuit OwnedCircuit;
	[Export]
	public ElectricalPin[] Pins;
	public bool IsVerified;
    public abstract void Evaluate(double delta);
    /// <summary>
    /// Null when Pins is null or no pin has this type; null entries are skipped.
    /// </summary>
    public ElectricalPin PositivePin
        => Pins?.FirstOrDefault(p => p?.PinType == ElectricalPinType.Positive);

    public ElectricalPin NegativePin
        => Pins?.FirstOrDefault(p => p?.PinType == ElectricalPinType.Negative);
    public virtual void Initialize()
	{
        OwnedCircuit = GetParentOrNull<ElectricalCircuit>();
        if (OwnedCircuit is null)
		{
            Log.Write($"{nameof(ElectricalComponent)} needs to be a child of {nameof(ElectricalCircuit)}", LogLevel.Info, LogContext.None, true);
            // Without a parent circuit, the pins are left untouched.
            return;
		}
		if(Pins is null || Pins.Length==0) 
        {
            Log.Write($"{Name} Electrical pins cannot be empty!", LogLevel.Error, LogContext.None, true);
            return;
        }

        foreach (ElectricalPin pin in Pins)
		{
            pin.OwnedCircuit = OwnedCircuit;
        }
    }

    public abstract IEnumerable<SynchronizableProperty> GetSynchronizableProperties();
}
