/*
 * Turns the installation tester screen's back-button event into a condition that can be polled.
 * The event handler sets a flag, and Evaluate reports the flag and clears it. A coroutine also
 * clears the flag after two processed frames if no evaluation read it first.
 */
using Godot;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class InstallationTesterWasBackButtonPressedPredicate : SyvelioPredicate
{
    [Export] private InstallationTesterScreen _installationTesterScreen;

    
    private bool _wasPressed;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _installationTesterScreen);
        _installationTesterScreen.OnBackButtonPressed += OnButtonPressed;
    }

    private void OnButtonPressed()
    {
        _wasPressed = true;
        Reset();
    }

    private async void Reset()
    {
        // Queue frame after button press will we not detect the click again
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        _wasPressed = false;
    }

    public override bool Evaluate()
    {
        var pressed = _wasPressed;
        // Clearing on read means each press yields true for at most one evaluation.
        _wasPressed = false;
        return pressed;
    }
}
