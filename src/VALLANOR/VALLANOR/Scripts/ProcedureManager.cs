using System;
using Godot;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Scripts;

/// <summary>
/// Manages the currently active procedure in a procedure tab.
/// </summary>
[GlobalClass]
public partial class ProcedureManager : Node, ISynchronizable
{
	/// <summary>
	/// The instance of the ProcedureManager node.
	/// </summary>
	public static ProcedureManager Singleton;

	/// <summary>
	/// An action which can be called to re-notify the listeners of <see cref="OnCurrentProcedureChanged"/> to synchronize all clients.
	/// </summary>
	public static Action RequestNotify;

	/// <summary>
	/// Invoked when the currently active procedure changes, calling this will re-synchronize all clients.
	/// </summary>
	public static Action<int, int> OnCurrentProcedureChanged;

	/// <summary>
	/// The type of the procedure.
	/// </summary>
	public enum ProcedureType
	{
		/// <summary>
		/// The enum is sent to listeners as its int value, so reordering or inserting members
		/// changes what other clients receive; None must stay zero.
		/// </summary>
		None = 0,
		BeskyttelseslederesKontinuitet,
		Isolationstest,
		Polaritet,
		RCDTest,
		OvergangsmodstandTilNeutralJord,
		Kortslutningsniveau,
		Fasefølge,
		RCDTestAfLadestander,
		KortlægInstallation,
		Kortslutning,
		BrudPåBeskyttelsesleder
	}
	
	/// <summary>
	/// The currently active procedure in a procedure tab.
	/// </summary>
	private ProcedureType _currentlyShownProcedure = ProcedureType.BeskyttelseslederesKontinuitet;
	/// <summary>
	/// Every set notifies, even when the value is unchanged; use SetCurrentlyShownProcedureNoNotify
	/// to change it silently.
	/// </summary>
	public ProcedureType CurrentlyShownProcedure { 
		get {
			return _currentlyShownProcedure;
		}
		set {
			_currentlyShownProcedure = value;
			Notify();
		}
	}
	
	/// <summary>
	/// Sets the currently shown procedure without notifying listeners. This is used to override the currently shown
	/// procedure without re-synchronizing all clients and causing impediment for other clients.
	/// </summary>
	public void SetCurrentlyShownProcedureNoNotify(ProcedureType value)
	{
		_currentlyShownProcedure = value;
	}
	
	/// <summary>
	/// The currently in progress procedure, in this case in progress means that is actively being used by any instance.
	/// </summary>
	private ProcedureType _currentInProgressProcedure = ProcedureType.None;
	[Synchronize(false)]
	public ProcedureType CurrentInProgressProcedure {
		get {
			return _currentInProgressProcedure;
		}
		set {
			_currentInProgressProcedure = value;
			Notify();
		}
	}
	
	public override void _EnterTree()
	{
		base._EnterTree();
		
		// Set here rather than in _Ready so other nodes can reach the singleton before their own
		// _Ready runs.
		Singleton = this;
	}

	public override void _Ready()
	{
		base._Ready();
		
		SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());

		// Each instance subscribes once; the matching unsubscribe in _ExitTree keeps a freed node
		// from being notified.
		RequestNotify += Notify;
	}

	public override void _ExitTree()
	{
		base._ExitTree();
		
		RequestNotify -= Notify;
	}

	/// <summary>
	/// Notifies all listeners of <see cref="OnCurrentProcedureChanged"/> - this causes synchronization.
	/// </summary>
	public void Notify()
	{
		// Both values are always sent together, so any change to either one re-sends the whole
		// pair.
		OnCurrentProcedureChanged?.Invoke((int) CurrentlyShownProcedure, (int) CurrentInProgressProcedure);
	}
	
	public System.Collections.Generic.IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		// No properties are listed, so the synchronizer is created with an empty set.
		yield break;
	}
}
