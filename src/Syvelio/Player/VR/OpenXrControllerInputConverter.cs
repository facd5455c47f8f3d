/*
 * Translates OpenXR controller button press and release names into the interaction layer's VR
 * input actions, passing the press state on through the inherited Input method. Press and release
 * both go through one dispatcher, which compares the name against cached StringName constants,
 * testing touch names first and then click names. A name that matches none of them is ignored
 * without any error.
 */
using Godot;
using Syvelio.Interaction.Common;

namespace Syvelio.Player.VR;

public class OpenXrControllerInputConverter : InputConverter
{
    /// <summary>
    /// The constants are created once and reused, while the incoming button string is converted
    /// implicitly to a StringName on each call to TriggerInputEvents.
    /// </summary>
    private static readonly StringName TriggerTouchName = "trigger_touch";

    private static readonly StringName GripTouchName = "grip_touch";
    private static readonly StringName AXTouchName = "ax_touch";
    private static readonly StringName BYTouchName = "by_touch";
    private static readonly StringName PrimaryTouchName = "primary_touch";

    private static readonly StringName TriggerClickName = "trigger_click";
    private static readonly StringName GripClickName = "grip_click";
    /// <summary>
    /// The A/X and B/Y click actions come from names ending in "_button", not "_click" like the
    /// other click names.
    /// </summary>
    private static readonly StringName AXClickName = "ax_button";
    private static readonly StringName BYClickName = "by_button";
    private static readonly StringName PrimaryClickName = "primary_click";

    public override void OnButtonPressed(string button)
    {
        TriggerInputEvents(button, true);
    }

    public override void OnButtonReleased(string button)
    {
        TriggerInputEvents(button, false);
    }

    /// <summary>
    /// Each recognized name raises exactly one action, with pressed set to true from
    /// OnButtonPressed and false from OnButtonReleased.
    /// </summary>
    private void TriggerInputEvents(StringName buttonStringName, bool pressed)
    {
        if (buttonStringName == GripTouchName)
        {
            Input(InputActionTypes.VrGripTouch, pressed);
        }
        else if (buttonStringName == TriggerTouchName)
        {
            Input(InputActionTypes.VrTriggerTouch, pressed);
        }
        else if (buttonStringName == AXTouchName)
        {
            Input(InputActionTypes.VrAXTouch, pressed);
        }
        else if (buttonStringName == BYTouchName)
        {
            Input(InputActionTypes.VrBYTouch, pressed);
        }
        else if (buttonStringName == PrimaryTouchName)
        {
            Input(InputActionTypes.VrPrimaryJoystickTouch, pressed);
        }
        else if (buttonStringName == GripClickName)
        {
            Input(InputActionTypes.VrGripClick, pressed);
        }
        else if (buttonStringName == TriggerClickName)
        {
            Input(InputActionTypes.VrTriggerClick, pressed);
        }
        else if (buttonStringName == AXClickName)
        {
            Input(InputActionTypes.VrAXClick, pressed);
        }
        else if (buttonStringName == BYClickName)
        {
            Input(InputActionTypes.VrBYClick, pressed);
        }
        else if (buttonStringName == PrimaryClickName)
        {
            Input(InputActionTypes.VrPrimaryJoystickClick, pressed);
        }
    }
}
