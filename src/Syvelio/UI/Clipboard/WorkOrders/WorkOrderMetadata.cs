using Godot;

namespace Syvelio.UI.Clipboard.WorkOrders;

/// <summary>
/// Represents a Resource for work orders.
/// </summary>
[GlobalClass]
public partial class WorkOrderMetadata : Resource
{
    /// <summary>
    /// A new id is generated per instance, so a saved resource keeps its stored id while a fresh
    /// one gets a unique one.
    /// </summary>
    [Export] public string Id = System.Guid.NewGuid().ToString();
    [Export] public PackedScene ClipboardSection;
}
