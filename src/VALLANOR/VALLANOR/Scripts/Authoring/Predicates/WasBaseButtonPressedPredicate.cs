/*
 * Latches a button press so that the next Evaluate call reports it once; a press that is not read
 * within two frames is dropped.
 */
using System;
using Godot;
using Syvelio.Authoring.Predicates;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class WasBaseButtonPressedPredicate : SyvelioPredicate
{
    [Export] private BaseButton? _button;
    private bool _wasPressed;

    public override void _Ready()
    {
        base._Ready();

        _button!.Pressed += OnButtonPressed;
    }

    protected void OnButtonPressed()
    {
        _wasPressed = true;
        Reset();
    }

    async void Reset()
    {
        // Wait 2 frames to pass 1 frame after the frame passed in the evaluation stage
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);

        // This clears a press that was never read, so it does not count in a later evaluation.
        _wasPressed = false;
    }

    public override bool Evaluate()
    {
        // Reading the flag also clears it, so one press yields true for exactly one evaluation.
        var wasPressed = _wasPressed;
        _wasPressed = false;

        return wasPressed;
    }
}
