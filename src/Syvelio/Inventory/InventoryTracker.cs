/*
 * Passes inventory deposit and retrieve events from the inventory service to peer 1, which frees
 * deposited item nodes or spawns retrieved item scenes through a MultiplayerSpawner. Handlers are
 * subscribed in _Ready and removed in _ExitTree. Spawns use a custom spawn function that reads
 * user id, scene path and position from an array. The last spawn's user id is kept in a field so
 * the spawned node's path can be given back to the service with that user.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Interaction.Common;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;

namespace Syvelio.Inventory;

/// <summary>
/// This deals with the deposit/retrieving inventory items
/// </summary>
[GlobalClass]
public partial class InventoryTracker : Node
{
	/// <summary>
	/// Must be assigned in the editor, as _Ready asserts.
	/// </summary>
	[Export] private MultiplayerSpawner _inventorySpawner;

	/// <summary>
	/// Written by the spawn function and read by OnSpawned, so it holds only the most recent
	/// spawn's user on this peer.
	/// </summary>
	private string _currentUserRequestingRetrieve;
	private IInventoryService _inventoryService;
	private IPlatformInfo _platformInfo;

	public override void _Ready()
	{
		AssertionExceptionCustom.AssertNotNull(this, _inventorySpawner);

		_inventoryService = AppServiceLocator.Get<IInventoryService>();
		_platformInfo = AppServiceLocator.Get<IPlatformInfo>();
		_inventoryService.OnDepositItem += OnDepositItem;
		_inventoryService.OnRetrieveItem += OnRetrieveItem;

		SetupSpawner();
	}

	private void SetupSpawner()
	{
		AssertionExceptionCustom.AssertNotNull(this, _inventorySpawner);

		// godot 4 can not serialize variants so we need to set a custom spawn function
		_inventorySpawner.SpawnFunction = Callable.From((Array spawnParams) => SpawnNode(spawnParams));
		_inventorySpawner.Spawned += OnSpawned;
	}

	private void OnDepositItem(DepositItemEventData depositItemEventData)
	{
		// A deposit with no node path is dropped before any network call.
		if (depositItemEventData.InteractableNodePath == null) return;
		// Peer 1 is the server in Godot multiplayer; CallLocal lets a server-side call run
		// locally.
		RpcId(1, MethodName.DepositItem, depositItemEventData.InteractableNodePath);
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
	private void DepositItem(string interactablePath)
	{
		if (!IsMultiplayerAuthority()) return;
		
		var interactableNode = GetNodeOrNull(interactablePath);
		
		if (interactableNode != null)
		{
			// An item not under a spawner is logged and left in place instead of being freed.
			if (interactableNode.GetParentOrNull<Node>() is not MultiplayerSpawner)
			{
				Log.Write("Scene setup error: Inventory items must be placed under a MultiplayerSpawner, so they can be destroyed safely when deposited", LogLevel.Error, LogContext.None, true);
				return;
			}

			if (interactableNode is Interactable item)
			{
				// Interaction is stopped on the server before the node is queued for freeing.
				item.ServerStopInteraction();
			}
			
			interactableNode.QueueFree();
		}
	}

	private void OnRetrieveItem(RetrieveItemEventData retrieveItemEventData)
	{
		RpcId(1, MethodName.RetrieveItem, retrieveItemEventData.UserId, 
			retrieveItemEventData.InventoryItemData.ItemScene,
			retrieveItemEventData.InteractorPosition);
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
	private void RetrieveItem(string userId, string itemToSpawnItemScene, Vector3 interactorPosition)
	{
		if (!IsMultiplayerAuthority()) return;
		
		SpawnNode(userId, itemToSpawnItemScene, interactorPosition);
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
	private void SpawnNode(string userId, string resourcePath, Vector3 position)
	{
		if (!IsMultiplayerAuthority()) return;

		// Only a scene inside the project is spawned; any other path a peer sends is ignored.
		if (!resourcePath.StartsWith("res://") || resourcePath.Contains("..") || ResourceLoader.Load(resourcePath) is not PackedScene) return;
		
		_inventorySpawner.AddSpawnableScene(resourcePath);

		// The array order must match the indices read in SpawnNode(Array).
		var spawnedObject = _inventorySpawner.Spawn(new Array { userId, resourcePath, position });
		
		if (spawnedObject != null && _platformInfo.HasLocalPlayer)
		{
			_inventoryService.ProvideSpawnedNode(spawnedObject.GetPath(), userId);
		}
	}

	private Node SpawnNode(Array spawnParams)
	{
		// Set before instantiating so OnSpawned, which runs after this returns, pairs the node
		// with this user.
		_currentUserRequestingRetrieve = spawnParams[0].AsString();
		var resourcePath = spawnParams[1].AsString();
		var position = spawnParams[2].As<Vector3>();
		var itemToSpawn =
			ResourceLoader.Load<PackedScene>(resourcePath).Instantiate();
		// For example, a scene root named Lamp becomes "(Spawned) Lamp".
		itemToSpawn.SetName($"(Spawned) {itemToSpawn.Name}");

		// Roots that are not Node3D keep their scene position.
		if (itemToSpawn is Node3D node3D)
		{
			node3D.Position = position;
		}

		return itemToSpawn;
	}

	private void OnSpawned(Node node)
	{
		_inventoryService.ProvideSpawnedNode(node.GetPath(), _currentUserRequestingRetrieve);
	}

	public override void _ExitTree()
	{
		AssertionExceptionCustom.AssertNotNull(this, _inventoryService);
		_inventoryService.OnDepositItem -= OnDepositItem;
		_inventoryService.OnRetrieveItem -= OnRetrieveItem;
	}
}
