/*
 * Base Godot node for an inventory that checks whether a carried item may go in and passes
 * deposits and retrievals to the shared inventory service. The service is fetched when the node
 * enters the tree, so the deposit and retrieve calls need that to have happened first. Subclasses
 * supply the type, slot highlighting and selection, and may override the permissive or empty
 * defaults here.
 */
using System.Diagnostics.CodeAnalysis;
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using Syvelio.Utilities;

// ReSharper disable once CheckNamespace

namespace Syvelio.Inventory;

public abstract partial class BaseInventory : Node
{
    public abstract InventoryType InventoryType { get; }
    public abstract void ShowSlotHighlight(bool show, InventoryItemData itemData = null);
    public abstract void ResetSelectedItemData();

    protected IInventoryService InventoryService;

    public override void _EnterTree()
    {
        base._EnterTree();
        InventoryService = AppServiceLocator.Get<IInventoryService>();
    }

    public virtual bool SlotAvailable(InventoryItemData itemData)
    {
        return true;
    }

    /// <summary>
    /// Only the first InventoryItem child of the node is looked at; a node with none is rejected
    /// with null data.
    /// </summary>
    public bool ItemCanBeDeposited(Node3D itemNode, [NotNullWhen(true)] out InventoryItemData itemData)
    {
        var itemInventories = itemNode.GetChildrenOfType<InventoryItem>();

        if (itemInventories.Length > 0)
        {
            itemData = itemInventories[0].ItemData;
            // A stored item of the same type blocks the deposit; the base lookup always reports
            // none, so here only the type match decides.
            if (!TryGetItemWithSameType(itemData, out _))
            {
                return itemData.InventoryType == InventoryType;
            }
        }

        // Reached both when there is no InventoryItem child and when a same-type item is already
        // held, so the out value is null whenever the result is false.
        itemData = null;
        return false;
    }

    public virtual InventoryItemData GetSelectedItemData()
    {
        return null;
    }

    public virtual void DepositItem(string userId, InventoryItemData itemData, Interactable interactable)
    {
        if (interactable is not null)
        {
            InventoryService.DepositItem(userId, itemData, interactable.GetPath());
        }
        else
        {
            Log.Write("Interactable that is being deposited is null", LogLevel.Error, LogContext.None, true);
        }
    }

    public virtual void RetrieveItem(string userId, InventoryItemData itemData, Vector3? position)
    {
        if (position is not null)
        {
            InventoryService.RetrieveItem(userId, itemData, (Vector3)position);
        }

        // The selection is cleared even when no position is given, in which case nothing is
        // retrieved.
        ResetSelectedItemData();
    }

    protected virtual bool TryGetItemWithSameType(InventoryItemData itemData, out InventoryItemData similarItemData)
    {
        similarItemData = null;
        return false;
    }
}
