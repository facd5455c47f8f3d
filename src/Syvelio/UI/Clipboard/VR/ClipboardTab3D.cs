/*
 * Defines a 3D clipboard tab that slides a node along a short path when selected and reports
 * presses from its content. On ready it checks its exported references, precomputes four path
 * points from the start position of NodeToMove, tints a private copy of the mesh material and
 * hooks the content's Pressed signal. SetSelected plays the path forward when selection turns on
 * and backward when it turns off, and presses raise OnPressed only while the tab is not selected.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.UI.Clipboard.Common;
using System;

namespace Syvelio.UI.Clipboard.VR;

[GlobalClass]
public partial class ClipboardTab3D : Node3D, IClipboardTab
{
    [Export]
    public IClipboardTab.TabButtonType TabType { get; set; }

    [Export]
    public PackedScene TabContent { get; private set; }

    #region Content
    [ExportGroup("Content")]

    [Export]
    public ClipboardTabContent3D Content;

    [Export]
    public string Text = "Tab Text";

    [Export]
    public MeshInstance3D TabMesh;

    [Export]
    public Color Color = Colors.White;

    #endregion

    #region Animation
    [ExportGroup("Animation")]
    [Export]
    public Node3D NodeToMove;

    [Export]
    public float PushLeft = 0.1f;

    [Export]
    public float PushForward = 0.005f;

    [Export]
    public float AnimationTime = 0.2f;

    [Export]
    public Tween.TransitionType TransitionType = Tween.TransitionType.Cubic;

    private bool _selected = false;

    private Vector3[] _animationPositions = new Vector3[4];
    #endregion

    public event EventHandler<IClipboardTab> OnPressed;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, Content);
        AssertionExceptionCustom.AssertNotNull(this, TabMesh);
        AssertionExceptionCustom.AssertNotNull(this, NodeToMove);

        _animationPositions[0] = NodeToMove.Position;
        // The path moves left and outward, then further out, then back right. Vector3.Forward is
        // -Z, so negating it pushes +Z. With the defaults, the points from the start are
        // (-0.1,0,0.005), (-0.1,0,0.01) and (0,0,0.01).
        _animationPositions[1] = NodeToMove.Position + Vector3.Left * PushLeft + -Vector3.Forward * PushForward;
        _animationPositions[2] = _animationPositions[1] + -Vector3.Forward * PushForward;
        _animationPositions[3] = _animationPositions[2] + Vector3.Right * PushLeft;

        // The material is duplicated so that tinting this tab does not recolour other meshes that
        // share the same material resource.
        var dup = TabMesh.GetActiveMaterial(0).Duplicate() as StandardMaterial3D;
        AssertionExceptionCustom.AssertNotNull(this, dup);
        dup.AlbedoColor = Color;
        TabMesh.SetSurfaceOverrideMaterial(0, dup);

        // -- Setting Content
        Content.SetText(Text);
        Content.Pressed += HandleContentPressed;
    }

    public void SetSelected(bool selected)
    {
        // -- Update Animation
        if (selected && !_selected)
        {
            var tween = CreateTween();

            for (int i = 1; i < _animationPositions.Length; i++)
            {
                // Index 0 is skipped because the node already rests there. Each of the three steps
                // lasts AnimationTime divided by four, which is 0.05 s with the default values.
                tween.TweenProperty(NodeToMove, "position", _animationPositions[i], AnimationTime / _animationPositions.Length).SetTrans(TransitionType);
            }

            tween.Play();
        }
        else if (_selected && !selected)
        {
            var tween = CreateTween();

            // Walks back from index 2 to 0 so the node retraces the path to its starting position.
            for (int i = _animationPositions.Length - 2; i >= 0; i--)
            {
                tween.TweenProperty(NodeToMove, "position", _animationPositions[i], AnimationTime / _animationPositions.Length).SetTrans(TransitionType);
            }

            tween.Play();
        }

        // Flag updated after any tween starts, so repeating the current state plays no animation.
        _selected = selected;
    }

    private void HandleContentPressed()
    {
        // A tab that is already selected ignores further presses.
        if (!_selected)
        {
            OnPressed?.Invoke(this, this);
        }
    }
}
