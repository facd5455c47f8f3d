/*
 * Shows the key inventory as a row of reusable element nodes, one per item. The row's visibility
 * follows session events: joining a LAN session shows it and exiting to the lobby hides it, both
 * with nothing highlighted. Elements are created lazily from the packed scene and never freed;
 * surplus ones are only hidden, so the row can shrink and grow again without instantiating anew.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Inventory;

namespace VALLANOR.VALLANOR.Inventory;

public partial class KeyInventoryUi : Node
{
    [ Export ] private KeyInventory _keyInventory;
    private Godot.Collections.Array<KeyInventoryUiElement> _keyInventoryUiElement = new();
    [ Export ] private Control _ui;
    [ Export ] private Control _panelContainer;
    [ Export ] private Control _hBoxContainer;
    [ Export ] private PackedScene _uiElement;
    [ Export ] private int panelContainerSizeAddition = 80;
    private IAppEventService _appEventService;

    public override void _EnterTree()
    {
        // The service must be registered before this node enters the tree.
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _appEventService.OnHostAndJoinLanSessionRequested += OnJoinLanSession;
        _appEventService.OnExitToLobbyRequested += OnLeaveLanSession;
    }

    private void OnLeaveLanSession()
    {
        UpdateUI(-1, false);
    }

    private void OnJoinLanSession(string sessionTitle, string scenarioPath)
    {
        UpdateUI(-1, true);
    }

    /// <summary>
    /// selectedIndex of -1 matches no slot, so no element is highlighted.
    /// </summary>
    public void UpdateUI(int selectedIndex = -1, bool shouldBeVisisble = true)
    {
        var inventoryItemDatas = _keyInventory.InventoryItemDatas();
        for (var i = 0; i < inventoryItemDatas.Count; i++)
        {
            // A new element is made only when the container has fewer children than the current
            // index needs.
            if (_hBoxContainer.GetChildCount() <= i)
            {
                var newInstance = ResourceLoader.Load<PackedScene>(_uiElement.ResourcePath).Instantiate();
                var result = newInstance as KeyInventoryUiElement;
                if (result is not null)
                {
                    _hBoxContainer.AddChild(newInstance);
                    _keyInventoryUiElement.Add(result);
                }
            }

            _keyInventoryUiElement[i].Visible = inventoryItemDatas.Count > i;
            if (_keyInventoryUiElement[i].Visible == false)
                continue;

            var isSelectedIndex = i == selectedIndex;
            // Key labels are one-based: slot 0 shows "1", slot 2 shows "3".
            _keyInventoryUiElement[i].UpdateUiElement(inventoryItemDatas[i], (i + 1).ToString(), isSelectedIndex);
        }

        // Hides elements left over from a longer earlier inventory, e.g. 5 built but 3 items
        // leaves slots 3 and 4 hidden.
        for (var i = inventoryItemDatas.Count; i < _keyInventoryUiElement.Count; i++)
            _keyInventoryUiElement[i].Visible = false;

        // ResetSize shrinks the panel to its minimum for the visible elements; the fixed addition
        // then widens it, e.g. 300 becomes 380.
        _panelContainer.ResetSize();
        var size = _panelContainer.GetSize();
        size.X += panelContainerSizeAddition;
        _panelContainer.SetSize(size);
        _ui.Visible = shouldBeVisisble;
    }
}
