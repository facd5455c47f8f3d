/*
 * Turns a press of the installation tester's calibrate button into a one-shot predicate result:
 * the button's Pressed signal raises a flag, Evaluate reads and clears it, and a delayed reset
 * drops any press that goes unread within two frames.
 */
using VALLANOR.VALLANOR.Tools;
using Godot;
using Godot.Bridge;
using Syvelio.Authoring.Predicates;
using Syvelio.Foundation.Debug;
using System;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Predicates;

[GlobalClass]
public partial class InstallationTesterCalibrateButtonPressedPredicate : SyvelioPredicate
{
    [Export] private global::VALLANOR.VALLANOR.Tools.Installationtester.InstallationTester? _installationTester;

    private bool _uiWasPressed;

    public override void _Ready()
    {
        // Each link of the chain used for subscribing is checked first, so the tester, its screen
        // and the button must all be assigned before the node is ready.
        AssertionExceptionCustom.AssertNotNull(this, _installationTester);
        AssertionExceptionCustom.AssertNotNull(this, _installationTester.Screen);
        AssertionExceptionCustom.AssertNotNull(this, _installationTester.Screen.CalibrateButton);

        _installationTester.Screen.CalibrateButton.Pressed += OnButtonPressed;
    }

    public override void _ExitTree()
    {
        base._ExitTree();

        // The tester or its parts may already be freed when this node leaves the tree, so the
        // handler is removed only while every link is still a valid instance.
        if (GodotObject.IsInstanceValid(_installationTester)
            && GodotObject.IsInstanceValid(_installationTester.Screen)
            && GodotObject.IsInstanceValid(_installationTester.Screen.CalibrateButton))
        {
            _installationTester.Screen.CalibrateButton.Pressed -= OnButtonPressed;
        }
    }

    private void OnButtonPressed()
    {
        _uiWasPressed = true;
        Reset();
    }

    private async void Reset()
    {
        // Waiting two process frames gives Evaluate a window to see the press before it is
        // discarded.
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        _uiWasPressed = false;
    }

    public override bool Evaluate()
    {
        // Clearing on read means one press yields true at most once.
        bool returnValue = _uiWasPressed;
        _uiWasPressed = false;
        return returnValue;
    }
}
