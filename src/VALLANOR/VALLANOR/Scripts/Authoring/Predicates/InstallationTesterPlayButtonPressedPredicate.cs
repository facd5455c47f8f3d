/*
 * Reports use of the installation tester's play button in one of two ways: a press of the screen's
 * PlayButton, caught through its Pressed signal and kept for two frames, or a non-null Interactor
 * on the tester's own PlayButton member.
 */
using VALLANOR.VALLANOR.Tools;
using Godot;
using Godot.Bridge;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;
using System;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class InstallationTesterPlayButtonPressedPredicate : SyvelioPredicate
{
    [Export] private global::VALLANOR.VALLANOR.Tools.Installationtester.InstallationTester? _installationTester;

    private bool _uiWasPressed;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _installationTester);
        AssertionExceptionCustom.AssertNotNull(this, _installationTester.Screen);
        AssertionExceptionCustom.AssertNotNull(this, _installationTester.Screen.PlayButton);

        // Subscribing relies on the three checks above, and _ExitTree removes this handler again.
        _installationTester.Screen.PlayButton.Pressed += OnButtonPressed;
    }

    public override void _ExitTree()
    {
        base._ExitTree();

        if (GodotObject.IsInstanceValid(_installationTester)
            && GodotObject.IsInstanceValid(_installationTester.Screen)
            && GodotObject.IsInstanceValid(_installationTester.Screen.PlayButton))
        {
            _installationTester.Screen.PlayButton.Pressed -= OnButtonPressed;
        }
    }

    private void OnButtonPressed()
    {
        _uiWasPressed = true;
        Reset();
    }

    private async void Reset()
    {
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        _uiWasPressed = false;
    }

    public override bool Evaluate()
    {
        // Only the press flag is cleared on read, so Evaluate keeps returning true for as long as
        // the tester's PlayButton Interactor stays set, even with no new press.
        bool returnValue = _uiWasPressed;
        _uiWasPressed = false;
        return returnValue || _installationTester.PlayButton.Interactor is not null;
    }
}
