/*
 * A Godot inventory panel that stores, for each item category, a fixed-length array of item
 * resource paths (an empty entry is a free slot) and shows each filled slot as an instantiated
 * thumbnail scene under that category's slot control. On entering the tree it subscribes to
 * inventory-service and local-player events and requests the current state. When the reply carries
 * items for the local player's id, it blanks every slot, places each item in its category's first
 * free slot, and rebuilds the thumbnails. Pressing a thumbnail stores the selected item and raises
 * ItemSlotButtonPressed. A left click on the container raises InventoryAreaPressed. The
 * subscriptions made in _EnterTree are removed in _ExitTree.
 */
using Godot;
using System;
using System.Linq;
using System.Collections.Generic;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Utilities;

namespace Syvelio.Inventory;

public partial class ClipboardInventory : BaseInventory
{
	public event Action<BaseInventory> ItemSlotButtonPressed;
	public event Action<BaseInventory> InventoryAreaPressed;

	/// <summary>
	/// Category key to the path of the Control that receives that category's thumbnail scenes.
	/// </summary>
	[Export]
	private Godot.Collections.Dictionary<string, NodePath> _inventoryItemSlotControls = new Godot.Collections.Dictionary<string, NodePath>();

	/// <summary>
	/// Category key to its slot array of item resource paths; the array length is the slot count,
	/// and an empty string marks a free slot.
	/// </summary>
	[Export]
	private Godot.Collections.Dictionary<string, Godot.Collections.Array<string>> _inventoryItemSlots = new Godot.Collections.Dictionary<string, Godot.Collections.Array<string>>();

	[Export]
	private Control _inventoryContainer;

	[Export]
	private Control _fullPageHighlight;

	/// <summary>
	/// Category key to the path of the highlight Control shown for that category.
	/// </summary>
	[Export]
	private Godot.Collections.Dictionary<string, NodePath> _inventoryItemSlotHighlights = new Godot.Collections.Dictionary<string, NodePath>();

	private Godot.Collections.Array<Button> _buttons = new Godot.Collections.Array<Button>();

	/// <summary>
	/// Cache of loaded item data keyed by resource path, filled when state arrives and emptied by
	/// ClearItemSlots.
	/// </summary>
	private Godot.Collections.Dictionary<string, InventoryItemData> _inventoryItemDataInstances = new Godot.Collections.Dictionary<string, InventoryItemData>();

	private InventoryItemData _selectedInventoryItemData;

	private Godot.Collections.Array<BaseInventoryTrigger> _registeredTriggers = new Godot.Collections.Array<BaseInventoryTrigger>();

	public override InventoryType InventoryType => InventoryType.Clipboard;

	public bool IsMouseInsideInventory { get; set; }

	private ILocalPlayerInfoService _localPlayerInfoService;
	private IPlatformInfo _platformInfo;

	public override void _Ready()
	{
		// Godot calls _EnterTree before _Ready, so _platformInfo is already set here; without a
		// local player the base setup and checks are skipped.
		if (!_platformInfo.HasLocalPlayer) return;

		base._Ready();

		AssertionExceptionCustom.AssertNotNull(this, _inventoryItemSlotControls);
		AssertionExceptionCustom.AssertNotNull(this, _inventoryItemSlotHighlights);
		AssertionExceptionCustom.AssertNotNull(this, _inventoryItemSlots);
		AssertionExceptionCustom.AssertNotNull(this, _fullPageHighlight);

		_inventoryItemDataInstances = new Godot.Collections.Dictionary<string, InventoryItemData>();
	}

	public override void _EnterTree()
	{
		base._EnterTree();

		_platformInfo = AppServiceLocator.Get<IPlatformInfo>();

		AssertionExceptionCustom.AssertNotNull(this, _inventoryContainer);

		_localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();

		InventoryService.OnCurrentItemsProvided += OnCurrentItemsProvided;
		_localPlayerInfoService.OnLocalPlayerJoinSession += OnLocalPlayerJoinSession;

		_inventoryContainer.MouseEntered += OnMouseEntered;
		_inventoryContainer.MouseExited += OnMouseExited;

		_inventoryContainer.VisibilityChanged += OnParentControlVisibilityChanged;
		_inventoryContainer.GuiInput += OnInventoryContainerGuiInput;

		// Slot controls are set to ignore the mouse, so their own rectangles don't consume mouse
		// input.
		foreach (var nodePath in _inventoryItemSlotControls.Values)
		{
			var controlSlot = GetNodeOrNull<Control>(nodePath);
			if (controlSlot != null)
			{
				controlSlot.MouseFilter = Control.MouseFilterEnum.Ignore;
			}
		}

		// The answer comes back through OnCurrentItemsProvided; the selection is reset so no stale
		// item survives re-entering the tree.
		RequestInventoryState();
		_selectedInventoryItemData = null;
	}

	private void RequestInventoryState()
	{
		InventoryService.RequestInventoryStateForUser();
	}

	public override void _Input(InputEvent @event)
	{
		// Only the initial press of Q counts, not key-repeat echoes; it presses the first valid
		// hovered thumbnail button and stops there.
		if (@event is InputEventKey keyEvent && keyEvent.Keycode == Key.Q && keyEvent.Pressed && !keyEvent.Echo)
		{
			foreach (var button in _buttons)
			{
				if (button != null && IsInstanceValid(button) && button.IsHovered())
				{
					button.EmitSignal(Button.SignalName.Pressed);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Showing reveals the full-page highlight and, when itemData is given, the highlight for its
	/// category, which must be a key in _inventoryItemSlotHighlights. Hiding hides the full-page
	/// highlight and every category highlight.
	/// </summary>
	public override void ShowSlotHighlight(bool show, InventoryItemData itemData = null)
	{
		if (show)
		{
			_fullPageHighlight.Show();
			if (itemData != null)
			{
				var inventoryItemSlotHighlightControl = GetNode<Control>(_inventoryItemSlotHighlights[itemData.ItemCategory]);
				inventoryItemSlotHighlightControl.Show();
			}
		}
		else
		{
			_fullPageHighlight.Hide();
			HideAllHighlight();
		}
	}

	private void HideAllHighlight()
	{
		foreach (var highlightSlot in _inventoryItemSlotHighlights.Keys)
		{
			var inventoryItemSlotHighlightControl = GetNode<Control>(_inventoryItemSlotHighlights[highlightSlot]);
			inventoryItemSlotHighlightControl.Hide();
		}
	}

	/// <summary>
	/// A slot is available when any entry in the item's category array is null or empty; the
	/// category must be a key in _inventoryItemSlots.
	/// </summary>
	public override bool SlotAvailable(InventoryItemData itemData)
	{
		if (_inventoryItemSlots[itemData.ItemCategory].Any(r => string.IsNullOrEmpty(r))) return true;

		return false;
	}

	public override InventoryItemData GetSelectedItemData()
	{
		return _selectedInventoryItemData;
	}

	public override void ResetSelectedItemData()
	{
		_selectedInventoryItemData = null;
	}

	/// <summary>
	/// Uses the cache when possible; on a miss it loads the resource without adding it to the
	/// cache.
	/// </summary>
	private InventoryItemData GetOrLoadInventoryItemData(string resourcePath)
	{
		if (_inventoryItemDataInstances.TryGetValue(resourcePath, out var inventoryItemData))
		{
			return inventoryItemData;
		}

		return ResourceLoader.Load<InventoryItemData>(resourcePath);
	}

	private void PopulateItemSlotControls()
	{
		//Clear existing child nodes
		foreach (var itemSlotControl in _inventoryItemSlotControls.Keys)
		{
			var controlSlot = GetNode<Control>(_inventoryItemSlotControls[itemSlotControl]);

			foreach (var child in controlSlot.GetChildren())
			{
				// QueueFree only defers deletion, so RemoveChild also detaches the old thumbnail
				// at once, keeping it out of the rebuilt slot for the rest of the frame.
				child.QueueFree();
				controlSlot.RemoveChild(child);
			}
		}

		_buttons.Clear();

		foreach (var itemSlot in _inventoryItemSlots.Keys)
		{
			foreach (var itemSlotData in _inventoryItemSlots[itemSlot])
			{
				if (!string.IsNullOrEmpty(itemSlotData))
				{
					var itemData = GetOrLoadInventoryItemData(itemSlotData);
					// ItemThumbnail is a scene path; each filled slot gets a fresh instance.
					Node contentScene = ResourceLoader.Load<PackedScene>(itemData.ItemThumbnail).Instantiate();

					var controlSlot = GetNode<Control>(_inventoryItemSlotControls[itemSlot]);

					// The scene must contain a Button, since the first result is taken by index.
					var button = contentScene.GetChildrenOfType<Button>()[0];
					// The closure captures this slot's itemData, so each button selects its own
					// item.
					button.Pressed += () =>
					{
						_selectedInventoryItemData = itemData;
						ItemSlotButtonPressed?.Invoke(this);
					};

					// Kept so the Q shortcut in _Input can find the hovered button.
					_buttons.Add(button);

					controlSlot.AddChild(contentScene);
				}
			}
		}
	}

	private void OnCurrentItemsProvided(CurrentItemsProvidedEventData currentItemsProvidedEventData)
	{
		var localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
		// Nothing happens if the local player has no id.
		if (localPlayerInfoService.TryGetId(out var playerId))
		{
			foreach (var inventoryData in currentItemsProvidedEventData.InventoryData)
			{
				//Only care about available items for the currently logged in user
				if (playerId == inventoryData.Key)
				{
					// Slots are rebuilt from scratch, so items missing from the new list
					// disappear.
					ClearItemSlots();

					foreach (var itemDataPath in inventoryData.Value)
					{
						var itemData = ResourceLoader.Load<InventoryItemData>(itemDataPath);
						// TryAdd skips a path already seen, so a path listed twice fills only one
						// slot.
						if (_inventoryItemDataInstances.TryAdd(itemDataPath, itemData))
						{
							// Picks the first free slot, e.g. slots ["a", "", ""] give index 1.
							// When the category is full, IndexOf returns -1 and the item is cached
							// but not placed.
							var emptySlotIndex = _inventoryItemSlots[itemData.ItemCategory].IndexOf(string.Empty);
							if (emptySlotIndex > -1)
							{
								_inventoryItemSlots[itemData.ItemCategory][emptySlotIndex] = itemDataPath;
							}
						}
					}
					PopulateItemSlotControls();
				}

			}
		}
	}

	/// <summary>
	/// Slot counts are kept; only the contents are blanked.
	/// </summary>
	private void ClearItemSlots()
	{
		foreach (var itemSlotType in _inventoryItemSlots.Keys)
		{
			for (var i = 0; i < _inventoryItemSlots[itemSlotType].Count; i++)
			{
				_inventoryItemSlots[itemSlotType][i] = string.Empty;
			}
		}
		_inventoryItemDataInstances.Clear();
	}

	/// <summary>
	/// Searches only the given item's category. A null ItemType on either side never matches, so
	/// untyped items never count as similar.
	/// </summary>
	protected override bool TryGetItemWithSameType(InventoryItemData itemData, out InventoryItemData similarItemData)
	{
		if (itemData.ItemType != null)
		{
			foreach (var inventoryItemDataResource in _inventoryItemSlots[itemData.ItemCategory].Where(r => !string.IsNullOrEmpty(r)))
			{
				var inventoryItemData = GetOrLoadInventoryItemData(inventoryItemDataResource);

				if (inventoryItemData.ItemType != null && inventoryItemData.ItemType == itemData.ItemType)
				{
					similarItemData = inventoryItemData;
					return true;
				}
			}
		}

		similarItemData = null;
		return false;
	}

	public override void _ExitTree()
	{
		base._ExitTree();

		// _localPlayerInfoService is assigned in _EnterTree, so this holds whenever the node
		// entered the tree first.
		AssertionExceptionCustom.AssertNotNull(this, _localPlayerInfoService);

		InventoryService.OnCurrentItemsProvided -= OnCurrentItemsProvided;
		_localPlayerInfoService.OnLocalPlayerJoinSession -= OnLocalPlayerJoinSession;

		_inventoryContainer.MouseEntered -= OnMouseEntered;
		_inventoryContainer.MouseExited -= OnMouseExited;

		_inventoryContainer.VisibilityChanged -= OnParentControlVisibilityChanged;
		_inventoryContainer.GuiInput -= OnInventoryContainerGuiInput;
	}

	private void OnInventoryContainerGuiInput(InputEvent @event)
	{
		if (@event is InputEventMouseButton mouseEvent)
		{
			// Only a left-button press counts; releases and other buttons pass through.
			if (mouseEvent.ButtonIndex == MouseButton.Left && mouseEvent.Pressed)
			{
				//Prevent mouseclick on panel to propagate elsewhere (e.g. movement)
				_inventoryContainer.AcceptEvent();
				InventoryAreaPressed?.Invoke(this);
			}

		}
	}

	/// <summary>
	/// Joining a session empties the panel until new item state is provided.
	/// </summary>
	private void OnLocalPlayerJoinSession(SessionMode sessionMode)
	{
		ClearItemSlots();
		PopulateItemSlotControls();
	}

	private void OnParentControlVisibilityChanged()
	{
		// Each time the container becomes visible in the tree, fresh state is requested.
		if (_inventoryContainer.IsVisibleInTree())
		{
			RequestInventoryState();
		}
	}

	/// <summary>
	/// Returns false when the trigger is already registered, so each trigger appears at most once.
	/// </summary>
	public bool TryRegisterTrigger(BaseInventoryTrigger trigger)
	{
		if (!_registeredTriggers.Contains(trigger))
		{
			_registeredTriggers.Add(trigger);
			return true;
		}

		return false;
	}

	public bool CheckRegisteredTrigger(BaseInventoryTrigger trigger)
	{
		return _registeredTriggers.Contains(trigger);
	}

	public void UnregisterTrigger(BaseInventoryTrigger trigger)
	{
		if (_registeredTriggers.Contains(trigger))
		{
			_registeredTriggers.Remove(trigger);
		}
	}

	/// <summary>
	/// Container enter and exit events keep IsMouseInsideInventory current.
	/// </summary>
	void OnMouseEntered()
	{
		IsMouseInsideInventory = true;
	}

	void OnMouseExited()
	{
		IsMouseInsideInventory = false;
	}
}
