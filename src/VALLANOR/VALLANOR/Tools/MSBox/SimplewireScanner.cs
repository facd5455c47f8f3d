using System.Collections.Generic;
using System.Linq;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Synchronisation;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Tools.MSBox;

/// <summary>
/// Class which scans for signals while in use. is Client authoratitive
/// </summary>
[GlobalClass]
public partial class SimplewireScanner : Node3D, ISynchronizable
{
    /// <summary>
    /// Add referenced map manager which handles the map state of unlocked Map Parts
    /// </summary>
	[Export] private InstallationMapManager _installationMapManager;
	
    /// <summary>
    /// Add referenced screen which should show the detected connection
    /// </summary>
	[Export] private SimplewireScannerScreen _simplewireScannerScreen;
	
    /// <summary>
    /// Add this node's own interactable
    /// </summary>
	[Export] private Interactable _selfInteractable;
	
    /// <summary>
    /// Add the node which will be moved to the position of the detected scanner position 
    /// </summary>
	[Export] private Node3D _nodeToMoveDuringScanning;

	[Export(PropertyHint.Range, "0.01f, 1f")]
	private float _smoothingFactor;
	
	/// <summary>
	/// When setting CanScan to true, the hover signal's lastest state is updated to the connected server and UI
	/// </summary>
	[Synchronize(false)] 
	public bool CanScan{
		get => _canScan;
		set
		{
			_canScan = value;
			// Clearing happens on every false assignment, including when it was already false.
			if (!_canScan) // removes the last detected state since no scanning occurs while disabled
			{
               ResetDetectedSignals();
			}
		}
	}

	private bool _canScan;
	private readonly Dictionary<int, SimplewireScannerStatus> _detectedSignals = new();
	private readonly List<Node3D> _hovers = new();
	private SimplewireScannerTarget _currentHover;
	private ulong _startTimeOfCurrentHover;
	/// <summary>
	/// Milliseconds, compared against Time.GetTicksMsec differences.
	/// </summary>
	private const ulong MinScanDuration = 1000;
	
	public override void _Ready()
	{
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _installationMapManager);
		AssertionExceptionCustom.AssertNotNull(this, _simplewireScannerScreen);
		AssertionExceptionCustom.AssertNotNull(this, _selfInteractable);
		AssertionExceptionCustom.AssertNotNull(this, _nodeToMoveDuringScanning);
		
		if (IsMultiplayerAuthority())
		{
			// Static events: handlers must be removed in _ExitTree, otherwise freed scanners keep
			// being called.
			SimplewireScannerTarget.Hovered += OnTargetHovered;
			SimplewireScannerTarget.Unhovered += OnTargetUnhovered;
			_simplewireScannerScreen.ResetText();
		}
		
		// The interactable triggers so radio collision shapes are enabled
		_selfInteractable.OnStart += OnInteractionStart;
		_selfInteractable.OnStop += OnInteractionStop;
		SynchronizationUtils.CreateSynchronizer<SimplewireScanner>(this, GetSynchronizableProperties());
	}
	
	public override void _ExitTree()
	{
		base._ExitTree();
		if (IsMultiplayerAuthority())
		{
			SimplewireScannerTarget.Hovered -= OnTargetHovered;
			SimplewireScannerTarget.Unhovered -= OnTargetUnhovered;
		}
	}

	public override void _Process(double delta)
	{
		base._Process(delta);
		// Make scanning object follow the hover position of a scanning point. 
		// If not hovering, follow the pointer but smoother

        var targetTransform = _currentHover?.ScanningPoint != null ? _currentHover.ScanningPoint.GlobalTransform : _selfInteractable.GlobalTransform;
        // A factor of 1 moves at full rate toward the pointer; the exported factor between 0.01
        // and 1 slows the approach to a scanning point.
        var smoothingScale = _currentHover?.ScanningPoint != null ? _smoothingFactor : 1;
        
        _nodeToMoveDuringScanning.GlobalTransform =
            Math.SmoothTowards(_nodeToMoveDuringScanning.GlobalTransform, targetTransform, delta*smoothingScale, 18f);
		// Every peer moves the visual node, but only the authority tracks hovers and unlocks map
		// parts.
		if (!IsMultiplayerAuthority()) return; 
		
		// Reset hover state if no scanning of the object has happened
		if (_selfInteractable.Interactor == null)
		{
			_hovers.Clear();
			_currentHover = null;
			// Parking the start time at uint.MaxValue makes the subtraction below wrap to a small
			// tick count, so the duration check cannot pass until a new hover sets a real start
			// time.
			_startTimeOfCurrentHover = uint.MaxValue;
		}
		
		// Check in process the hover duration
		var currentTicksInMs = Time.GetTicksMsec();
		// Unsigned math: with a start of 5000 ms and now 6200 ms this is 1200, which is above
		// MinScanDuration.
		var deltaTimeOfCurrentHover = currentTicksInMs - _startTimeOfCurrentHover;
		if (CanScan && deltaTimeOfCurrentHover > MinScanDuration && _currentHover != null)
		{
            // try add if gets fulfilled 
			_installationMapManager.TryAddMapParts(_currentHover.MapPartsToUnlock);
			// Restarting the timer means map parts are requested again every further second while
			// the same target stays hovered, so TryAddMapParts must tolerate repeats.
			_startTimeOfCurrentHover = currentTicksInMs;
		}
	}
	
	/// <summary>
	/// Enables the signal detector collisions on client side. The collisions disappear if left the radio
	/// </summary>
	private void OnInteractionStart()
	{
		SimplewireScannerTarget.RequestSetCollisionEnabled?.Invoke(true);
	}

	/// <summary>
	/// Disables the signal detector collisions
	/// </summary>
	private void OnInteractionStop()
	{
		SimplewireScannerTarget.RequestSetCollisionEnabled?.Invoke(false);
	}
	
	private void OnTargetHovered(SimplewireScannerTarget surface, int peerId)
	{
		// Only hovers reported for the peer that currently holds this scanner count; with no
		// interactor the null comparison always returns early.
		if (_selfInteractable.Interactor?.GetMultiplayerAuthority() != peerId)
		{
			return;
		}

        // Tracks hover 
		_hovers.Add(surface);
		_currentHover = surface;
		_startTimeOfCurrentHover = Time.GetTicksMsec();

		// Hover tracking above still runs while scanning is disabled so the timer is ready when it
		// is enabled.
		if (!CanScan)
		{
			return;
		}

        // Update the screen if detects a Signal 
        if (surface.SignalIndices is not null)
            foreach (var signalIndex in surface.SignalIndices)
                UpdateSignal(signalIndex, SimplewireScannerStatus.Near);
	}

	private void OnTargetUnhovered(SimplewireScannerTarget surface, int peerId)
	{
		if (_selfInteractable.Interactor?.GetMultiplayerAuthority() != peerId)
		{
			return;
		}

        // Tracks last hover 
		for (var i = _hovers.Count - 1; i >= 0; i--)
		{
			if (_hovers[i] == surface)
			{
				_hovers.RemoveAt(i);
			}
		}
		// The current hover is cleared once no hovered surface remains; if the left surface was the
		// current one, it switches to the latest remaining surface.
		if (_hovers.Count == 0)
		{
			_currentHover = null;
			_startTimeOfCurrentHover = uint.MaxValue;
		}
		else if (_currentHover == surface)
		{
			_currentHover = _hovers[_hovers.Count - 1] as SimplewireScannerTarget;
			_startTimeOfCurrentHover = Time.GetTicksMsec();
		}
		
		if (!CanScan)
		{
			return;
		}

        // Update the screen if Signal is lost 
        if (surface.SignalIndices is not null)
            foreach (var signalIndex in surface.SignalIndices)
                UpdateSignal(signalIndex, SimplewireScannerStatus.Lost);

	}
	
    /// <summary>
    /// Updates the signal status for a specific signal index in the scanner.
    /// </summary>
    /// <param name="signalIndex">The index of the signal to update.</param>
    /// <param name="status">The new status to set for the signal.</param>
	private void UpdateSignal(int signalIndex, SimplewireScannerStatus status)
	{
		// TryAdd followed by the indexer is equivalent to a plain assignment; the second line
		// alone already adds or overwrites.
		_detectedSignals.TryAdd(signalIndex, status);
		_detectedSignals[signalIndex] = status;
		_simplewireScannerScreen.UpdateSignal(signalIndex, status);
		var titleIndex = -1;

        // Decides which signal shows in the title so the last detection is prioritized on the UI
		if (status == SimplewireScannerStatus.Near)
		{
			titleIndex = signalIndex;
		}
		else
		{
			// Dictionary order is not guaranteed, so which remaining Near signal becomes the title
			// is unspecified.
			foreach (var detectedSignal in _detectedSignals.Where(s => s.Value == SimplewireScannerStatus.Near))
			{
				titleIndex = detectedSignal.Key;
				break;
			}
		}

        // fallback in case no "Near" signal is found
		if (titleIndex == -1)
		{
			titleIndex = signalIndex;
		}
		_simplewireScannerScreen.UpdateTitle(titleIndex, _detectedSignals.GetValueOrDefault(titleIndex));
	}

	/// <summary>
    /// Resets all detected signals and clears the signal dictionary.
    /// </summary>
	private void ResetDetectedSignals()
	{
		_simplewireScannerScreen.ResetText();
		_detectedSignals.Clear();
	}

	public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield break;
	}
}
