/*
 * Lets the player pick a user name. Refresh fills the field from stored device details, or with
 * Guest. Saving checks the text locally, asks the LMS service for a display name and a validity
 * flag, confirms the current device profile, then sends the name to the cloud with the raw text as
 * external id. On success the returned details and name are stored locally and SavePressed fires.
 * Failures appear in the error label, or through OnDeviceProfileError for a missing device
 * profile. Services are fetched in _Ready, so Refresh and saving rely on it having run.
 */
using System;
using System.Threading;

using Godot;

using Syvelio.Cloud;
using Syvelio.CloudV2.Models;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;
using Syvelio.UI;

namespace Syvelio.Lobby;

public partial class UIPlayerName : Control
{
    [Export]
    private LineEdit _usernameField = null!;

    [Export]
    private Button _saveButton = null!;

    [Export]
    private Button _quitButton = null!;

    [Export]
    private Label _errorLabel = null!;

    private ICloudClient _cloudClient;
    private ILocalPlayerInfoService _localPlayerInfoService;
    private ILocalPlayerSettingsService _localPlayerSettings;
    private IAppEventService _appEventService;
    private Syvelio.LMS.ILmsService _lmsService;
    private IPlatformSettings _platformSettings;

    public event Action? SavePressed = null;
    public delegate void ErrorHandler(System.Exception exception);
    public event ErrorHandler OnDeviceProfileError;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _usernameField);
        AssertionExceptionCustom.AssertNotNull(this, _saveButton);
        AssertionExceptionCustom.AssertNotNull(this, _quitButton);
        AssertionExceptionCustom.AssertNotNull(this, _errorLabel);

        // Services are fetched from the global locator once here; Refresh and OnSavePressed
        // dereference these fields, so calling either before _Ready would hit null references.
        _cloudClient = AppServiceLocator.Get<ICloudClient>();
        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        _localPlayerSettings = AppServiceLocator.Get<ILocalPlayerSettingsService>();
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _lmsService = AppServiceLocator.Get<Syvelio.LMS.ILmsService>();
        _platformSettings = AppServiceLocator.Get<IPlatformSettings>();

        _saveButton.Pressed += OnSavePressed;
        _quitButton.Pressed += OnQuitPressed;

        // The label starts hidden, and ShowErrorLabel is the only place that makes it visible
        // again.
        _errorLabel.Hide();
    }

    public void Refresh()
    {
        AssertionExceptionCustom.AssertNotNull(this, _usernameField);
        AssertionExceptionCustom.AssertNotNull(this, _errorLabel);

        // With stored details the field shows the external id rather than a display name, matching
        // what OnSavePressed sends back as ExternalId; otherwise it shows Guest and leaves the
        // error label as it was.
        if(_localPlayerInfoService.TryGetDeviceDetails(out var deviceDetails))
        {
            _usernameField.Text = deviceDetails?.PlayerExternalId;
            _errorLabel.Hide();
        }
        else
        {
            _usernameField.Text = "Guest";
        }
    }

    /// <summary>
    /// Async void: exceptions from the awaited calls are caught here and shown in the error label.
    /// </summary>
    private async void OnSavePressed()
    {
        AssertionExceptionCustom.AssertNotNull(this, _usernameField);
        AssertionExceptionCustom.AssertNotNull(this, _errorLabel);
        AssertionExceptionCustom.AssertNotNull(this, _cloudClient.Device);

        // Ensure the error label is hidden before proceeding.
        _errorLabel.Hide();

        if (!ValidateUserName())
        {
            return;
        }

        var cancellationToken = CancellationToken.None;
        try
        {
            // The LMS service turns the typed text into the display name to save and reports
            // whether it accepted it; the raw text itself is kept separately as the external id.
            var (name, isValidName) = await _lmsService.GetDisplayNameAndValidityCheck(_usernameField.Text, cancellationToken);
            var externalId = _usernameField.Text;

            // If this fails, the problem is reported through OnDeviceProfileError instead of the
            // label, and no local state is changed.
            var deviceDetailsResponse = await _cloudClient.Device.GetCurrentDeviceDetails(cancellationToken);
            if (!deviceDetailsResponse.Succeeded || deviceDetailsResponse.Data == null)
            {
                OnDeviceProfileError?.Invoke(new Syvelio.CloudV2.Models.DeviceProfileException("Failed to get device profile"));
                return;
            }
            var response = await _cloudClient.Device.UpdatePlayer(new UpdatePlayerRequest
            {
                Name = name,
                ExternalId = externalId
            }, cancellationToken);
            if (!response.Succeeded)
            {
                ShowErrorLabel(response.ErrorMessage!);
                return;
            }
            if (response.Data == null)
            {
                ShowErrorLabel("No data available.");
                return;
            }
            // Local state is updated before SavePressed fires, so handlers see the new details and
            // name; the CustomName setting also keeps the display name in player settings.
            _localPlayerInfoService.SetDeviceDetails(response.Data);
            _localPlayerInfoService.SetName(name);
            _localPlayerSettings.SetString("CustomName", name);
            SavePressed?.Invoke();
            // The popup appears only when the platform enables it and the LMS check rejected the
            // name, after the save has already gone through.
            if (_platformSettings.EnableShowPopupOnUsernameChangeIfLmsServiceIsInvalid && !isValidName)
            {
                UIDialogUtils.OnUsernameChangeIfLmsServiceIsInvalid();
            }
        }
        catch (System.Exception e)
        {
            ShowErrorLabel(e.Message);
        }
    }

    private void OnQuitPressed()
    {
        UIDialogUtils.OnQuitPressed(_appEventService);
    }

    private bool ValidateUserName()
    {
        AssertionExceptionCustom.AssertNotNull(this, _usernameField);

        if (string.IsNullOrEmpty(_usernameField.Text))
        {
            ShowErrorLabel("User name cannot be empty.");
            return false;
        }

        // The limit is inclusive: 50 characters pass, while 51 show the error and stop the save.
        if (_usernameField.Text.Length > 50)
        {
            ShowErrorLabel("User name is too long.");
            return false;
        }

        return true;
    }

    private void ShowErrorLabel(string message)
    {
        AssertionExceptionCustom.AssertNotNull(this, _errorLabel);

        _errorLabel.Text = message;
        _errorLabel.Show();
    }
}
