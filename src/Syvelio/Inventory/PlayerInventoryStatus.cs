/*
 * Keeps, per user ID, a list of inventory item resource paths and relays the inventory service's
 * deposit, retrieve, clear and current-items events onto it. Deposit and retrieve events are sent
 * by RPC to the server peer, where only the multiplayer authority edits a copy of the dictionary
 * and assigns it back through InventoryStatus. That setter hands the new dictionary to the
 * service, so the service sees each change. The synchronizer created on entering the tree covers
 * InventoryStatus, and the service subscriptions made there are removed on exit.
 */
using System;
using System.Linq;
using Godot;
using Godot.Bridge;
using Godot.Collections;
using Godot.NativeInterop;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;

namespace Syvelio.Inventory;

/// <summary>
/// Multiplayer bridge between the local <see cref="IInventoryService"/> and the
/// synchronized per-user inventory status.
///
/// <para>Deposit/retrieve requests route via <c>RpcId(1, ...)</c> to the server,
/// which mutates the status dictionary; every assignment of
/// <see cref="InventoryStatus"/> provides the current items back to the service.</para>
/// </summary>
[GlobalClass]
public partial class PlayerInventoryStatus : Node, ISynchronizable
{
	private Dictionary<string, Array<string>> _inventoryStatus = new();

	protected Dictionary<string, Array<string>> InventoryStatus
	{
		get => _inventoryStatus;
		// Assigning through this setter, not the field, is what pushes the items to the service;
		// every server method ends by assigning here for that reason.
		private set
		{
			_inventoryStatus = value;
			_inventoryService.ProvideRequestedCurrentItems(InventoryStatus);
		}
	}

	private IInventoryService _inventoryService;


	public override void _EnterTree()
	{
		// Create the synchronizer from SynchronizableProperties.
		this.CreateSynchronizer<PlayerInventoryStatus>(GetSynchronizableProperties());

		_inventoryService = AppServiceLocator.Get<IInventoryService>();

		// Each subscription here has a matching removal in _ExitTree, so re-entering the tree does
		// not add a second handler.
		_inventoryService.OnDepositItem += ClientOnDepositItem;
		_inventoryService.OnRetrieveItem += ClientOnRetrieveItem;
		_inventoryService.OnCurrentItemsRequested += ClientOnCurrentItemsRequested;
		_inventoryService.OnClearInventoryItems += ClientOnClearInventoryItems;
	}

	public override void _ExitTree()
	{
		_inventoryService.OnDepositItem -= ClientOnDepositItem;
		_inventoryService.OnRetrieveItem -= ClientOnRetrieveItem;
		_inventoryService.OnCurrentItemsRequested -= ClientOnCurrentItemsRequested;
		_inventoryService.OnClearInventoryItems -= ClientOnClearInventoryItems;
	}

	// ── Retrieve path ──────────────────────────────────────────────────────
	// ClientOn* body routes via RpcId(1, ...) to ServerPerform*.

	private void ClientOnRetrieveItem(RetrieveItemEventData retrieveItemEventData)
	{
		// Only the item's resource path travels, so the server identifies items by path.
		RpcId(MultiplayerPeer.TargetPeerServer,
			MethodName.ServerPerformRetrieveItem,
			retrieveItemEventData.UserId,
			retrieveItemEventData.InventoryItemData.ResourcePath);
	}

	/// <summary>
	/// AnyPeer lets clients call this, and CallLocal makes the server's own request run here too.
	/// </summary>
	[Rpc(
		MultiplayerApi.RpcMode.AnyPeer,
		CallLocal = true,
		TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
	private void ServerPerformRetrieveItem(string userId, string inventoryItemDataResourcePath)
	{
		// Peers other than the authority ignore the request, so only one peer changes the status.
		if (!IsMultiplayerAuthority())
		{
			return;
		}

		Dictionary<string, Array<string>> modifiedStatus = new(_inventoryStatus);

		// A user with no entry is left unchanged and the setter is not run.
		if (modifiedStatus.TryGetValue(userId, out Array<string> currentItems))
		{
			currentItems.Remove(inventoryItemDataResourcePath);
			modifiedStatus[userId] = currentItems;
			InventoryStatus = modifiedStatus;
		}
	}

	private void ClientOnDepositItem(DepositItemEventData depositItemEventData)
	{
		RpcId(MultiplayerPeer.TargetPeerServer,
			MethodName.ServerPerformDepositItem,
			depositItemEventData.UserId,
			depositItemEventData.InventoryItemData.ResourcePath);
	}

	[Rpc(
		MultiplayerApi.RpcMode.AnyPeer,
		CallLocal = true,
		TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
	private void ServerPerformDepositItem(string userId, string inventoryItemDataResourcePath)
	{
		if (!IsMultiplayerAuthority())
		{
			return;
		}

		Dictionary<string, Array<string>> modifiedStatus = new(_inventoryStatus);

		// A user's first deposit creates a one-item list; depositing a path already listed adds
		// nothing, though the dictionary is still reassigned.
		if (!modifiedStatus.TryGetValue(userId, out Array<string> currentItems))
		{
			Array<string> createdItems = [inventoryItemDataResourcePath];
			modifiedStatus.Add(userId, createdItems);
		}
		else if (!currentItems.Contains(inventoryItemDataResourcePath))
		{
			currentItems.Add(inventoryItemDataResourcePath);
		}

		InventoryStatus = modifiedStatus;
	}

	private void ClientOnCurrentItemsRequested()
	{
		_inventoryService.ProvideRequestedCurrentItems(InventoryStatus);
	}

	private void ClientOnClearInventoryItems(ClearInventoryItemEventData clearInventoryItemEventData)
	{
		// Clearing is handled directly on the authority, with no RPC.
		if (!IsMultiplayerAuthority())
		{
			return;
		}

		Dictionary<string, Array<string>> modifiedStatus = new(_inventoryStatus);

		if (!modifiedStatus.TryGetValue(clearInventoryItemEventData.UserId, out Array<string> currentItems))
		{
			return;
		}

		currentItems.Clear();
		modifiedStatus[clearInventoryItemEventData.UserId] = currentItems;
		InventoryStatus = modifiedStatus;
	}

	public System.Collections.Generic.IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield return new SynchronizableProperty(
			PropertyName.InventoryStatus,
			false,
			this);
	}
}
