/*
 * Inventory kinds; Clipboard is zero and is the default.
 */
namespace Syvelio.Inventory;

public enum InventoryType {
    Clipboard,
    Tools
}
