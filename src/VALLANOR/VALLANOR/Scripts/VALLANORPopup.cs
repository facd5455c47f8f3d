/*
 * Shows text in a required label and offers two optional buttons. Each button hides the popup and
 * then invokes its public action. An unassigned button is skipped. An action with no subscribers
 * is ignored.
 */
using System;
using Godot;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts;

[GlobalClass]
public partial class VALLANORPopup : Control
{
    [Export] private RichTextLabel _label;
    [Export] private Button _retryButton;
    [Export] private Button _continueButton;

    public Action OnRetryButtonPressed;
    public Action OnContinueButtonPressed;

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _label);
        if (_retryButton != null)
            _retryButton.Pressed += () =>
            {
                // Hiding first fires VisibilityChanged before the retry or continue subscribers
                // run.
                this.Hide();
                OnRetryButtonPressed?.Invoke();
            };
        if (_continueButton != null)
            _continueButton.Pressed += () =>
            {
                this.Hide();
                OnContinueButtonPressed?.Invoke();
            };
    }

    public void SetText(string text)
    {
        _label.Text = text;
    }
}
