/*
 * Godot node that carries an exported InventoryItemData and asserts on ready that it is set.
 */
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.Inventory;

[GlobalClass]
public partial class InventoryItem : Node
{
    [Export] public InventoryItemData ItemData;

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, ItemData);
    }
}
