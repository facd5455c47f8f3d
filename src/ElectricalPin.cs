/*
 * Holds one electrical pin's circuit state (voltage, frequency, phase, current, ground and socket
 * flags) and the list of pins it is wired to. Only the server writes voltage and current, and
 * `_Ready` registers those fields, plus the editor ground flag, with a synchronizer. The pin
 * listens to its socket's events and, on each socket or desocket, reconnects whatever multimeter
 * probe sits in that socket to this pin's node path.
 */
using Godot;
using Syvelio.Electrical;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.InteractionAreas;
using Syvelio.Synchronisation;
using Syvelio.Utilities;
using System.Collections.Generic;
using System.Linq;

[GlobalClass]
public partial class ElectricalPin : ElectricalNode, ISynchronizable
{
	// --- Just in the Editor ---
	public ElectricalCircuit OwnedCircuit;
	[Export]
	public ElectricalPinType PinType;
	[Export]
	public Socket Socket;
	[Export]
	public bool IsGround;
	[Export]
	public HardcodedMeasurement[] HardcodedMeasurements;
	public bool DisplayDcAcAsOpposite = false;

	// --- Synchronized Properties ---
	public bool Socketed;
	public bool GroundMeasured;
	public float Voltage;
	public float Frequency;
	public float Phase;
	public float Current;
	public bool IsSource;

	// --- Internal ---
	public Godot.Collections.Array<ElectricalPin> ConnectedPins = [];
	MultimeterProbe _socketedProbe = null;

	public override void _Ready()
	{
		// With no valid socket the method stops here, so no socket handlers and no synchronizer
		// are set up for this pin.
		if (!IsInstanceValid(Socket))
		{
			Log.Write("Socket cannot be null in electrical pin!", LogLevel.Error);
			return;
		}

		// The measured-ground flag starts as the editor ground setting;
		// `ResetElectricalPinGroundMeasured` restores the same value later.
		GroundMeasured = IsGround;

		// We must connect to the socket probe / socket / electrical pins
		if (Socket != null) 
		{
			Socket.OnSocket += OnProbeSocket;
			Socket.OnDesocket += OnProbeDesocket;
		}

		// Create the synchronizer
		SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
	}

	// --- Public API ---
	public void SetVoltage(float voltage, float frequency = 0f, float phase = 0f, bool displayDcAcOpposite = false)
	{
		// On any peer other than the server, this call leaves the values unchanged.
		if (!Multiplayer.IsServer()) return;
		Voltage = voltage;
		Frequency = frequency;
		Phase = phase;
		DisplayDcAcAsOpposite = displayDcAcOpposite;
	}

	public void ResetState()
	{
		if (!Multiplayer.IsServer()) return;
		Current = 0f;
	}

	public void ConnectTo(ElectricalPin other)
	{
		if (other == null || other == this) return;
		// Links are added to both pins together, so the two lists stay symmetric and a second call
		// adds no duplicate.
		if (!ConnectedPins.Contains(other))
		{
			ConnectedPins.Add(other);
			other.ConnectedPins.Add(this);
		}
	}

	public void DisconnectFrom(ElectricalPin other)
	{
		if (other == null) return;
		ConnectedPins.Remove(other);
		other.ConnectedPins.Remove(this);
	}

	public void DisconnectAll()
	{
		// Iterates over a copy, because `DisconnectFrom` removes entries from `ConnectedPins`
		// during the loop.
		foreach (ElectricalPin other in ConnectedPins.ToList())
		{
			DisconnectFrom(other);
		}
	}

	public bool IsConnectedTo(ElectricalPin other)
	{
		return ConnectedPins.Contains(other);
	}

	// --- Socket Logic ---
	private void OnProbeSocket()
	{
		Socketed = true;
		HandleProbeConnection();
	}

	private void OnProbeDesocket()
	{
		Socketed = false;
		HandleProbeConnection();
	}

	private void HandleProbeConnection()
	{
		// Socketing and desocketing take the same path: the old probe is always dropped before the
		// socket's current content is looked up again.
		_socketedProbe?.Disconnect();

		// Takes the first `MultimeterProbe` child of the socketed interactable, or null when
		// nothing interactable is socketed.
		_socketedProbe = Socket?.ServerSocketedInteractable is Interactable interactable
			? HierarchyUtils.GetChildrenOfType<MultimeterProbe>(interactable, false).FirstOrDefault()
			: null;

		_socketedProbe?.ConnectTo(GetPath());
	}

	public void ResetElectricalPinGroundMeasured()
	{
		GroundMeasured = IsGround;
	}

	public MultimeterProbe GetSocketedProbe()
	{
		return _socketedProbe;
	}

	public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield return new SynchronizableProperty(PropertyName.Socketed, false, this);
		yield return new SynchronizableProperty(PropertyName.GroundMeasured, false, this);
		yield return new SynchronizableProperty(PropertyName.IsSource, false, this);
		yield return new SynchronizableProperty(PropertyName.Voltage, false, this);
		yield return new SynchronizableProperty(PropertyName.Frequency, false, this);
		yield return new SynchronizableProperty(PropertyName.Phase, false, this);
		yield return new SynchronizableProperty(PropertyName.Current, false, this);
		yield return new SynchronizableProperty(PropertyName.IsGround, false, this);
		yield return new SynchronizableProperty(PropertyName.DisplayDcAcAsOpposite, false, this);
	}
}
