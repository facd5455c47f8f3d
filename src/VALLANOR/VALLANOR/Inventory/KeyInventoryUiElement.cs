/*
 * Fills one key inventory slot with an item's name, key binding and thumbnail, and colours both
 * labels as selected or normal.
 */
using Godot;
using Syvelio.Inventory;

namespace VALLANOR.VALLANOR.Inventory;

public partial class KeyInventoryUiElement : Control
{
    [Export] private Label _label;
    [Export] private Label _keyLabel;
    [Export] private TextureRect _textureRect;
    [Export] private Color _normalColor;
    [Export] private Color _selectedColor;
    
    public void UpdateUiElement(InventoryItemData inventoryItemData, string keyBind, bool isSelectedIndex)
    {
        _label.Text = inventoryItemData.ItemName;
        _keyLabel.Text = keyBind;
        // With an empty thumbnail path the texture is left unchanged, so a reused element keeps
        // its earlier image.
        if (inventoryItemData.ItemThumbnail != "")
        {
            _textureRect.Texture = ResourceLoader.Load<CompressedTexture2D>(inventoryItemData.ItemThumbnail);
        }

        var color = isSelectedIndex ? _selectedColor : _normalColor;
        // The same colour override goes on both labels, so name and key always share one colour.
        _label.AddThemeColorOverride("font_color", color);
        _keyLabel.AddThemeColorOverride("font_color", color);
    }
}
