/*
 * Collects a room PIN for joining a session. PinCodeInput reports whether the code is valid, which
 * enables or disables the join button, and reports each completed code, which is stored. The join
 * button raises JoinSessionWithPinRequested with that stored PIN. Cancel raises CancelPressed, and
 * quit goes through the app event service fetched in _Ready.
 */
using System;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.UI.Lobby;

public partial class UIJoinSessionPin : Control
{
    [Export] private Button _joinButton;
    [Export] private Button _cancelButton;
    [Export] private Button _quitButton;
    [Export] private PinCodeInput _pinCodeInput;

    /// <summary>
    /// Holds the last completed code; it is cleared to empty whenever the input reports an invalid
    /// code, so a PIN from before an edit is not kept.
    /// </summary>
    private string _roomPin = "";
    private IAppEventService _appEventService;
    
    public event Action CancelPressed;
    public event Action<string> JoinSessionWithPinRequested;
    
    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _joinButton);
        AssertionExceptionCustom.AssertNotNull(this, _cancelButton);
        AssertionExceptionCustom.AssertNotNull(this, _quitButton);
        AssertionExceptionCustom.AssertNotNull(this, _pinCodeInput);
        
        // Fetched in _Ready, so OnQuitPressed only works after _Ready has run.
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        
        _pinCodeInput.CodeValidityChanged += OnCodeChanged;
        _pinCodeInput.CodeCompleted += OnCodeCompleted;
        _joinButton.Pressed += JoinButtonOnPressed;
        _cancelButton.Pressed += CancelButtonOnPressed;
        _quitButton.Pressed += OnQuitPressed;
    }

    public void Refresh()
    {
        AssertionExceptionCustom.AssertNotNull(this, _joinButton);
        AssertionExceptionCustom.AssertNotNull(this, _pinCodeInput);
        // Returns the screen to its empty state; the button stays disabled until OnCodeChanged
        // next reports a valid code.
        _joinButton.SetDisabled(true);
        _pinCodeInput.ResetFields();
    }
    
    private void OnCodeChanged(bool isValid)
    {
        AssertionExceptionCustom.AssertNotNull(this, _joinButton);
        _joinButton.SetDisabled(!isValid);
        // Only an invalid report clears the PIN; a valid report keeps whatever OnCodeCompleted
        // last stored.
        _roomPin = !isValid ? string.Empty : _roomPin;
    }

    private void OnCodeCompleted(string code)
    {
        // Null or empty codes are ignored, so a PIN stored earlier survives them.
        if (string.IsNullOrEmpty(code)) return;
        if (_roomPin != code)
        {
            _roomPin = code;
        }
    }

    private void JoinButtonOnPressed()
    {
        JoinSessionWithPinRequested?.Invoke(_roomPin);
    }

    private void CancelButtonOnPressed()
    {
        CancelPressed?.Invoke();
    }
    
    private void OnQuitPressed()
    {
        UIDialogUtils.OnQuitPressed(_appEventService);
    }
}
