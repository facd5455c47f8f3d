/*
 * Restricts a LineEdit to digit entry and reports when it holds a complete numeric code. Key
 * presses are filtered in GuiInput before the field handles them. Each text change re-runs the
 * validity check and emits CodeValidityChanged, and a valid code also releases focus and emits
 * CodeCompleted with the text.
 */
using Godot;
using Syvelio.Foundation.Debug;
using System.Linq;

namespace Syvelio.UI.Lobby {

    public partial class PinCodeInput : Node {
        [Signal] public delegate void CodeValidityChangedEventHandler(bool isValid);
        [Signal] public delegate void CodeCompletedEventHandler(string code);

        [Export] private LineEdit _field;


        public override void _Ready() {
            AssertionExceptionCustom.AssertNotNull(this, _field);

            // Pressing Enter only drops focus; completion is signalled from the text-change path,
            // not from submission.
            _field.TextSubmitted += _ => _field.ReleaseFocus();
            _field.TextChanged += OnTextChanged;
            _field.GuiInput += OnGuiInput;
        }

        public void ResetFields() {
            AssertionExceptionCustom.AssertNotNull(this, _field);
            _field.Text = "";
        }

        private void OnTextChanged(string text) {
            AssertionExceptionCustom.AssertNotNull(this, _field);
            OnCodeChanged();
        }

        private void OnGuiInput(InputEvent ev) {
            if (ev is InputEventKey { Pressed: true } kev) {
                var keycode = kev.Keycode;
                bool is_control = keycode is Key.Backspace or Key.Enter or Key.KpEnter;
                // Unicode is 0 for keys that produce no character, so arrows and Delete fail the
                // digit test and are swallowed too; only the three listed control keys get
                // through.
                if (!char.IsDigit((char)kev.Unicode) && !is_control) {
                    GetViewport().SetInputAsHandled(); //prevent the key event from being sent to the text field
                }
            }
        }

        private void OnCodeChanged() {
            AssertionExceptionCustom.AssertNotNull(this, _field);

            // A code is valid only at exactly MaxLength digits: with MaxLength 6, "123456" passes
            // while "12345" and "12a456" fail.
            bool isValid = _field.Text.Length == _field.MaxLength && _field.Text.All(char.IsDigit);
            EmitSignal(SignalName.CodeValidityChanged, isValid);

            if (isValid) {
                OnCodeComplete();
            }
        }

        private void OnCodeComplete() {
            AssertionExceptionCustom.AssertNotNull(this, _field);

            _field.ReleaseFocus();
            EmitSignal(SignalName.CodeCompleted, _field.Text);
        }
    }
}
