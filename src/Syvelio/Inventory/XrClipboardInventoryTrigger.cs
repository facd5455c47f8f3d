/*
 * Turns XR pointer events into inventory triggering for a clipboard inventory that sits beside the
 * pointed target. Each pointer event records the button state, finds the ClipboardInventory under
 * the target's parent, and registers or unregisters this trigger on enter and exit. Moves from the
 * registered trigger run the base intent check, and other events clear slot highlights and item
 * scaling. Base per-frame processing and retrieval depend on that registration, and a spawned node
 * is handed to the matching player's remote interactor to carry.
 */
using System;
using System.Linq;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactors;
using Syvelio.UI.Pointer;
using Syvelio.Utilities;

#nullable enable

namespace Syvelio.Inventory;

public partial class XrClipboardInventoryTrigger : BaseInventoryTrigger
{
    [Export] private XrPointer? _xrPointer;
    [Export] private XrDirectLocalInteractor? _localInteractor;
    /// <summary>
    /// Relative path from the target's parent to the inventory, empty until one is found; it then
    /// filters later targets and locates the inventory again.
    /// </summary>
    private string _inventoryNodePath = string.Empty;
    private ClipboardInventory? _clipboardInventory;
    private bool _isButtonPressed;

    protected override bool IsSingleTrigger => false;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _xrPointer);
        AssertionExceptionCustom.AssertNotNull(this, _localInteractor);
        // Unsubscribed in _ExitTree, which relies on the pointer that the asserts above require.
        _xrPointer!.PointingEvent += XrPointerOnPointingEvent;
    }

    public override void _ExitTree()
    {
        _xrPointer!.PointingEvent -= XrPointerOnPointingEvent;
    }

    public override void _Process(double delta)
    {
        // Base processing is skipped without a live inventory, or while another trigger owns it
        // and this one holds no item.
        if (_clipboardInventory == null ||
            !GodotObject.IsInstanceValid(_clipboardInventory) ||
            (!_clipboardInventory.CheckRegisteredTrigger(this) && CurrentInventoryItemData == null))
        {
            return;
        }

        base._Process(delta);
    }

    private void XrPointerOnPointingEvent(XrPointerEvent @event)
    {
        if (!GodotObject.IsInstanceValid(@event.Target))
        {
            return;
        }

        // Press state is recorded before the branch filter, so a release over an unrelated target
        // still clears it.
        if (@event.EventType == XrPointerEvent.Type.Pressed)
        {
            _isButtonPressed = true;
        }

        if (@event.EventType == XrPointerEvent.Type.Released)
        {
            _isButtonPressed = false;
        }

        // Ignore event targets not in the same grand parent branch.
        if (!string.IsNullOrEmpty(_inventoryNodePath) && !@event.Target.GetParent().HasNode(_inventoryNodePath))
        {
            return;
        }

        if (_clipboardInventory == null || !GodotObject.IsInstanceValid(_clipboardInventory))
        {
            if (string.IsNullOrEmpty(_inventoryNodePath))
            {
                // With no known path, the first ClipboardInventory found below the target's parent
                // is taken, and may be null.
                _clipboardInventory = @event.Target.GetParent().GetChildrenOfType<ClipboardInventory>(true).FirstOrDefault();
            }
            else
            {
                _clipboardInventory = @event.Target.GetParent().GetNode<ClipboardInventory>(_inventoryNodePath);
            }
        }

        if (_clipboardInventory != null)
        {
            // Recomputed on every event so the filter follows the latest target branch.
            _inventoryNodePath = @event.Target.GetParent().GetPathTo(_clipboardInventory);

            if (@event.EventType == XrPointerEvent.Type.Entered)
            {
                _clipboardInventory.TryRegisterTrigger(this);
            }

            if (@event.EventType == XrPointerEvent.Type.Moved)
            {
                // Another trigger may own the inventory, so only the registered one drives
                // highlighting.
                if (_clipboardInventory.CheckRegisteredTrigger(this))
                {
                    CheckInventoryIntentStatus(_clipboardInventory, _localInteractor);
                }
                else
                {
                    _clipboardInventory.ShowSlotHighlight(false);
                    ScaleGrabbedItem(false);
                }
            }
            else
            {
                _clipboardInventory.ShowSlotHighlight(false);
                ScaleGrabbedItem(false);
            }

            // The highlight and scaling are already cleared for this event type before
            // unregistering.
            if (@event.EventType == XrPointerEvent.Type.Exited)
            {
                _clipboardInventory.UnregisterTrigger(this);
            }
        }
    }

    protected override void OnSpawnedNodeProvided(SpawnedNodeProvidedEventData spawnedNodeProvidedEventDataNodePath)
    {
        if (_clipboardInventory == null ||
            !_clipboardInventory.CheckRegisteredTrigger(this) ||
            !IsTriggeringRetrieve())
        {
            return;
        }

        // The spawned node is handed over only if it belongs to this interactor's player and
        // nothing is carried yet.
        if (_localInteractor?.RemoteInteractor != null &&
            _localInteractor.RemoteInteractor.Player.UserId == spawnedNodeProvidedEventDataNodePath.UserId &&
            !_localInteractor.RemoteInteractor.IsCarrying)
        {
            _localInteractor.RemoteInteractor.CarryRequest = spawnedNodeProvidedEventDataNodePath.SpawnedNode;

            if (_localInteractor.TryGetInteractable(out var transit, out var _))
            {
                ScaleGrabbedInteractable(transit, true);
            }
        }
    }

    protected override Vector3? GetSpawnPosition()
    {
        return _localInteractor!.GlobalPosition;
    }

    protected override bool IsTriggeringRetrieve()
    {
        // Retrieval needs both ownership of the inventory and a pointer button still held.
        return _clipboardInventory != null && _clipboardInventory.CheckRegisteredTrigger(this) && _isButtonPressed;
    }
}
