/*
 * Holds a hover message and an optional icon set in the inspector, and registers itself as its
 * parent Interactable's hover tooltip when ready.
 */
using Godot;
using Syvelio.Interaction.Common;

namespace Syvelio.Interaction.Tooltips;

[GlobalClass]
public partial class HoverTooltip : Node, ITooltipData
{
    [Export]
    public string Message { get; private set; }

    [Export]
    public Texture2D? OptionalTexture { get; private set; }

    public override void _Ready() => this.GetParent<Interactable>().HoverTooltip = this;
}
