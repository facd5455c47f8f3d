/*
 * Relays inventory requests between callers and event subscribers, keeping no state beyond the six
 * event delegates. Each public method wraps its arguments in a matching EventArgs subclass and
 * raises one event synchronously; with no subscribers the call does nothing. Deposits and
 * retrievals carry a user id and item data. Requests for current items and the data provided in
 * reply travel on separate events. Spawned-node and clear notifications each carry a user id.
 */
using Godot;
using Godot.Collections;


namespace Syvelio.Inventory;

/// <summary>
/// Event arguments for the DepositItem action. An item from the game is requested to be deposited.
/// </summary>
public class DepositItemEventData : System.EventArgs
{
	public readonly string UserId;
	public readonly InventoryItemData InventoryItemData;
	public readonly string InteractableNodePath;

	public DepositItemEventData(string userId, InventoryItemData inventoryItemData, string interactableNodePath)
	{
		UserId = userId;
		InventoryItemData = inventoryItemData;
		InteractableNodePath = interactableNodePath;
	}
}

/// <summary>
/// Event arguments for the RetrieveItem action. An item from the inventory is requested to be retrieved into the game.
/// </summary>
public class RetrieveItemEventData : System.EventArgs
{
	public readonly string UserId;
	public readonly InventoryItemData InventoryItemData;
	/// <summary>
	/// Unlike the other fields this one is writable, so a handler can change the position seen by
	/// handlers invoked after it on the same event.
	/// </summary>
	public Vector3 InteractorPosition;

	public RetrieveItemEventData(string userId, InventoryItemData inventoryItemData, Vector3 interactorPosition)
	{
		UserId = userId;
		InventoryItemData = inventoryItemData;
		InteractorPosition = interactorPosition;
	}
}

public class CurrentItemsProvidedEventData : System.EventArgs
{
	/// <summary>
	/// The dictionary reference passed to ProvideRequestedCurrentItems is stored as is, so every
	/// handler shares the same Godot dictionary instance.
	/// </summary>
	public Dictionary<string, Array<string>> InventoryData;

	public CurrentItemsProvidedEventData(Dictionary<string, Array<string>> inventoryData)
	{
		InventoryData = inventoryData;
	}
}

public class SpawnedNodeProvidedEventData : System.EventArgs
{
	public NodePath SpawnedNode;
	public string UserId;

	public SpawnedNodeProvidedEventData(NodePath spawnedNode, string userId)
	{
		SpawnedNode = spawnedNode;
		UserId = userId;
	}
}

public class ClearInventoryItemEventData : System.EventArgs
{
	public readonly string UserId;

	public ClearInventoryItemEventData(string userId)
	{
		UserId = userId;
	}
}

public class InventoryService : IInventoryService
{
	public event System.Action<DepositItemEventData> OnDepositItem;
	public event System.Action<RetrieveItemEventData> OnRetrieveItem;
	public event System.Action OnCurrentItemsRequested;
	public event System.Action<CurrentItemsProvidedEventData> OnCurrentItemsProvided;
	public event System.Action<SpawnedNodeProvidedEventData> OnSpawnedNodeProvided;
	public event System.Action<ClearInventoryItemEventData> OnClearInventoryItems;

	public void DepositItem(string userId, InventoryItemData itemData, NodePath interactablePath)
	{
		// The NodePath argument converts implicitly to the string stored in the event data, so
		// listeners receive a plain path string.
		OnDepositItem?.Invoke(new DepositItemEventData(userId, itemData, interactablePath));
	}

	public void RetrieveItem(string userId, InventoryItemData itemToSpawn, Vector3 interactorPosition)
	{
		OnRetrieveItem?.Invoke(new RetrieveItemEventData(userId, itemToSpawn, interactorPosition));
	}

	/// <summary>
	/// Raises OnCurrentItemsProvided, the counterpart to OnCurrentItemsRequested; because they are
	/// separate events, the request call itself returns no data.
	/// </summary>
	public void ProvideRequestedCurrentItems(Dictionary<string, Array<string>> inventoryData)
	{
		OnCurrentItemsProvided?.Invoke(new CurrentItemsProvidedEventData(inventoryData));
	}
	
	public void RequestInventoryStateForUser()
	{
		OnCurrentItemsRequested?.Invoke();
	}

	public void ProvideSpawnedNode(NodePath spawnedNode, string userId)
	{
		OnSpawnedNodeProvided?.Invoke(new SpawnedNodeProvidedEventData(spawnedNode, userId));
	}

	public void ClearInventoryItems(string userId)
	{
		OnClearInventoryItems?.Invoke(new ClearInventoryItemEventData(userId));
	}
}
