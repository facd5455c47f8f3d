/*
 * Lobby control that lists the signed-in user's workspace sessions as cards and raises events when
 * a session is joined or deleted, or when adding a session, editing settings or joining with a PIN
 * is requested. _Ready resolves services from AppServiceLocator, picks header widgets based on
 * whether the device login flow is used, wires buttons, subscribes Refresh to the
 * "SelectedTenantId" setting and starts a repeating 10-second timer that also calls Refresh.
 * Refresh is the main path: when logged in and not already running, it clears the dropdown and
 * cards, sets the username, loads either the device's organization or the tenant list, then
 * rebuilds the cards. Refresh failures go to OnError, while logout failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Godot;
using static Godot.GD;
using Array = Godot.Collections.Array;
using Dictionary = Godot.Collections.Dictionary;
using Syvelio.Cloud;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Models.Base;
using Syvelio.Cloud.Networking;
using Syvelio.CloudV2.Models;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Lobby.ViewModels;
using Syvelio.Session;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;
using Syvelio.UI;

namespace Syvelio.Lobby;

public partial class UIWorkspaceSelector : Control
{
    /// <summary>
    /// Scene references assigned in the editor; _Ready asserts that each one except
    /// _quickStartMenuEnabled is set.
    /// </summary>
    [ExportGroup("Header")]
    [Export] private Button _addWorkspace;
    [Export] private Button _editSettings;
    [Export] private Button _joinWithPin;
    [Export] private Button _quit;
    [Export] private Button _refresh;
    [Export] private Button _logout;
    [Export] private Button _unregisterDevice;
    [Export] private OptionButton _tenantsDropdown;
    [Export] private Label _organizationLabel;
    [Export] private Label _usernameLabel;
    [Export] private MarginContainer _separator;
    [ExportGroup("Cards")]
    [Export] private Node _cardContainer;
    [Export] private Node _addSession;
    [Export] private PackedScene _card;

    [ExportGroup("Quick Start Menu")]
    [Export] private bool _quickStartMenuEnabled;
    [Export] private Control _sessionSelectorMenu;
    [Export] private Control _quickStartMenu;
    [Export] private Button _createNewSessionButton;
    [Export] private Button _activeSessionButton;
    [Export] private Label _totalActiveSessionLabel;
    [Export] private UICreateWorkspace _uiCreateWorkspace;

    /// <summary>
    /// roomInstanceId is null unless the card belongs to the last joined container and its previous
    /// instance was found, so a null id means a fresh join.
    /// </summary>
    public delegate void JoinSessionRequestedHandler(
        string roomContainerId,
        string roomInstanceId,
        string language,
        string roomTitle,
        string joinCode
    );

    public event JoinSessionRequestedHandler JoinSessionPressed;

    public delegate void DeleteSessionRequestedHandler(string roomContainerId);

    public event DeleteSessionRequestedHandler DeleteSessionPressed;

    public event Action AddSessionPressed;

    public event Action EditSettingsPressed;

    public event Action JoinWithPinPressed;

    public delegate void ErrorHandler(Exception exception);

    public event ErrorHandler OnError;

    private ICloudSettings _cloudSettings;

    private ILocalPlayerInfoService _localPlayerInfoService;

    private ILocalPlayerSettingsService _localPlayerSettingsService;

    /// <summary>
    /// Mirrors the dropdown item order, so a dropdown index maps straight to a tenant id; in the
    /// device login flow it holds only the device's organization id.
    /// </summary>
    private readonly List<string> _tenantIds = new();

    private ISessionService _sessionService;

    private IAppEventService _appEventService;

    private ICloudClient _cloudClient;

    private ICloudAuthentication _cloudAuthentication;

    /// <summary>
    /// One token shared by every cloud call made by Refresh and Logout.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();

    //  Prevents the Refresh function from redoing its work before it has finished.
    // If it took longer than 10 seconds to run, it could launch again before it's done.
    private bool _refreshInProgress;

    public override void _Ready()
    {
        this.AssertNotNull(_addWorkspace);
        this.AssertNotNull(_editSettings);
        this.AssertNotNull(_joinWithPin);
        this.AssertNotNull(_quit);
        this.AssertNotNull(_refresh);
        this.AssertNotNull(_logout);
        this.AssertNotNull(_unregisterDevice);
        this.AssertNotNull(_cardContainer);
        this.AssertNotNull(_card);
        this.AssertNotNull(_tenantsDropdown);
        this.AssertNotNull(_organizationLabel);
        this.AssertNotNull(_addSession);
        this.AssertNotNull(_usernameLabel);
        this.AssertNotNull(_separator);
        this.AssertNotNull(_sessionSelectorMenu);
        this.AssertNotNull(_quickStartMenu);
        this.AssertNotNull(_createNewSessionButton);
        this.AssertNotNull(_activeSessionButton);
        this.AssertNotNull(_totalActiveSessionLabel);
        this.AssertNotNull(_uiCreateWorkspace);

        _cloudSettings = AppServiceLocator.Get<ICloudSettings>();
        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>(); 
        _localPlayerSettingsService = AppServiceLocator.Get<ILocalPlayerSettingsService>();
        _sessionService = AppServiceLocator.Get<ISessionService>();
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _cloudClient = AppServiceLocator.Get<ICloudClient>();
        _cloudAuthentication = AppServiceLocator.Get<ICloudAuthentication>();

        MarginContainer organizationLabelContainer = _organizationLabel.GetParent<MarginContainer>();
        MarginContainer usernameLabelContainer = _usernameLabel.GetParent<MarginContainer>();

        // The device login flow shows fixed organization and username labels instead of the tenant
        // dropdown, and offers unregistering the device instead of logging out.
        if (_cloudSettings.UseDeviceLoginFlow)
        {
            _tenantsDropdown.Visible = false;
            organizationLabelContainer.Visible = true;
            usernameLabelContainer.Visible = true;

            _logout.Visible = false;
            _unregisterDevice.Visible = true;
            _separator.Visible = false;
        }
        else
        {
            _tenantsDropdown.Visible = true;
            organizationLabelContainer.Visible = false;
            usernameLabelContainer.Visible = false;

            _logout.Visible = true;
            _unregisterDevice.Visible = false;
            _separator.Visible = true;
        }

        _addWorkspace.Pressed += OnAddWorkspacePressed;
        _editSettings.Pressed += OnEditSettingsPressed;
        _joinWithPin.Pressed += OnJoinWithPinPressed;
        _quit.Pressed += OnQuitPressed;
        _refresh.Pressed += Refresh;
        _logout.Pressed += OnLogoutPressed;
        _unregisterDevice.Pressed += OnUnregisterDevicePressed;
        _tenantsDropdown.ItemSelected += OnTenantSelectedInDropdown;

        // Picking a tenant stores this setting, which triggers Refresh through this subscription;
        // _ExitTree removes it again with the same handler.
        _localPlayerSettingsService.Subscribe<string>("SelectedTenantId", Refresh);
        _createNewSessionButton.Pressed += CreateSessionButtonPressed;
        _activeSessionButton.Pressed += ActiveSessionButtonPressed;

        // This needs to happen because we aren't sure when the authentication finishes and we need to
        // fetch data. If not, the app just waits forever because this is the only thing that can start authentication.
        var timer = new Godot.Timer() { WaitTime = 10, Autostart = true };
        // Retries on every tick; Refresh returns at once while the user is not logged in or a
        // previous run is still in progress.
        timer.Timeout += () => Refresh();
        AddChild(timer);
    }

    public override void _ExitTree()
    {
        _localPlayerSettingsService.Unsubscribe<string>("SelectedTenantId", Refresh);
    }

    #region EXIT

    private void OnQuitPressed()
    {
        UIDialogUtils.OnQuitPressed(_appEventService);
    }

    #endregion

    private void OnLogoutPressed()
    {
        LogoutPopup();
    }

    private void OnUnregisterDevicePressed()
    {
        UnregisterDevicePopup();
    }

    /// <summary>
    /// Clearing the last joined room means no card from the newly chosen tenant offers to resume an
    /// old instance.
    /// </summary>
    private void OnTenantSelectedInDropdown(long index)
    {
        _localPlayerInfoService.SetLastJoinedRoomId(String.Empty);
        // Relies on _tenantIds being filled in the same order as the dropdown items by
        // AddTenantToDropdown.
        var selectedTenantId = _tenantIds[(int)index];
        _localPlayerSettingsService.SetString("SelectedTenantId", selectedTenantId);
    }

    private void OnAddWorkspacePressed()
    {
        AddSessionPressed?.Invoke();
    }

    private void OnEditSettingsPressed()
    {
        EditSettingsPressed?.Invoke();
    }

    private void OnJoinWithPinPressed()
    {
        JoinWithPinPressed?.Invoke();
    }

    /// <summary>
    /// async void, so every exception is caught inside and forwarded to OnError instead of escaping
    /// to the caller.
    /// </summary>
    public async void Refresh()
    {
        this.AssertNotNull(_usernameLabel);

        try
        {
            // Returning here exits before the flag reset at the end, which is intended: a running
            // refresh keeps its flag, and a logged-out check never set it.
            if (!_cloudAuthentication.IsLoggedIn || _refreshInProgress)
                return;

            _refreshInProgress = true;

            // Clearing before the awaits keeps stale tenants and cards from staying on screen
            // while new data loads.
            RemoveAllTenantDropdownOptions();
            RemoveAllCards();

            if (_localPlayerInfoService.TryGetName(out var username))
            {
                _usernameLabel.Text = username;
            }

            if (_cloudSettings.UseDeviceLoginFlow)
            {
                await UpdateOrganizationLabel(_cancellation.Token);
            }
            else
            {
                await PopulateTenantDropdown(_cancellation.Token);
            }

            await PopulateCards(_cancellation.Token);
        }
        catch (Exception ex)
        {
            OnError?.Invoke(ex);
        }

        // Reached after both success and a caught exception, so a failed refresh does not block
        // later ones.
        _refreshInProgress = false;
    }

    private async Task PopulateTenantDropdown(CancellationToken cancellationToken)
    {
        // Loads only the page returned by GetPage with its default arguments.
        var getTenantsResponse = await _cloudClient.Tenant.GetPage(cancellationToken: cancellationToken);

        // A response carrying a cloud error code becomes a CloudErrorCodeException so callers of
        // OnError can inspect the code; otherwise a plain Exception is thrown.
        if (getTenantsResponse.Succeeded == false)
        {
            if (getTenantsResponse.CloudErrorCode != null)
            {
                throw new CloudErrorCodeException(
                    getTenantsResponse.CloudErrorCode,
                    $"failed to get tenants: {getTenantsResponse.ErrorMessage}"
                );
            }

            throw new Exception($"failed to get tenants: {getTenantsResponse.ErrorMessage}");
        }

        if (getTenantsResponse.Data == null)
            throw new Exception("Unexpected response");

        var currentlySelectedTenant = _localPlayerSettingsService.HasKey("SelectedTenantId")
            ? _localPlayerSettingsService.GetString("SelectedTenantId")
            : null;

        //  Check that the currently selected tenant is even listed in the callback response.
        // If not, then we should fall back on selecting the first element.
        if (currentlySelectedTenant != null)
        {
            // Example: saved "t9" with tenants "t1" and "t2" logs a debug message and falls back
            // to null, so the first tenant becomes the default.
            if (getTenantsResponse.Data.Items.All(i => i.Id != currentlySelectedTenant))
            {
                Log.Write
                (
                    $"The saved tenant selection '{currentlySelectedTenant}' is not available. " +
                    "Using default instead...",
                    LogLevel.Debug,
                    LogContext.None,
                    true
                );

                currentlySelectedTenant = null;
            }
        }

        // Stores the first tenant as the selection; if the settings subscription calls Refresh
        // during this run, the in-progress flag makes it return. currentlySelectedTenant stays
        // null, so AddTenantToDropdown calls Select for no item in this pass.
        if (currentlySelectedTenant == null)
        {
            var firstTenantId = getTenantsResponse.Data.Items.FirstOrDefault()?.Id;

            if (firstTenantId != null)
            {
                _localPlayerSettingsService.SetString("SelectedTenantId", firstTenantId);
            }
        }

        // Cleared again right before rebuilding so the dropdown and _tenantIds start empty
        // together.
        RemoveAllTenantDropdownOptions();

        foreach (var tenant in getTenantsResponse.Data.Items)
        {
            AddTenantToDropdown(tenant, currentlySelectedTenant);
        }

        if (getTenantsResponse.Data.Items.Count == 0)
        {
            // The placeholder item gets no entry in _tenantIds.
            _tenantsDropdown?.AddItem("No Organizations...");
        }
    }

    private void RemoveAllTenantDropdownOptions()
    {
        _tenantIds.Clear();
        _tenantsDropdown?.Clear();
    }

    /// <summary>
    /// Used in the device login flow, where the organization comes from the registered device
    /// rather than a chosen tenant.
    /// </summary>
    private async Task UpdateOrganizationLabel(CancellationToken cancellationToken)
    {
        if (_cloudClient.Device == null)
            throw new NullReferenceException($"{nameof(_cloudClient.Device)} is null");

        CloudApiClientResponse<DeviceDetails> deviceDetailsResponse =
            await _cloudClient.Device.GetCurrentDeviceDetails(cancellationToken);

        if (!deviceDetailsResponse.Succeeded || deviceDetailsResponse.Data == null)
            throw new DeviceProfileException("Failed to get device profile");

        RemoveAllTenantDropdownOptions();
        // Keeps _tenantIds holding exactly the device's organization id.
        _tenantIds.Add(deviceDetailsResponse.Data.OrganizationId);

        _organizationLabel?.SetText(deviceDetailsResponse.Data.OrganizationName);
    }

    /// <summary>
    /// The item id and the selection index are the current _tenantIds count. Example: with two
    /// tenants already added, this tenant becomes item 2 and _tenantIds[2].
    /// </summary>
    private void AddTenantToDropdown(TenantResponse tenant, string currentSelectedTenant)
    {
        int index = _tenantIds.Count;

        _tenantIds.Add(tenant.Id);
        _tenantsDropdown?.AddItem(tenant.Name, index);

        if (tenant.Id == currentSelectedTenant)
        {
            _tenantsDropdown?.Select(index);
        }
    }

    /// <summary>
    /// Rebuilds the card list from the session service, offering to resume the previous room
    /// instance only on the card of the last joined container.
    /// </summary>
    private async Task PopulateCards(CancellationToken cancellationToken)
    {
        var cardsViewModel = await _sessionService.GetWorkspaceCardsData(cancellationToken);

        // Cleared after the await so cards added while the request was pending are not duplicated.
        RemoveAllCards();

        RoomInstanceResponse roomInstance = null;

        // Looks up the stored previous instance so its card can rejoin it instead of starting a
        // new one.
        if (_localPlayerInfoService.TryGetLastJoinedRoomId(out var previousRoomInstanceId))
        {
            roomInstance = await _sessionService.GetRoomInstanceById(previousRoomInstanceId, cancellationToken);
        }

        _localPlayerInfoService.TryGetLastJoinedRoomContainerId(out var lastContainerId);

        // Newest sessions first. Only a card whose container id equals the last joined container
        // id receives roomInstance; every other card gets null.
        foreach (WorkspaceCardViewModel data in cardsViewModel.OrderByDescending(d => d.CreatedAt))
        {
            AddCard(
                data.Title,
                data.PlayerCount,
                data.CreatedAt.ToShortDateString(),
                data.ScenarioName,
                data.CreatedByName,
                data.JoinCode,
                data.RoomContainerId,
                data.Language,
                lastContainerId == data.RoomContainerId ? roomInstance : null
            );
        }

        if (_quickStartMenuEnabled)
        {
            _totalActiveSessionLabel.Text = cardsViewModel.Count.ToString();
        }
    }

    /// <summary>
    /// Removes every card child except the _addSession node, which stays in the container.
    /// </summary>
    private void RemoveAllCards()
    {
        if (_cardContainer == null)
            throw new InvalidOperationException($"Trying to remove all cards, but {nameof(_cardContainer)} is null");

        // Walks backwards because removing a child shifts the indices of the ones after it.
        for (var i = _cardContainer.GetChildCount() - 1; i >= 0; i--)
        {
            Node child = _cardContainer.GetChild(i);
            if (child == _addSession) continue;

            _cardContainer.RemoveChild(child);
            // RemoveChild detaches the card right away, while QueueFree frees it at the end of the
            // frame.
            child.QueueFree();
        }
    }

    /// <summary>
    /// Instantiates a WorkspaceCard from the _card scene and hands it callbacks for joining and
    /// deleting that capture this card's container id and optional previous instance.
    /// </summary>
    private void AddCard(
        string title,
        int playerCount,
        string date,
        string scenarioName,
        string creatorName,
        string joinCode,
        string roomContainerId,
        string language,
        RoomInstanceResponse? roomInstance
    )
    {
        if (_card == null)
            throw new InvalidOperationException($"Trying to instantiate a card, but {nameof(_card)} is null");

        if (_cardContainer == null)
            throw new InvalidOperationException($"Trying to instantiate a card, but {nameof(_cardContainer)} is null");

        var card = _card.Instantiate<WorkspaceCard>();
        card.Populate
        (
            title,
            playerCount,
            date,
            scenarioName,
            creatorName,
            joinCode,
            () =>
            {
                // Clearing the spawn group only when joining a new instance; resuming the previous
                // instance leaves it untouched.
                if (roomInstance == null)
                {
                    //  If they rejoin the container/game that they left mid-way through, then this spawn point will
                    // be set.
                    _localPlayerInfoService.SetLastSpawnPointGroup("");
                }

                // roomInstance?.Id passes null for a fresh join and the previous instance id when
                // resuming.
                JoinSessionPressed?.Invoke(
                    roomContainerId,
                    roomInstance?.Id,
                    language,
                    title,
                    joinCode
                );
            },
            () =>
            {
                // Removes the card from the screen before raising DeleteSessionPressed, without
                // waiting for the delete to finish.
                _cardContainer.RemoveChild(card);
                card.QueueFree();

                DeleteSessionPressed?.Invoke(roomContainerId);
            },
            language
        );

        // Added after Populate, so the card's data is set when it enters the tree.
        _cardContainer.AddChild(card);
    }

    /// <summary>
    /// Shows a translated confirmation dialog; confirming runs Logout.
    /// </summary>
    private void LogoutPopup()
    {
        StringName confirmQuestion = TranslationServer.Translate("LOBBY_LOGOUT_1");
        StringName confirmMessage = TranslationServer.Translate("LOBBY_LOGOUT_2");
        DialogManagerSingleton.Instance?.ShowDialog(confirmQuestion, confirmMessage, Logout, null, false);
    }

    private void UnregisterDevicePopup()
    {
        StringName confirmQuestion = TranslationServer.Translate("LOBBY_UNREGISTER_DEVICE_1");
        StringName confirmMessage = TranslationServer.Translate("LOBBY_UNREGISTER_DEVICE_2");
        // Confirming this dialog also runs Logout.
        DialogManagerSingleton.Instance?.ShowDialog(confirmQuestion, confirmMessage, Logout, null, false);
    }

    /// <summary>
    /// async void; errors are written to the log as warnings and are not raised through OnError.
    /// </summary>
    private async void Logout()
    {
        try
        {
            var cloudAuth = AppServiceLocator.Get<ICloudAuthentication>();
            await cloudAuth.Logout(_cloudClient, _cancellation.Token);
        }
        catch (Exception ex)
        {
            Log.Write($"encountered an error while logging out: {ex}", LogLevel.Warning, LogContext.None, true);
        }
    }

    /// <summary>
    /// Applies the exported _quickStartMenuEnabled flag to the visibility of the two menus.
    /// </summary>
    public void UpdateQuickStartMenuState()
    {
        SetQuickStartMenuState(_quickStartMenuEnabled);
    }

    /// <summary>
    /// Delegates to UICreateWorkspace to create a session from the first scenario and join it.
    /// </summary>
    private void CreateSessionButtonPressed()
    {
        _uiCreateWorkspace.CreateAndJoinFirstScenario();
    }

    /// <summary>
    /// Leaves the quick start menu and shows the session selector.
    /// </summary>
    private void ActiveSessionButtonPressed()
    {
        SetQuickStartMenuState(false);
    }

    /// <summary>
    /// Exactly one of the two menus is visible: the quick start menu when enabled, the session
    /// selector otherwise.
    /// </summary>
    private void SetQuickStartMenuState(bool enabled)
    {
        _sessionSelectorMenu.SetVisible(!enabled);
        _quickStartMenu.SetVisible(enabled);
    }
}
