using System.Linq;
using Godot;
using Godot.Bridge;
using Godot.Collections;
using Godot.NativeInterop;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactors;
using Syvelio.Utilities;

namespace Syvelio.Inventory;

/// <summary>
/// PC-interactor inventory bridge: hooks the <b>first</b> <see cref="ClipboardInventory"/>
/// under the configured container and wires deposit / retrieve interactions
/// through the PC's ray interactor.
///
/// <para><b>Carry release:</b> after a successful deposit the trigger releases the
/// carry via <c>remote.CarryRequest = null</c> directly.</para>
/// </summary>
public partial class PcClipboardInventoryTrigger : BaseInventoryTrigger
{
	[Export] private Control _clipboardRoot;
	[Export] private PcRayLocalInteractor _pcRayInteractor;

	private ClipboardInventory _boundInventoryUi;
	private InventoryItemData _lastHighlightTarget;
	private bool _isRequestingRetrieve;

	public override void _Ready()
	{
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _pcRayInteractor);
		AssertionExceptionCustom.AssertNotNull(this, _clipboardRoot);
	}

	public override void _Process(double delta)
	{
		base._Process(delta);

		// Re-runs until a ClipboardInventory exists, and again once the bound instance has been
		// freed, so a rebuilt clipboard gets hooked too.
		if (_boundInventoryUi == null || !GodotObject.IsInstanceValid(_boundInventoryUi))
		{
			// Hook the first ClipboardInventory child of the container once the
			// scene tree has populated it.
			var inventory = HierarchyUtils.GetChildrenOfType<ClipboardInventory>(_clipboardRoot, true).FirstOrDefault();
			if (inventory != null)
			{
				inventory.ItemSlotButtonPressed += OnSlotPressed;
				inventory.InventoryAreaPressed  += OnInventoryAreaPressed;
				_boundInventoryUi = inventory;
			}
		}

		// Per-frame highlight refresh — tracks the focused remote's carry state and
		// lights the eligible inventory accordingly, so the highlight follows
		// the cursor between frames.
		UpdateDepositHighlight();
	}

	/// <summary>
	/// Updates the inventory's slot highlight based on whether the focused
	/// player is currently carrying an item that could be deposited.
	/// Shows the highlight when a valid deposit candidate exists; hides it
	/// when state transitions back to "no candidate" or the pointer leaves.
	/// </summary>
	private void UpdateDepositHighlight()
	{
		if (_boundInventoryUi == null || !GodotObject.IsInstanceValid(_boundInventoryUi))
		{
			return;
		}

		// Compute the eligible slot for the highlight this frame. Visual
		// feedback only, no state mutation; candidates are only considered
		// while the mouse is inside the inventory.
		InventoryItemData eligibleData = null;
		if (_boundInventoryUi.IsMouseInsideInventory)
		{
			RemoteInteractor remote = _pcRayInteractor.RemoteInteractor;
			if (remote != null && ResolveCarried(remote) is { } carried
				&& _boundInventoryUi.ItemCanBeDeposited(carried, out InventoryItemData candidate)
				&& _boundInventoryUi.SlotAvailable(candidate))
			{
				eligibleData = candidate;
			}
		}

		// Reference comparison, so ShowSlotHighlight is only called when the eligible slot
		// changes, not every frame.
		if (eligibleData == _lastHighlightTarget)
		{
			return;
		}

		_lastHighlightTarget = eligibleData;

		// Leaving the inventory or dropping the carried item both land here and clear the
		// highlight once.
		if (eligibleData == null)
		{
			_boundInventoryUi.ShowSlotHighlight(false, null);
			return;
		}

		_boundInventoryUi.ShowSlotHighlight(true, eligibleData);
	}

	/// <summary>
	/// Slot-click handler. An empty-handed click retrieves the selected item at
	/// the interactor's position; a click while carrying a depositable item
	/// deposits it and releases the carry via <c>remote.CarryRequest = null</c>.
	/// </summary>
	private void OnSlotPressed(BaseInventory inventory)
	{
		RemoteInteractor remote = _pcRayInteractor.RemoteInteractor;
		if (remote == null)
		{
			return;
		}

		InventoryItemData selectedItemData = inventory.GetSelectedItemData();
		// The selection is consumed on every press, even when the click ends up doing nothing
		// below.
		inventory.ResetSelectedItemData();

		if (selectedItemData == null)
		{
			return;
		}

		string userId = remote.Player.UserId;

		if (ResolveCarried(remote) is not Interactable carriedInteractable)
		{
			// Non-carrying click → retrieve spawn-at-player item.
			_isRequestingRetrieve = true;
			inventory.RetrieveItem(userId, selectedItemData, _pcRayInteractor.GlobalPosition);
			return;
		}

		if (!inventory.ItemCanBeDeposited(carriedInteractable, out InventoryItemData depositableItemData))
		{
			// Held item not registered on this inventory's slots — no-op.
			return;
		}

		// Deposit runs while the carry still references the item; the carry is released only
		// afterwards.
		inventory.DepositItem(userId, depositableItemData, carriedInteractable);

		// Release the carry now that the item has been deposited.
		remote.CarryRequest = null;

		// Mixed-case retrieve-and-deposit: if the user clicked a different slot
		// than the one the held item bound to, pull out the clicked item too.
		if (selectedItemData != depositableItemData)
		{
			_isRequestingRetrieve = true;
			inventory.RetrieveItem(userId, selectedItemData, _pcRayInteractor.GlobalPosition);
		}
	}

	/// <summary>
	/// Inventory-area deposit handler. Fires when the user clicks on the
	/// inventory area while carrying a depositable item. Same eligibility chain as
	/// <see cref="OnSlotPressed"/> minus retrieve.
	/// </summary>
	private void OnInventoryAreaPressed(BaseInventory inventory)
	{
		RemoteInteractor remote = _pcRayInteractor.RemoteInteractor;
		if (remote == null)
		{
			return;
		}

		if (ResolveCarried(remote) is not Interactable carriedInteractable)
		{
			return;
		}

		if (!inventory.ItemCanBeDeposited(carriedInteractable, out InventoryItemData depositableItemData))
		{
			return;
		}

		// Refuse the area shortcut when no slot is free.
		if (!inventory.SlotAvailable(depositableItemData))
		{
			return;
		}

		inventory.DepositItem(remote.Player.UserId, depositableItemData, carriedInteractable);

		// Same carry-release path as OnSlotPressed.
		remote.CarryRequest = null;
	}

	/// <summary>
	/// Resolves the focused remote's currently-carried <see cref="Interactable"/>
	/// from the node path in <see cref="RemoteInteractor.CarryRequest"/>.
	/// </summary>
	private Interactable ResolveCarried(RemoteInteractor remote)
	{
		NodePath carryPath = remote.CarryRequest;
		if (carryPath == null)
		{
			return null;
		}
		// Resolved from the tree root, so CarryRequest must hold a path valid from there. Yields
		// null when no node is at the path or the node is not an Interactable.
		return GetTree().Root.GetNodeOrNull<Interactable>(carryPath);
	}

	protected override void OnSpawnedNodeProvided(SpawnedNodeProvidedEventData data)
	{
		RemoteInteractor remote = _pcRayInteractor.RemoteInteractor;
		if (remote == null)
		{
			return;
		}

		// Only spawns this trigger retrieved are handed over; others (e.g. hotbar keys) belong to
		// their own requester.
		if (remote.Player.UserId != data.UserId || !_isRequestingRetrieve)
		{
			return;
		}

		_isRequestingRetrieve = false;
		remote.CarryRequest = data.SpawnedNode;
	}

	protected override Vector3? GetSpawnPosition() => _pcRayInteractor.GlobalPosition;
}
