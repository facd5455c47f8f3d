/*
 * Simulates a simple electrical circuit on the server. On entering the tree it initializes child
 * components, gathers their pins, wires the exported connections and registers synchronized
 * properties. Each frame it resets pins, evaluates components with a speed-scaled delta, then
 * copies the source pin's voltage to every other pin. Non-server peers skip the per-frame work.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using Syvelio.Foundation.Observability;
using Syvelio.Synchronisation;
using Syvelio.Utilities;

[GlobalClass]
public partial class ElectricalCircuit : ElectricalNode, ISynchronizable
{
	/// <summary>
	/// Multiplier on the frame delta, limited to 0–1 in the editor; at 0 every component is
	/// evaluated with a zero delta.
	/// </summary>
	[Export(PropertyHint.Range, "0, 1")] float _simulationSpeed = 1.0f;
	[Export] ElectricalConnection[] _connections = Array.Empty<ElectricalConnection>();

	public List<ElectricalPin> AllPins = new List<ElectricalPin>();
	List<ElectricalComponent> _components = new List<ElectricalComponent>();

	public override void _EnterTree()
	{
		base._Ready();

		// The order matters: connections resolve against the gathered pins, measurements walk
		// AllPins, and the synchronized property list includes component properties only once
		// _components is filled.
		GetElectricalComponents();
		SetupConnections();

		InitializeHardcodedMeasurements();

		SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
	}

	void GetElectricalComponents()
	{
		_components = this.GetChildrenOfType<ElectricalComponent>(true).ToList();

		if (_components.Count > 0)
		{
			foreach (var component in _components)
			{
				component.Initialize();
			}

			// Get all pins from all components
			AllPins = (_components
				.SelectMany(c => c.Pins ?? Array.Empty<ElectricalPin>())
				.Where(p => p != null))
				.ToList();

			return;
		}

		Log.Write("No electrical components found in circuit!", LogLevel.Error, LogContext.None, true);
	}

	void InitializeHardcodedMeasurements()
	{
		foreach (ElectricalPin pin in AllPins)
		{
			// Pins without hardcoded measurements are skipped; each measurement resolves its pins
			// relative to the pin that owns it.
			if (pin?.HardcodedMeasurements != null)
			{
				foreach (var measurement in pin.HardcodedMeasurements)
				{
					measurement.ResolvePins(pin);
				}
			}
		}
	}

	public override void _Process(double delta)
	{
		if (!Multiplayer.IsServer())
		{
			return;
		}

		if (_components.Count == 0)
		{
			Log.Write($"No component found in the circuit!", LogLevel.Error, LogContext.None, true);
			return;
		}

		// Pin state is cleared before evaluation so that components write into freshly reset pins
		// each frame.
		foreach (var pin in AllPins)
		{
			pin.ResetState();
		}

		// Example: a delta of 0.016 s at speed 0.5 gives 0.008 s for each component evaluation.
		var scaledDelta = delta * _simulationSpeed;

		// Update all components
		foreach (var component in _components)
		{
			component.Evaluate(scaledDelta);
		}

		// Propagate voltages through the circuit
		PropagateVoltages();
	}

	public void ResetElectricalCircuitPinGroundMeasuredState()
	{
		foreach (var pin in AllPins)
		{
			pin.ResetElectricalPinGroundMeasured();
		}
	}

	/// <summary>
	/// Only the first positive source pin found drives the circuit; with none, pins keep whatever
	/// evaluation left. Every non-source pin gets the source's frequency, phase and display flag,
	/// with the voltage negated on non-positive pins, e.g. a 12 V source gives 12 on positive pins
	/// and -12 on the rest.
	/// </summary>
	void PropagateVoltages()
	{
		// Find the source pin
		var sourcePin = AllPins.FirstOrDefault(p => p.PinType == ElectricalPinType.Positive && p.IsSource);
		if (sourcePin == null) return;

		// Propagate to all non-source pins in the circuit
		var connectedPins = AllPins.Where(p => !p.IsSource);
		foreach (var pin in connectedPins)
		{
			var voltage = sourcePin.Voltage;
			var frequency = sourcePin.Frequency;
			var phase = sourcePin.Phase;
			var displayDcAcAsOpposite = sourcePin.DisplayDcAcAsOpposite;
			pin.SetVoltage(pin.PinType == ElectricalPinType.Positive ? voltage : -voltage, frequency, phase, displayDcAcAsOpposite);
		}
	}

	/// <summary>
	/// A connection is wired only after its pin paths resolve against this circuit and it reports
	/// itself valid; null entries are logged but not counted as failures.
	/// </summary>
	void SetupConnections()
	{
		int connectionCount = 0;
		int failedCount = 0;

		foreach (var connection in _connections)
		{
			if (connection == null)
			{
				Log.Write($"Null connection found in Connections array", LogLevel.Warning, LogContext.None, true);
				continue;
			}

			if (!connection.ResolvePins(this))
			{
				Log.Write($"Failed to resolve pins for connection: {connection.Pin1Path} <-> {connection.Pin2Path}", LogLevel.Warning, LogContext.None, true);
				failedCount++;
				continue;
			}

			if (!connection.IsValid)
			{
				Log.Write("Invalid connection", LogLevel.Error, LogContext.None, true);
				failedCount++;
				continue;
			}

			connection.Pin1.ConnectTo(connection.Pin2);
			connectionCount++;
		}

		Log.Write($"Built {connectionCount} connections, {failedCount} failed", LogLevel.Info, LogContext.None, true);
	}

	/// <summary>
	/// Yields the circuit's own speed first, then each component's properties in component order.
	/// </summary>
	public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield return new SynchronizableProperty(nameof(_simulationSpeed), false, this);

		if (_components.Count > 0)
		{
			foreach (var property in _components.SelectMany(component => component.GetSynchronizableProperties()))
			{
				yield return property;
			}
		}
	}
}
