/*
 * Identifies a task. Each new resource gets a random GUID id by default.
 */
using Godot;
using System;

namespace Syvelio.UI.Clipboard.WorkOrders;

[GlobalClass]
public partial class WorkOrderTaskMetadata : Resource
{
    [Export] public string Id = Guid.NewGuid().ToString();
    [Export] public string WorkOrderId = "global";
}
