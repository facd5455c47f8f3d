using System;
using System.Linq;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Utilities;

namespace Syvelio.UI.Theme.Custom.Dropdown;

/// <summary>
/// A custom dropdown UI control that displays a list of selectable items.
/// </summary>
/// <remarks>
/// The <see cref="SyvelioDropdown"/> allows users to select one item from a dynamically populated list.
/// It integrates with the themed UI system and supports signal notifications and programmatic control.
/// </remarks>
public partial class SyvelioDropdown : Control 
{
	[Export] private string _placeholderText = "Select...";
	[Export] private Godot.Button _mainButton;
	[Export] private PanelContainer _dropdownPanel;
	[Export] private VBoxContainer _listContainer;
	[Export] private bool _closeOnSelection = true;
	[Export] private bool _closeOnFocusLoss = true;
	[Export] private int _defaultSelectedIndex = -1;
	[Export] private float _panelMaxHeight = 175f;
	[Export] private float _panelVerticalMargin = 30f;
	[Export] private PackedScene _dropdownItem = GD.Load<PackedScene>("res://addons/Syvelio/UI/Theme/Custom/Dropdown/syvelio_dropdown_item.tscn");
	[Export] private ScrollContainer _scrollContainer;
	
	private bool _isOpen;
	private int _selectedIndex = -1;
	private SyvelioDropdownItem[] _itemButtons = [];

	/// <summary>
	/// Raised when an item is selected from the dropdown.
	/// </summary>
	[Signal] public delegate void ItemSelectedEventHandler(int index, string itemText);

	/// <summary>
	/// Raised when the dropdown is opened.
	/// </summary>
	[Signal] public delegate void DropdownOpenedEventHandler();

	/// <summary>
	/// Raised when the dropdown is closed.
	/// </summary>
	[Signal] public delegate void DropdownClosedEventHandler();

	/// <summary>
	/// Initializes node references and connects signals.
	/// </summary>
	public override void _Ready()
	{
		AssertionExceptionCustom.AssertNotNull(this, _mainButton);
		AssertionExceptionCustom.AssertNotNull(this, _dropdownPanel);
		AssertionExceptionCustom.AssertNotNull(this, _listContainer);
		AssertionExceptionCustom.AssertNotNull(this, _dropdownItem);
		AssertionExceptionCustom.AssertNotNull(this, _scrollContainer);

		_mainButton.Pressed += OnMainButtonPressed;
		if (_closeOnFocusLoss) _mainButton.FocusExited += OnFocusLost;

		_dropdownPanel.Hide();
		_isOpen = false;

		_itemButtons = _listContainer.GetChildrenOfType<SyvelioDropdownItem>();

		for (int i = 0; i < _itemButtons.Length; i++)
		{
			// The loop variable is copied so that each handler keeps its own index rather than
			// reading the final value of i.
			int index = i;
			_itemButtons[i].Pressed += () => OnItemButtonPressed(index);
		}

		if (_defaultSelectedIndex >= 0 && _defaultSelectedIndex < _itemButtons.Length)
		{
			Select(_defaultSelectedIndex);
		}
		else
		{
			_mainButton.Text = _placeholderText;
		}

		_listContainer.Resized += UpdatePanelSize;
	}

	/// <summary>
	/// Cleans up event listeners when removed from the scene tree.
	/// </summary>
	public override void _ExitTree()
	{
		// The handlers are connected in _Ready, so when _mainButton was never assigned there is
		// nothing to detach.
		if (_mainButton == null) return;
		_mainButton.Pressed -= OnMainButtonPressed;
		_mainButton.FocusExited -= OnFocusLost;
	}

	/// <summary>
	/// Handles click-outside logic to close the dropdown if open.
	/// </summary>
	/// <param name="event">Input event.</param>
	public override void _Input(InputEvent @event)
	{
		// Only a left-button press outside both the main button and the panel closes the list;
		// releases and other buttons are ignored.
		if (_isOpen && _closeOnFocusLoss && @event is InputEventMouseButton { Pressed: true } mouseEvent)
			if (mouseEvent?.ButtonIndex == MouseButton.Left && !IsMouseInsideDropdown())
				CloseDropdown();
	}

	/// <summary>
	/// Selects an item by its index.
	/// </summary>
	/// <param name="index">The index of the item to select.</param>
	public void Select(int index)
	{
		// An index past the end clears the selection, while a negative index is stored as is;
		// either way the main button then shows the placeholder.
		if (index >= _itemButtons.Length) _selectedIndex = -1;
		else _selectedIndex = index;
		UpdateMainButtonText();
	}

	/// <summary>
	/// Selects an item by its value (from <see cref="SyvelioDropdownItem.GetValue"/>).
	/// </summary>
	/// <param name="value">Value to match.</param>
	public void SelectByValue(string value)
	{
		AssertionExceptionCustom.AssertNotNull(this, _itemButtons);
		for (int i = 0; i < _itemButtons.Length; i++)
		{
			// Values are compared with ordinal string equality, and the first match wins. If
			// nothing matches, the current selection stays unchanged.
			if (_itemButtons[i].GetValue() != value) continue;
			_selectedIndex = i;
			UpdateMainButtonText();
			return;
		}
	}

	///<summary>
	/// Returns the selected index.
	/// </summary>
	public int GetSelectedIndex() => _selectedIndex;

	/// <summary>
	/// Returns the selected item's <see cref="SyvelioDropdownItem.GetValue"/>, or empty string if none.
	/// </summary>
	public string GetSelectedValue()
		=> _selectedIndex is < 0 || _selectedIndex >= _itemButtons.Length ? string.Empty : _itemButtons[_selectedIndex].GetValue();

	/// <summary>
	/// Opens the dropdown list.
	/// </summary>
	public void OpenDropdown()
	{
		AssertionExceptionCustom.AssertNotNull(this, _dropdownPanel);
		// An empty list never opens, so no empty panel is shown.
		if (_isOpen || _itemButtons.Length == 0) return;
		_isOpen = true;
		_dropdownPanel.Show();
		EmitSignal(SignalName.DropdownOpened);
	}

	/// <summary>
	/// Closes the dropdown list.
	/// </summary>
	public void CloseDropdown()
	{
		AssertionExceptionCustom.AssertNotNull(this, _dropdownPanel);
		if (!_isOpen) return;
		_isOpen = false;
		_dropdownPanel.Hide();
		EmitSignal(SignalName.DropdownClosed);
	}

	/// <summary>
	/// Triggered when the main button is pressed. Toggles dropdown.
	/// </summary>
	private void OnMainButtonPressed()
	{
		if (_isOpen) CloseDropdown();
		else OpenDropdown();
	}

	/// <summary>
	/// Called when an item button is pressed. Sets selection and closes list.
	/// </summary>
	/// <param name="index">Index of the pressed item.</param>
	private void OnItemButtonPressed(int index)
	{
		if (index < 0 || index >= _itemButtons.Length) return;

		_selectedIndex = index;
		UpdateMainButtonText();
		// The signal carries the item's displayed text, not its value.
		string itemText = _itemButtons[index].Text;
		EmitSignal(SignalName.ItemSelected, index, itemText);
		// The selection signal is raised before the list closes, so its listeners see the dropdown
		// still open.
		if (_closeOnSelection) CloseDropdown();
	}

	/// <summary>
	/// Updates the main button's text based on current selection.
	/// </summary>
	private void UpdateMainButtonText()
	{
		AssertionExceptionCustom.AssertNotNull(this, _mainButton);
		if (_selectedIndex >= 0 && _selectedIndex < _itemButtons.Length)
		{
			SyvelioDropdownItem selectedItem = _itemButtons[_selectedIndex];
			if (selectedItem.Icon != null)
			{
				_mainButton.Icon = selectedItem.Icon;
				_mainButton.ExpandIcon = true;
			}
			else _mainButton.Icon = null;
			_mainButton.Text = selectedItem.Text;
		}
		else
		{
			_mainButton.Text = _placeholderText;
			_mainButton.Icon = null;
		}
	}

	/// <summary>
	/// Called when main button loses focus. Used to auto-close dropdown.
	/// </summary>
	private void OnFocusLost() => CallDeferred(nameof(CheckAndCloseDropdown));

	/// <summary>
	/// Closes the dropdown if the mouse is outside.
	/// </summary>
	private void CheckAndCloseDropdown()
	{
		if (_isOpen && !IsMouseInsideDropdown()) CloseDropdown();
	}

	/// <summary>
	/// Checks if the mouse is inside the dropdown or its main button.
	/// </summary>
	private bool IsMouseInsideDropdown()
	{
		if (_dropdownPanel == null || _mainButton == null) return false;

		Vector2 mousePos = GetViewport().GetMousePosition();
		Rect2 buttonRect = _mainButton.GetGlobalRect();
		Rect2 panelRect = _dropdownPanel.GetGlobalRect();

		return buttonRect.HasPoint(mousePos) || panelRect.HasPoint(mousePos);
	}

	/// <summary>
	/// Disables or enables the button.
	/// </summary>
	/// <param name="value">If true, the dropdown will be disabled.</param>
	public void Disable(bool value)
	{
		AssertionExceptionCustom.AssertNotNull(this, _mainButton);
		AssertionExceptionCustom.AssertNotNull(this, _dropdownPanel);
		_mainButton.Disabled = value;
		// The panel is hidden directly, so _isOpen stays set and no closed signal is raised.
		_dropdownPanel.Hide();
	}
	
	/// <summary>
	/// Clears all items from the dropdown list.
	/// </summary>
	public void Clear()
	{
		AssertionExceptionCustom.AssertNotNull(this, _listContainer);

		foreach (var dropdownItem in _listContainer.GetChildrenOfType<SyvelioDropdownItem>())
		{
			// Each item is detached at once so that a lookup right after this call no longer finds
			// it, and only afterwards queued for freeing.
			_listContainer.RemoveChild(dropdownItem);
			dropdownItem.QueueFree();
		}

		// The selected index is left as it was, so afterwards the main button keeps its old text
		// until a new selection is made.
		_itemButtons = [];
	}

	/// <summary>
	/// Adds a single item to the dropdown.
	/// </summary>
	/// <param name="scenarioScenarioName">The name of the scenario (used as display and value).</param>
	private void AddItem(string scenarioScenarioName)
	{
		AssertionExceptionCustom.AssertNotNull(this, _dropdownItem);
		AssertionExceptionCustom.AssertNotNull(this, _listContainer);
    
		SyvelioDropdownItem scenarioItem = _dropdownItem.Instantiate<SyvelioDropdownItem>();
		// The display text is also what the item reports as its value.
		scenarioItem.Text = scenarioScenarioName;
    
		_listContainer.AddChild(scenarioItem);
	}

	/// <summary>
	/// Changes the state of visibility in item.
	/// </summary>
	public void SetItemDisabled(int i, bool b)
	{
		// Despite the name, the flag sets visibility: true shows the item and false hides it. The
		// index is not bounds-checked.
		_itemButtons[i].Visible = b;
	}
	
	/// <summary>
	/// Populates the dropdown with a list of scenario names.
	/// </summary>
	/// <param name="scenariosArray">Array of scenario names</param>
	public void AddItems(string[] scenariosArray)
	{
		AssertionExceptionCustom.AssertNotNull(this, _listContainer);
		int firstNewIndex = _itemButtons.Length;
    
		foreach (var scenarioName in scenariosArray)
		{
			AddItem(scenarioName);
		}

		// The item list is rebuilt from every child of the container; only the items added here get
		// a handler, since those already present have one.
		_itemButtons = _listContainer.GetChildrenOfType<SyvelioDropdownItem>();
    
		for (int i = firstNewIndex; i < _itemButtons.Length; i++)
		{
			int index = i;
			_itemButtons[i].Pressed += () => OnItemButtonPressed(index);
		}
	}

	/// <summary>
	/// Shows the items whose value is listed and hides all others.
	/// </summary>
	/// <param name="itemValues">Values of the items to show.</param>
	public void SetItemsToBeEnabled(string[] itemValues)
	{
		foreach (var item in _itemButtons)
		{
			// Items are shown only when their value appears in the array; an empty array hides
			// every item.
			item.Visible = itemValues.Contains(item.GetValue());
		}
	}

	/// <summary>
	/// Adjusts the panel size to fit all content up to a max height.
	/// </summary>
	private void UpdatePanelSize()
	{
		AssertionExceptionCustom.AssertNotNull(this, _dropdownPanel);
		AssertionExceptionCustom.AssertNotNull(this, _listContainer);
		AssertionExceptionCustom.AssertNotNull(this, _mainButton);
		AssertionExceptionCustom.AssertNotNull(this, _scrollContainer);
		// Scrolling is reset to Auto on every resize so that a capped panel can scroll; only the
		// uncapped branch below turns it off again.
		_scrollContainer.VerticalScrollMode = ScrollContainer.ScrollMode.Auto;
		
		// The margin is added to the list height before the cap, so with 200 px of items and a 30
		// px margin the panel is 230 px, cut to 175 px by the default cap.
		float contentHeight = _listContainer.Size.Y + _panelVerticalMargin;
		
		if (_panelMaxHeight > 0)
		{
			if (contentHeight > _panelMaxHeight)
			{
				contentHeight = _panelMaxHeight;
			}
		}
		else if (_itemButtons.Length > 0)
		{
			// With no height cap, the panel is sized from the first item's height times one less
			// than the number of visible items, and scrolling is turned off; this assumes every
			// item is as tall as the first.
			contentHeight = _itemButtons[0].Size.Y * (_itemButtons.Count(i=>i.IsVisibleInTree()) - 1);
			
			_scrollContainer.VerticalScrollMode = ScrollContainer.ScrollMode.Disabled;
		}

		// The panel always takes the main button's width, whatever the width of the items.
		_dropdownPanel.Size = new Vector2(_mainButton.Size.X, contentHeight);
	}
}
