/*
 * Abstract base that turns named button presses and releases into InputActionTypes events:
 * subclasses implement both handlers and call Input, which raises OnInput only when something
 * subscribed.
 */
using Godot;
using Syvelio.Interaction.Common;



namespace Syvelio.Player.VR
{
    public abstract partial class InputConverter
    {

        public event InputEventArgs OnInput;
        public abstract void OnButtonPressed(string button);
        public abstract void OnButtonReleased(string button);
        public delegate void InputEventArgs(Syvelio.Interaction.Common.InputActionTypes button, bool pressed);

        protected void Input(Syvelio.Interaction.Common.InputActionTypes button, bool pressed)
        {
            OnInput?.Invoke(button, pressed);
        }
    }
}
