/*
 * Shows a lobby error dialog with a title, a message and up to three buttons that Populate sets.
 * _Ready subscribes each button once to a forwarder that calls the action Populate last stored, so
 * the popup can be filled again without subscribing again.
 */
using Godot;
using static Syvelio.Foundation.Debug.AssertionExceptionCustom;

namespace Syvelio.Lobby;

public partial class UILobbyErrorPopup : Control
{
    [Export] private Label _title;
    [Export] private RichTextLabel _message;
    [Export] private Button _ok;
    [Export] private Button _optionalButton;
    [Export] private Button _optionalButton2;
    
    private System.Action _onOkPressed;
    private System.Action _onOptionalButtonPressed;
    private System.Action _onOptionalButton2Pressed;
    public override void _Ready()
    {
        // These nodes are checked first because the handlers and Populate use them without null
        // checks.
        AssertNotNull(this, _title);
        AssertNotNull(this, _message);
        AssertNotNull(this, _ok);
        AssertNotNull(this, _optionalButton);
        AssertNotNull(this, _optionalButton2);

        _ok.Pressed += OkOnPressed;
        _optionalButton.Pressed += OptionalButtonOnPressed;
        _optionalButton2.Pressed += OptionalButton2OnPressed;
    }

    private void OkOnPressed()
    {
        // This stays null until Populate stores an action, so a press before then does nothing.
        _onOkPressed?.Invoke();
    }
    private void OptionalButtonOnPressed()
    {
        _onOptionalButtonPressed?.Invoke();
    }
    private void OptionalButton2OnPressed()
    {
        _onOptionalButton2Pressed?.Invoke();
    }

    /// <summary>
    /// Passing null for a button hides it, while a (text, action) pair shows it with that label.
    /// </summary>
    public void Populate(string title, string message, (string text, System.Action action)? okButton, (string text, System.Action action)? optionalButton, (string text, System.Action action)? optionalButton2)
    {
        _title.Text = title;
        _message.Text = message;
        
        PopulateButton(_ok, okButton, ref _onOkPressed);
        PopulateButton(_optionalButton, optionalButton, ref _onOptionalButtonPressed);
        PopulateButton(_optionalButton2, optionalButton2, ref _onOptionalButton2Pressed);
    }

    /// <summary>
    /// The ref parameter lets this one static helper store the action in the field that matches the
    /// button.
    /// </summary>
    private static void PopulateButton(Button button, (string text, System.Action action)? data, ref System.Action onButtonPressed)
    {
        if(data != null)
        {
            (string text, System.Action action) = data.GetValueOrDefault();
            button.Text = text;
            onButtonPressed = action;
            button.Show();
        }
        else
        {
            button.Hide();
        }    
    }
}
