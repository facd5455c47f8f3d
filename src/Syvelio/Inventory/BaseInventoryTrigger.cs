/*
 * Per-frame state machine that turns what the local player's interactor is carrying into deposit
 * or retrieve actions on an inventory. Subclasses call CheckInventoryIntentStatus to record the
 * inventory and set an intent, and _Process acts on it the next time it runs. A DepositIntent
 * shows the slot highlight and a RetrieveIntent asks the inventory to retrieve the item; both then
 * reset to None. The actual deposit fires when the player stops carrying right after a
 * DepositIntent. The service event subscribed in _Ready is removed in _ExitTree.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactions;
using Syvelio.Utilities;

// ReSharper disable once CheckNamespace
namespace Syvelio.Inventory;

public partial class BaseInventoryTrigger : Node3D
{
	public enum InventoryIntentStatus
	{
		DepositIntent,
		RetrieveIntent,
		None
	}

	private BaseInventory _currentInventory;
	private InventoryIntentStatus _currentInventoryIntentStatus = InventoryIntentStatus.None;
	/// <summary>
	/// Holds the status before the latest change; release detection depends on it still reading
	/// DepositIntent after _Process has reset the current status to None.
	/// </summary>
	private InventoryIntentStatus _lastInventoryIntentStatus = InventoryIntentStatus.None;
	private InventoryItemData _currentInventoryItemData;

	private Interactable _currentInteractable;
	private IInventoryService _inventoryService;
	private ILocalPlayerInfoService _playerInfoService;
	private string _userId;
	public BaseInventory CurrentInventory => _currentInventory;
	protected InventoryItemData CurrentInventoryItemData => _currentInventoryItemData;
	protected virtual bool IsSingleTrigger => true;
	public InventoryIntentStatus CurrentInventoryIntentStatus => _currentInventoryIntentStatus;

	public override void _Ready()
	{
		base._Ready();
		_playerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
		_inventoryService = AppServiceLocator.Get<IInventoryService>();
		_inventoryService.OnSpawnedNodeProvided += OnSpawnedNodeProvided;
		_currentInventory = null;
		_currentInventoryItemData = null;
		_currentInteractable = null;
	}

	public override void _Process(double delta)
	{
		// IsInstanceValid guards against an inventory node that has been freed but is still
		// referenced.
		if (_currentInventory is null || !GodotObject.IsInstanceValid(_currentInventory))
		{
			return;
		}

		// The user id is fetched once and cached; while lookup fails, this logs an error on every
		// frame and skips all intent handling.
		if (string.IsNullOrEmpty(_userId))
		{
			if (!_playerInfoService.TryGetId(out _userId))
			{
				Log.Write("User Id is not found.", LogLevel.Error, LogContext.None, true);
				return;
			}
		}

		switch (_currentInventoryIntentStatus)
		{
			case InventoryIntentStatus.DepositIntent:
				_currentInventory.ShowSlotHighlight(show: true, _currentInventoryItemData);
				ResetInventoryIntentStatus();
				break;

			case InventoryIntentStatus.RetrieveIntent:
				if (_currentInventoryItemData is not null)
				{
					_currentInventory.RetrieveItem(_userId, _currentInventoryItemData, GetSpawnPosition());
				}

				ResetInventoryIntentStatus();
				break;

			case InventoryIntentStatus.None:
				// When this is false, the highlight is left as it is in the None state.
				if (IsSingleTrigger)
				{
					_currentInventory.ShowSlotHighlight(show: false);
				}

				// Clearing here means a pending deposit only completes if
				// CheckInventoryIntentStatus runs again before a _Process pass finds the status
				// None.
				_currentInventoryItemData = null;
				_currentInteractable = null;
				break;
		}
	}

	public override void _ExitTree()
	{
		_inventoryService.OnSpawnedNodeProvided -= OnSpawnedNodeProvided;
		base._ExitTree();
	}

	protected void CheckInventoryIntentStatus(BaseInventory inventory, LocalInteractor localInteractor)
	{
		_currentInventory = inventory;

		if (localInteractor.RemoteInteractor is not null)
		{
			var remoteInteractor = localInteractor.RemoteInteractor;
			if (remoteInteractor.IsCarrying)
			{
				// Records whether item data was already held, so that shrinking is switched on
				// only the first time a depositable item is detected.
				var hasItem = _currentInventoryItemData is not null;
				// && binds tighter than ||, so a still-valid cached interactable is reused and
				// only otherwise is the interactor queried, writing straight into
				// _currentInteractable.
				if (_currentInteractable is not null &&
				    GodotObject.IsInstanceValid(_currentInteractable) ||
				    localInteractor.TryGetInteractable(out _currentInteractable, out _))
				{
					// This overwrites _currentInventoryItemData, and sets it to null when the item
					// cannot be deposited.
					if (_currentInventory.ItemCanBeDeposited(_currentInteractable, out _currentInventoryItemData))
					{
						if (!hasItem)
						{
							ScaleGrabbedItem(scale: true);
						}

						SetInventoryIntentStatus(InventoryIntentStatus.DepositIntent);
						return;
					}
				}

				// Carrying something that cannot be deposited cancels any intent.
				ResetInventoryIntentStatus();
			}
			else if (
				_lastInventoryIntentStatus == InventoryIntentStatus.DepositIntent &&
				_currentInventoryItemData is not null &&
				!remoteInteractor.IsCarrying)
			{
				// The interactable reference is dropped whether or not a slot was free.
				if (_currentInventory.SlotAvailable(_currentInventoryItemData))
				{
					_currentInventory.DepositItem(_userId, _currentInventoryItemData, _currentInteractable);
				}

				_currentInteractable = null;
				ResetInventoryIntentStatus();
			}
			else
			{
				// Not carrying and no deposit pending: poll the inventory's selection, and move to
				// retrieve only if the subclass reports a retrieve trigger.
				_currentInventoryItemData = _currentInventory.GetSelectedItemData();
				if (_currentInventoryItemData is not null)
				{
					if (IsTriggeringRetrieve())
					{
						SetInventoryIntentStatus(InventoryIntentStatus.RetrieveIntent);
					}
				}
			}
		}
	}

	protected void ResetCurrentInventory()
	{
		if (GodotObject.IsInstanceValid(_currentInventory))
		{
			_currentInventory.ShowSlotHighlight(false);
			_currentInventory = null;
		}

		// Shrinking is switched off even when the inventory reference was already invalid.
		ScaleGrabbedItem(scale: false);
		ResetInventoryIntentStatus();
	}

	protected void ScaleGrabbedItem(bool scale)
	{
		if (_currentInteractable is not null && GodotObject.IsInstanceValid(_currentInteractable))
		{
			ScaleGrabbedInteractable(_currentInteractable, scale);
		}
	}

	protected virtual Vector3? GetSpawnPosition()
	{
		return null;
	}

	private void SetInventoryIntentStatus(InventoryIntentStatus status)
	{
		// Every status change moves the current status into the last one, including resets to
		// None.
		_lastInventoryIntentStatus = _currentInventoryIntentStatus;
		_currentInventoryIntentStatus = status;
	}

	private void ResetInventoryIntentStatus()
	{
		SetInventoryIntentStatus(InventoryIntentStatus.None);
	}

	protected virtual void OnSpawnedNodeProvided(SpawnedNodeProvidedEventData spawnedNodeProvidedEventDataNodePath)
	{
	}

	protected static void ScaleGrabbedInteractable(Interactable interactable,
		bool scale)
	{
		// Only the first GrabInteraction child is changed; an interactable without one is left
		// alone.
		var grabInteractions = interactable.GetChildrenOfType<GrabInteraction>();
		if (grabInteractions.Length > 0)
		{
			grabInteractions[0].ShrinkWhenGrabbed = scale;
		}
	}

	protected virtual bool IsTriggeringRetrieve()
	{
		return false;
	}
}
