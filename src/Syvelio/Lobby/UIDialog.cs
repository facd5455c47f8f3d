using Godot;
using System;
using Syvelio.Foundation.Debug;
using Syvelio.Lobby;

namespace Syvelio.Lobby
{
    public partial class UIDialog : Control
    {
        [Export]
        private Button _cancelButton;
        [Export]
        private Button _confirmButton;
        [Export]
        private Label _header;
        [Export]
        private RichTextLabel _body;

        private Action _confirmDelegate;
        private Action _cancelDelegate;

        public override void _Ready()
        {
            AssertionExceptionCustom.AssertNotNull(this, _cancelButton);
            AssertionExceptionCustom.AssertNotNull(this, _confirmButton);
            AssertionExceptionCustom.AssertNotNull(this, _header);
            AssertionExceptionCustom.AssertNotNull(this, _body);

            // Handlers are attached once here, so the buttons run whatever actions the latest
            // Populate call stored.
            _cancelButton.Pressed += CancelPressed;
            _confirmButton.Pressed += ConfirmPressed;
        }

        /// <summary>
        /// The easiest way to use the dialog is to call this function. It expects strings for both the title and body.
        /// Additionally, you may provide delegate functions for what to do when the confirm and cancel buttons are pressed.
        /// Call this method before showing the popup dialog.
        /// </summary>
        public void Populate(string title, string message, Action? onConfirmPressed = null, Action? onCancelPressed = null, bool hideCancelButton = false)
        {
            _header.Text = title;
            _body.Text = message;

            // Both handlers are overwritten on every call, so passing null clears an action left
            // over from an earlier use of the dialog rather than keeping it.
            _confirmDelegate = onConfirmPressed;
            _cancelDelegate = onCancelPressed;
            // Visibility is set explicitly both ways because the dialog is reused; hiding alone
            // would leave the cancel button hidden for later callers.
            if (hideCancelButton)
            {
                _cancelButton.Hide();
            }
            else
            {
                _cancelButton.Show();
            }
        }

        public void SetText(string? headerText, string? bodyText)
        {
            // A null argument leaves that label's current text unchanged, so header and body can
            // be updated independently; an empty string still clears it.
            if (headerText != null)
            {
                _header.Text = headerText;
            }

            if (bodyText != null)
            {
                _body.Text = bodyText;
            }
        }

        private void CancelPressed()
        {
            // Pressing a button with no stored action does nothing.
            _cancelDelegate?.Invoke();
        }

        private void ConfirmPressed()
        {
            _confirmDelegate?.Invoke();
        }
    }
}
