/*
 * Each frame copies the controller's analog trigger and grip values and its primary thumbstick
 * vector into three AnimationTree parameters. The parameter paths are exported, so a tree with
 * another layout can be wired up in the inspector. _Ready asserts that both exported nodes are
 * set, which is why _Process dereferences them without null checks.
 */
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.Player.VR.Avatar;

/// <summary>
/// Animates the controller model of one hand from that controller's trigger, grip and thumbstick, through
/// the blend parameters of its AnimationTree.
/// </summary>
public partial class TouchControllerAnimator : Node3D
{
    /// <summary>
    /// These are the controller's input action names, read every frame through GetFloat and
    /// GetVector2.
    /// </summary>
    private static readonly StringName TriggerName = "trigger";
    private static readonly StringName GripName = "grip";
    private static readonly StringName PrimaryName = "primary";

    [Export] private XRController3D? _controller;
    [Export(PropertyHint.NodeType, "AnimationTree")] private AnimationTree? _animationTree;
    [Export] private StringName _triggerBlendParamName = new("parameters/trigger/blend_amount");
    [Export] private StringName _gripBlendParamName = new("parameters/grip/blend_amount");
    [Export] private StringName _thumbstickPositionParamName = new("parameters/thumbstick_pos/blend_position");

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _controller);
        AssertionExceptionCustom.AssertNotNull(this, _animationTree);
    }

    public override void _Process(double delta)
    {
        // Trigger and grip become blend amounts, and the stick becomes a 2D blend position.
        _animationTree!.Set(_triggerBlendParamName, _controller!.GetFloat(TriggerName));
        _animationTree.Set(_gripBlendParamName, _controller.GetFloat(GripName));
        _animationTree.Set(_thumbstickPositionParamName, _controller.GetVector2(PrimaryName));
    }
}
