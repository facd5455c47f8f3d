using Godot;
using Syvelio.Utilities;

namespace Syvelio.UI;

/// <summary>
/// A 2D scene shown on a panel in 3D: the scene sits in the child SubViewport "Viewport", and the child
/// <see cref="Viewport2DIn3DStaticBody"/> turns pointer hits into viewport input. Its pointer events are
/// relayed through <see cref="PointerEventEventHandler"/>. While hidden, the panel takes no pointer hits.
/// </summary>
[GlobalClass]
public partial class Viewport2DIn3D : Node3D
{
    private static readonly NodePath NodePathViewport = "Viewport";

    [Signal]
    public delegate void PointerEventEventHandler(Variant @event);

    private Viewport2DIn3DStaticBody[] _bodies = System.Array.Empty<Viewport2DIn3DStaticBody>();

    public override void _Ready()
    {
        _bodies = this.GetChildrenOfType<Viewport2DIn3DStaticBody>(false);
        foreach (var body in _bodies)
        {
            body.PointerEvent += @event => EmitSignal(SignalName.PointerEvent, @event);
        }

        VisibilityChanged += UpdateCollision;
        UpdateCollision();
    }

    /// <summary>
    /// The root of the 2D scene inside the viewport, or null when the viewport holds none.
    /// </summary>
    public Node? GetSceneInstance()
    {
        var viewport = GetNodeOrNull<SubViewport>(NodePathViewport);
        return viewport?.GetChildCount() > 0 ? viewport.GetChild(0) : null;
    }

    private void UpdateCollision()
    {
        foreach (var body in _bodies)
        {
            body.ProcessMode = IsVisibleInTree() ? ProcessModeEnum.Inherit : ProcessModeEnum.Disabled;
        }
    }
}
