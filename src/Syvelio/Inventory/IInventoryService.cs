/*
 * Declares the inventory service: deposit, retrieve, clear and item-state calls, each with an
 * event that carries its data. Current items travel as a Godot dictionary from string keys to
 * string arrays.
 */
using Godot;
using System;

namespace Syvelio.Inventory;

public delegate void RetrieveItemEvent(RetrieveItemEventData eventData);
public delegate void DepositItemEvent(DepositItemEventData eventData);

public interface IInventoryService {
    event Action<DepositItemEventData> OnDepositItem;
    event Action<RetrieveItemEventData> OnRetrieveItem;
    event Action OnCurrentItemsRequested;
    event Action<CurrentItemsProvidedEventData> OnCurrentItemsProvided;
    event Action<SpawnedNodeProvidedEventData> OnSpawnedNodeProvided;
    event Action<ClearInventoryItemEventData> OnClearInventoryItems;
    
    void DepositItem(string userId, InventoryItemData itemData, NodePath interactablePath);
    void RetrieveItem(string userId, InventoryItemData itemToRetrieve, Vector3 interactorPosition);
    void ProvideRequestedCurrentItems(Godot.Collections.Dictionary<string, Godot.Collections.Array<string>> inventoryData);
    /// <summary>
    /// RequestInventoryStateForUser takes no user id, while ProvideRequestedCurrentItems answers
    /// with data keyed by string.
    /// </summary>
    void RequestInventoryStateForUser();
    void ProvideSpawnedNode(NodePath spawnedNode, string userId);
    void ClearInventoryItems(string userId);
}
