/*
 * Drives the login screen. On ready it first checks whether a device-login enrollment code is
 * already stored, then tries saved credentials, and otherwise shows a button that starts
 * device-code authentication. A successful code request shows the user code and stores it under
 * "DeviceLoginEnrollCode", so the next start requests a code again instead of using saved
 * credentials. Every request runs on the shared _cancellation token; refresh and exit cancel it.
 * Failures reach listeners through OnError, with HttpRequestException turned into
 * ConnectionException.
 */
using System;
using System.Net.Http;
using System.Threading;
using Godot;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Models.Base;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;
using Syvelio.UI;

namespace Syvelio.Lobby;

public partial class UILogin : Control
{
    public delegate void ErrorHandler(Exception exception);

    [Export] private CanvasItem _createDeviceCodeScreen;
    [Export] private Button _createDeviceCodeButton;
    [Export] private Button _lanButton;
    [Export] private Button _editSettingsButton;
    [Export] private Button _quitButton;
    [Export] private CanvasItem _deviceCodeScreen;
    [Export] private LineEdit _deviceCodeLabel;
    [Export] private RichTextLabel _deviceCodeHeader;
    [Export] private RichTextLabel _tipLabel;
    /// <summary>
    /// Header URL used until a code request outside the device login flow replaces it with the
    /// response's activation URL.
    /// </summary>
    private string _loginUrl = "login.vendor.example/activate";
    /// <summary>
    /// The refresh path swaps in a new source, so a request still holding the old token is
    /// cancelled and never shows its code.
    /// </summary>
    private CancellationTokenSource _cancellation;
    /// <summary>
    /// Set only once a code is on screen; until then clicks on the tip label's link do nothing.
    /// </summary>
    private bool _allowRefreshCode;

    private ICloudSettings _cloudSettings;
    private ICloudAuthentication _cloudAuthentication;
    private IAppEventService _appEventService;
    private IPlatformSettings _platformSettings;
    private ILocalPlayerSettingsService _localPlayerSettingsService;

    public event ErrorHandler OnError;
    public event Action OnOfflineButtonPressed;
    public event Action EditSettingsPressed;
    public event Action LoginWithSavedCredentials;

    // Called when the node enters the scene tree for the first time.
    public override async void _Ready()
    {
        _cloudSettings = AppServiceLocator.Get<ICloudSettings>();
        _cloudAuthentication = AppServiceLocator.Get<ICloudAuthentication>();
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _platformSettings = AppServiceLocator.Get<IPlatformSettings>();
        _localPlayerSettingsService = AppServiceLocator.Get<ILocalPlayerSettingsService>();

        AssertionExceptionCustom.AssertNotNull(this, _createDeviceCodeScreen);
        AssertionExceptionCustom.AssertNotNull(this, _createDeviceCodeButton);
        AssertionExceptionCustom.AssertNotNull(this, _lanButton);
        AssertionExceptionCustom.AssertNotNull(this, _editSettingsButton);
        AssertionExceptionCustom.AssertNotNull(this, _quitButton);
        AssertionExceptionCustom.AssertNotNull(this, _deviceCodeScreen);
        AssertionExceptionCustom.AssertNotNull(this, _deviceCodeLabel);
        AssertionExceptionCustom.AssertNotNull(this, _tipLabel);
        AssertionExceptionCustom.AssertNotNull(this, _deviceCodeHeader);

        VisibilityChanged += OnVisibilityChanged;
        _createDeviceCodeButton.Pressed += OnCreateDeviceCodeButtonPressed;

        // The offline button is wired only when offline mode or LAN is enabled; otherwise it stays
        // hidden.
        if (_platformSettings.EnableOfflineMode || _platformSettings.EnableLan)
            _lanButton.Pressed += OnOfflinePressed;
        else
            _lanButton.Visible = false;

        _editSettingsButton.Pressed += OnEditSettingsPressed;
        _quitButton.Pressed += OnQuitPressed;
        _tipLabel.MetaClicked += OnRefreshButtonPressed;
        // These two handlers are removed again in _ExitTree.
        _cloudAuthentication.OnLogout += ResetLoginView;
        _cloudAuthentication.OnLoginError += OnLoginError;

        // Both screens start hidden. The saved-credentials path leaves them hidden and only raises
        // LoginWithSavedCredentials.
        _createDeviceCodeScreen.Hide();
        _deviceCodeScreen.Hide();
        _cancellation = new CancellationTokenSource();

        // With a stored enrollment code, a fresh code request has already started, so saved
        // credentials are not tried.
        if (IsCodeGeneratedButNotEnrolled())
        {
            return;
        }

        try
        {
            if (!await _cloudAuthentication.TryLoginWithSavedCredentials(_cancellation.Token))
                _createDeviceCodeScreen.Show();
            else
                LoginWithSavedCredentials?.Invoke();
        }
        catch (HttpRequestException)
        {
            OnError?.Invoke(new ConnectionException());
        }
        catch (Exception e)
        {
            OnError?.Invoke(e);
        }
    }

    public override void _ExitTree()
    {
        // Cancels any pending request so its late result is dropped by the cancellation check
        // before the code is shown.
        _cancellation?.Cancel();
        _cloudAuthentication.OnLogout -= ResetLoginView;
        _cloudAuthentication.OnLoginError -= OnLoginError;
    }

    private void OnVisibilityChanged()
    {
        UpdateLoginUrl();
    }

    private void ResetLoginView()
    {
        AssertionExceptionCustom.AssertNotNull(this, _createDeviceCodeScreen);
        AssertionExceptionCustom.AssertNotNull(this, _deviceCodeScreen);
        AssertionExceptionCustom.AssertNotNull(this, _deviceCodeHeader);
        UpdateLoginUrl();
        _createDeviceCodeScreen.Show();
        _deviceCodeScreen.Hide();
    }

    /// <summary>
    /// The link's meta value is ignored; any click on a link in the tip label counts as a refresh.
    /// </summary>
    private void OnRefreshButtonPressed(Variant value)
    {
        if (!_allowRefreshCode)
            return;

        _cancellation?.Cancel();
        _cancellation = new CancellationTokenSource();

        if (_cloudSettings.UseDeviceLoginFlow)
        {
            // Drops the stored code before asking for a new one; the success path stores the new
            // code again.
            _localPlayerSettingsService.DeleteKey("DeviceLoginEnrollCode");
        }

        OnCreateDeviceCodeButtonPressed();
        // The request is async void, so this runs at its first await. In the device login flow
        // refresh stays allowed; otherwise it stays off until the new code is shown.
        _allowRefreshCode = _cloudSettings.UseDeviceLoginFlow;
    }

    private async void OnCreateDeviceCodeButtonPressed()
    {
        try
        {
            AssertionExceptionCustom.AssertNotNull(this, _createDeviceCodeScreen);
            AssertionExceptionCustom.AssertNotNull(this, _deviceCodeScreen);
            AssertionExceptionCustom.AssertNotNull(this, _deviceCodeLabel);
            AssertionExceptionCustom.AssertNotNull(this, _cancellation);
            AssertionExceptionCustom.AssertNotNull(this, _deviceCodeHeader);
            _deviceCodeLabel.Text = string.Empty;

            var token = _cancellation.Token;
            var loginData = await _cloudAuthentication.StartAuthenticateWithDeviceCode(token);

            if (!_cloudSettings.UseDeviceLoginFlow)
            {
                // The scheme is stripped only for the header text; the browser still gets the full
                // URL.
                _loginUrl = loginData.ActivationUrl.Replace("https://", "");
                UpdateLoginUrl();

                // Opens a browser only where the "pc" feature is present, passing the user code as
                // the user_code query value.
                if (OS.HasFeature("pc")) OS.ShellOpen(loginData.ActivationUrl + "?user_code=" + loginData.UserCode);
            }

            // Checked after the URL update, so a cancelled request can still change the header but
            // never shows its code.
            if (token.IsCancellationRequested)
                return;

            _deviceCodeLabel.Text = loginData.UserCode;
            // Storing the code makes IsCodeGeneratedButNotEnrolled true on the next _Ready.
            _localPlayerSettingsService.SetString("DeviceLoginEnrollCode", loginData.UserCode);
            _createDeviceCodeScreen.Hide();
            _deviceCodeScreen.Show();
            _allowRefreshCode = true;
        }
        catch (HttpRequestException)
        {
            OnError?.Invoke(new ConnectionException());
        }
        catch (Exception e)
        {
            OnError?.Invoke(e);
        }
    }

    private void UpdateLoginUrl()
    {
        AssertionExceptionCustom.AssertNotNull(this, _deviceCodeHeader);
        // Outside the device login flow the header fills {deviceCodeActivationUrl} with _loginUrl;
        // in the flow it uses fixed text.
        if (!_cloudSettings.UseDeviceLoginFlow)
            _deviceCodeHeader.Text =
                TranslationServer.Translate("LOGIN_DESCRIPTION_2").ToString().Replace("{deviceCodeActivationUrl}", _loginUrl);
        else
            _deviceCodeHeader.Text =
                TranslationServer.Translate("LOGIN_DESCRIPTION_4").ToString();
    }

    private void OnLoginError(CloudException exception)
    {
        OnError?.Invoke(exception);
    }

    private void OnOfflinePressed()
    {
        OnOfflineButtonPressed?.Invoke();
    }

    private void OnEditSettingsPressed()
    {
        EditSettingsPressed?.Invoke();
    }

    private void OnQuitPressed()
    {
        UIDialogUtils.OnQuitPressed(_appEventService);
    }

    /// <summary>
    /// True only when the device login flow is on and a non-empty code is stored, in which case a
    /// new code request is started.
    /// </summary>
    private bool IsCodeGeneratedButNotEnrolled()
    {
        if (!_cloudSettings.UseDeviceLoginFlow)
        {
            return false;
        }

        if (!_localPlayerSettingsService.HasKey("DeviceLoginEnrollCode") ||
            string.IsNullOrEmpty(_localPlayerSettingsService.GetString("DeviceLoginEnrollCode")))
        {
            return false;
        }

        // The request is async void, so true is returned before it finishes.
        OnCreateDeviceCodeButtonPressed();
        return true;
    }
}
