/*
 * Loads three shared materials once, on first use of the class, and exposes them as read-only
 * static fields.
 */
#region

using Godot;

#endregion

namespace Syvelio.Graphics;

public static class CommonMaterials
{
    public static readonly Material Outline = GD.Load<Material>("uid://dco4htek5y8hy");
    public static readonly Material Highlight = GD.Load<Material>("uid://dvyae45hgsnfu");
    public static readonly Material Overlap = GD.Load<Material>("uid://6y20803yxp0g");
}
