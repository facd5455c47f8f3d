/*
 * Settings panel controller for the lobby. _Ready resolves its services from AppServiceLocator and
 * wires the buttons, Refresh copies the stored player name and app language into the fields, and
 * the Save handler writes them back. Saving sends the typed name through the LMS service and
 * stores the returned display name locally and in player settings. Under the device login flow it
 * also pushes the name to the cloud. The back, licenses and AI disclaimer buttons only raise
 * events for the owning screen.
 */
using System;
using System.Threading.Tasks;
using Godot;
using Syvelio.Cloud;
using Syvelio.Cloud.Auth;
using Syvelio.CloudV2.Models;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.LMS;
using Syvelio.Localization;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;
using Syvelio.UI;
using Syvelio.UI.Theme.Custom.Dropdown;

namespace Syvelio.Lobby;

public partial class UISettings : Control
{
    public delegate void ErrorHandler(System.Exception exception);

    [Export]
    private LineEdit? _usernameField;

    [Export]
    private SyvelioDropdown? _languageOption;

    [Export]
    private Button? _saveButton;

    [Export]
    private Button? _backButton;

    [Export]
    private Button? _licensesButton;

    [Export]
    private Button? _aiDisclaimerButton;

    [Export]
    private Button? _quitButton;

    [Export]
    private Label? _errorLabel;

    public event Action? SaveSettingsPressed;
    public event Action? CancelPressed;
    public event Action? LicensesPressed;
    public event Action? AiDisclaimerPressed;
    public event ErrorHandler? OnDeviceProfileError;

    private ICloudClient _cloudClient;
    private ICloudSettings _cloudSettings;
    private ICloudAuthentication _cloudAuthentication;
    private ILocalPlayerInfoService _localPlayerInfoService;
    private ILocalPlayerSettingsService _localPlayerSettings;
    private ILocalizationService _localizationService;
    private IAppEventService _appEventService;
    private ILmsService _lmsService;
    private IPlatformSettings _platformSettings;

    /// <summary>
    /// Exported nodes are asserted before anything uses them, so a missing scene binding is
    /// reported here. Refresh is not called, so the fields stay empty until the owner calls it.
    /// </summary>
    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _usernameField);
        AssertionExceptionCustom.AssertNotNull(this, _languageOption);
        AssertionExceptionCustom.AssertNotNull(this, _saveButton);
        AssertionExceptionCustom.AssertNotNull(this, _backButton);
        AssertionExceptionCustom.AssertNotNull(this, _licensesButton);
        AssertionExceptionCustom.AssertNotNull(this, _aiDisclaimerButton);
        AssertionExceptionCustom.AssertNotNull(this, _quitButton);
        AssertionExceptionCustom.AssertNotNull(this, _errorLabel);

        _cloudClient = AppServiceLocator.Get<ICloudClient>();
        _cloudSettings = AppServiceLocator.Get<ICloudSettings>();
        _cloudAuthentication = AppServiceLocator.Get<ICloudAuthentication>();
        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        _localPlayerSettings = AppServiceLocator.Get<ILocalPlayerSettingsService>();
        _localizationService = AppServiceLocator.Get<ILocalizationService>();
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _lmsService = AppServiceLocator.Get<ILmsService>();
        _platformSettings = AppServiceLocator.Get<IPlatformSettings>();

        _saveButton.Pressed += OnSavePressed;
        _backButton.Pressed += OnCancelPressed;
        _licensesButton.Pressed += OnLicensesPressed;
        _quitButton.Pressed += OnQuitPressed;
        _aiDisclaimerButton.Pressed += OnAiDisclaimerPressed;
        _errorLabel.Hide();
    }

    public void Refresh()
    {
        AssertionExceptionCustom.AssertNotNull(this, _usernameField);
        AssertionExceptionCustom.AssertNotNull(this, _languageOption);
        AssertionExceptionCustom.AssertNotNull(this, _errorLabel);

        if (_localPlayerInfoService.TryGetName(out var localPlayerName))
        {
            _usernameField.Text = localPlayerName;
            _errorLabel.Hide();
        }
        else
        {
            // When the player is not logged in, the error label keeps whatever visibility it
            // already had.
            _usernameField.Text = "Guest";

            if (_cloudAuthentication.IsLoggedIn)
            {
                // We're logged in but have no name, so show an error label
                _errorLabel.Show();
            }
        }

        // The dropdown is matched by language value rather than index, so option order does not
        // matter.
        _languageOption.SelectByValue(_localizationService.GetAppLanguage());
    }

    /// <summary>
    /// This is an async void button handler, so exceptions from the awaited calls are not caught
    /// here.
    /// </summary>
    private async void OnSavePressed()
    {
        AssertionExceptionCustom.AssertNotNull(this, _usernameField);
        AssertionExceptionCustom.AssertNotNull(this, _languageOption);

        var updatedName = false;
        var cancellationToken = System.Threading.CancellationToken.None;

        // This runs on every save. displayName is the value that gets stored, and isValidName is
        // used only in the popup check at the end.
        var (displayName, isValidName) = await _lmsService.GetDisplayNameAndValidityCheck(_usernameField.Text, cancellationToken);

        // The block runs when no name is stored or the typed text differs from it. For example,
        // stored "Ana" with field "Ana" skips the block, so no cloud call is made.
        if (!_localPlayerInfoService.TryGetName(out var localPlayerName) || localPlayerName != _usernameField.Text)
        {
            _localPlayerInfoService.SetName(displayName);
            _localPlayerSettings.SetString("CustomName", displayName);
            // The LMS display name goes into Name, while the raw typed text goes into ExternalId.
            await UpdatePlayerNameInCloud(displayName, _usernameField.Text, cancellationToken);
            updatedName = true;
        }

        // Language is applied only for a real selection with a non-empty value, so an unselected
        // dropdown keeps the current language.
        if (_languageOption.GetSelectedIndex() >= 0 && !string.IsNullOrEmpty(_languageOption.GetSelectedValue()))
        {
            var languageCode = _languageOption.GetSelectedValue();
            _localizationService.SetAppLanguage(languageCode);
        }

        // This is raised only after the awaited name update has finished.
        SaveSettingsPressed?.Invoke();

        // The popup needs all three conditions: the name changed in this save, the platform
        // setting is on, and the LMS reported the name as invalid.
        if (updatedName && _platformSettings.EnableShowPopupOnUsernameChangeIfLmsServiceIsInvalid && !isValidName)
        {
            UIDialogUtils.OnUsernameChangeIfLmsServiceIsInvalid();
        }
    }

    private void OnCancelPressed()
    {
        CancelPressed?.Invoke();
    }

    private void OnLicensesPressed()
    {
        LicensesPressed?.Invoke();
    }

    private void OnAiDisclaimerPressed()
    {
        AiDisclaimerPressed?.Invoke();
    }

    private void OnQuitPressed()
    {
        UIDialogUtils.OnQuitPressed(_appEventService);
    }

    private async Task UpdatePlayerNameInCloud(
        string name,
        string externalId,
        System.Threading.CancellationToken cancellationToken)
    {
        // Cloud sync is skipped unless the device login flow is on and a device client exists. The
        // caller has already stored the name locally either way.
        if (!_cloudSettings.UseDeviceLoginFlow || _cloudClient.Device is null)
        {
            return;
        }

        // The device details only gate the update, and their data is not used further. A failure
        // is reported through OnDeviceProfileError rather than on the label.
        var deviceDetails = await _cloudClient.Device.GetCurrentDeviceDetails(cancellationToken);
        if (!deviceDetails.Succeeded || deviceDetails.Data is null)
        {
            OnDeviceProfileError?.Invoke(new DeviceProfileException("Failed to get device profile"));
            return;
        }

        var request = new UpdatePlayerRequest
        {
            Name = name,
            ExternalId = externalId,
        };
        var result = await _cloudClient.Device.UpdatePlayer(request, cancellationToken);

        // Update failures appear on the label. Only a successful result that carries data replaces
        // the stored device details.
        if (!result.Succeeded)
        {
            ShowErrorLabel(result.ErrorMessage);
            return;
        }

        if (result.Data is null)
        {
            ShowErrorLabel("No data available.");
            return;
        }

        _localPlayerInfoService.SetDeviceDetails(result.Data);
    }

    /// <summary>
    /// This overwrites any earlier error text. Refresh hides the label again once a name is found.
    /// </summary>
    private void ShowErrorLabel(string message)
    {
        AssertionExceptionCustom.AssertNotNull(this, _errorLabel);
        _errorLabel.Text = message;
        _errorLabel.Show();
    }
}
