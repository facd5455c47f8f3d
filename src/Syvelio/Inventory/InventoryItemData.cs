/*
 * Godot resource holding an item's exported inventory type, name, category, type resource,
 * thumbnail and scene strings.
 */
using Godot;

namespace Syvelio.Inventory;

[GlobalClass]
public partial class InventoryItemData : Resource
{
	[Export] public InventoryType InventoryType;
	[Export] public string ItemName;
	[Export] public string ItemCategory;
	[Export] public Resource ItemType;
	[Export] public string ItemThumbnail;
	[Export] public string ItemScene;
}
