/*
 * Spawns tool items from number keys 1–9, each mapped to a slot in an exported item-data array. A
 * key press resolves the slot, then fetches and caches the local user id through the service
 * locator. It then calls RetrieveItem with a point under the mouse. When the inventory service
 * reports a spawned node for the same user, the path of that node's first Interactable becomes the
 * remote interactor's carry request.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactors;
using Syvelio.Utilities;

namespace Syvelio.Inventory;

public partial class KeyInventory : BaseInventory
{
    /// <summary>
    /// Index i is bound to key i+1, so only indices 0–8 can be reached from the keyboard.
    /// </summary>
    [Export] private Godot.Collections.Array<InventoryItemData> _inventoryItemData;
    [Export] private PcRayLocalInteractor _pcRayLocalInteractor;
    [Export] private Camera3D _camera;

    public override InventoryType InventoryType => InventoryType.Tools;

    private ILocalPlayerInfoService _playerInfoService;
    /// <summary>
    /// Stays -1 until a key picks a slot with valid data.
    /// </summary>
    private int _keyInventoryCurrentIndex = -1;
    /// <summary>
    /// Cached after the first successful TryGetId, so the service is only asked while this is
    /// empty.
    /// </summary>
    private string _userId;
    public override void _EnterTree()
    {
        base._EnterTree();

        InventoryService.OnSpawnedNodeProvided += OnSpawnedNodeProvided;
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        if (@event is InputEventKey eventKey)
        {
            var key = eventKey.PhysicalKeycode;
            // Accepts only the first press of physical keys 1–9, not auto-repeat; for example,
            // Key3 gives index 2.
            if (key >= Key.Key1 && key <= Key.Key9 && eventKey.Pressed && !eventKey.Echo)
            {
                TrySetKeyInventoryCurrentIndex((int)key - (int)Key.Key1);
            }
        }
    }
    
    public override void ShowSlotHighlight(bool show, InventoryItemData itemData = null)
    {
    }
    public override InventoryItemData GetSelectedItemData()
    {
        return null;
    }

    private InventoryItemData GetOrLoadInventoryItemData(int slotIndex)
    {
        // Returns null for an index past the end or a freed resource, which turns the selection
        // into a no-op.
        if (_inventoryItemData.Count > slotIndex && GodotObject.IsInstanceValid(_inventoryItemData[slotIndex]))
            return _inventoryItemData[slotIndex];
        return null;
    }
    public void TrySetKeyInventoryCurrentIndex(int newIndex)
    {
        var newItemData = GetOrLoadInventoryItemData(newIndex);
        if (newItemData != null)
        {
            // Set before the id check, so the index changes even when no id is found.
            _keyInventoryCurrentIndex = newIndex;
            
            if (string.IsNullOrEmpty(_userId))
            {
                _playerInfoService ??= AppServiceLocator.Get<ILocalPlayerInfoService>();
                if(_playerInfoService is null || !_playerInfoService.TryGetId(out _userId))
                {
                    Log.Write("User Id is not found.", LogLevel.Error);
                    return;
                }
            }
            // The spawn position is null when there is no remote interactor.
            RetrieveItem(_userId, newItemData, GetSpawnPosition());
        }
    }

    private Vector3? GetSpawnPosition()
    {
        if (_pcRayLocalInteractor.RemoteInteractor != null)
        {
            return GetMouseTransform3D().Origin;
        }
        
        return _pcRayLocalInteractor.RemoteInteractor?.GlobalPosition;
    }

    private Transform3D GetMouseTransform3D()
    {
        var mouseScreenPosition2D = GetViewport().GetMousePosition();
        var origin = _camera.ProjectRayOrigin(mouseScreenPosition2D);
        var ray = _camera.ProjectRayNormal(mouseScreenPosition2D);
        var transform3D = Transform3D.Identity.LookingAt(ray);
        transform3D.Origin = origin;
        return transform3D;
    }

    private void OnSpawnedNodeProvided(SpawnedNodeProvidedEventData spawnedNodeProvidedEventDataNodePath)
    {
        // Reacts only to spawns for the remote interactor's own user, and only when that
        // interactor is a PcRayRemoteInteractor.
        if (_pcRayLocalInteractor.RemoteInteractor != null
            && _pcRayLocalInteractor.RemoteInteractor.Player.UserId == spawnedNodeProvidedEventDataNodePath.UserId 
            && _pcRayLocalInteractor.RemoteInteractor is PcRayRemoteInteractor pcRayRemoteInteractor)
        {
            // SpawnedNode is resolved from the scene root, and the first Interactable's path
            // becomes the carry request.
            var children = GetTree().Root.GetNodeOrNull(spawnedNodeProvidedEventDataNodePath.SpawnedNode).GetChildrenOfType<Interactable>();
            bool hasInteractable = children.Length > 0;
            if (hasInteractable) pcRayRemoteInteractor.CarryRequest = children[0].GetPath();
        }
    }
    
    /// <summary>
    /// Returns the exported array itself, not a copy.
    /// </summary>
    public Godot.Collections.Array<InventoryItemData> InventoryItemDatas()
    {
        return _inventoryItemData;
    }

    public override void ResetSelectedItemData()
    {
        
    }
}
