/*
 * Tracks whether the pointer is over this control by setting IsMouseInside from the MouseEntered
 * and MouseExited signals, which _Ready connects and _ExitTree disconnects.
 */
using Godot;

namespace Syvelio.DocumentViewer.UI;

public partial class HoverableControl : Godot.Control
{
    /// <summary>
    /// Starts false and is not reset when the control leaves the tree, so it keeps its last value.
    /// </summary>
    public bool IsMouseInside { get; private set; }

    public override void _Ready()
    {
        this.MouseEntered += OnMouseEntered;

        this.MouseExited += OnMouseExited;
    }

    public override void _ExitTree()
    {
        if (IsConnected(Godot.Control.SignalName.MouseEntered, Godot.Callable.From(OnMouseEntered)))
        {
            this.MouseEntered -= OnMouseEntered;
        }

        if (IsConnected(Godot.Control.SignalName.MouseExited, Godot.Callable.From(OnMouseExited)))
        {
            this.MouseExited -= OnMouseExited;
        }
    }

    private void OnMouseExited()
    {
        this.IsMouseInside = false;
    }

    private void OnMouseEntered()
    {
        this.IsMouseInside = true;
    }
}
