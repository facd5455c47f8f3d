/*
 * Shows the LAN workspaces a LAN service reports as a list of cards and passes button presses up
 * to its owner as C# events. Turning auto-refresh on starts a loop that rebuilds the list about
 * once a second until it is cancelled. Each rebuild removes every card except the add-session
 * node, then adds fresh cards newest first. Any error during a rebuild goes to OnError instead of
 * being thrown. Services are fetched in _Ready, and visibility changes are passed to the LAN
 * service while the control is in the tree.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.LAN;
using Syvelio.Settings.App;
using Syvelio.UI;
using Syvelio.Utilities;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Syvelio.Lobby;

public partial class UILanWorkspaceSelector : Control
{
    /// <summary>
    /// These must be set in the scene, because _Ready asserts that each exported reference is
    /// non-null.
    /// </summary>
    [ExportGroup("Header")]
    [Export] private Button _addWorkspace;
    [Export] private Button _quit;
    [Export] private Button _goBack;

    [ExportGroup("Cards")]
    [Export] private Node _cardContainer;
    /// <summary>
    /// This node sits inside _cardContainer and is the one child that RemoveAllCards keeps.
    /// </summary>
    [Export] private Node _addSession;
    [Export] private PackedScene _card;

    [ExportGroup("Footer")]
    [Export] private Button _singleplayerButton;

    /// <summary>
    /// sceneUid is filled from the card data's ScenarioPath, not from SceneName.
    /// </summary>
    public delegate void JoinSessionRequestedHandler(string creatorIp, string sceneUid);
    public event JoinSessionRequestedHandler JoinSessionPressed;
    public event System.Action AddSessionPressed;
    public event System.Action SingleplayerPressed;
    public event System.Action GoBackPressed;

    public delegate void ErrorHandler(System.Exception exception);
    public event ErrorHandler OnError;

    private IAppEventService _appEventService;
    private ILanService _lanService;
    private IPlatformSettings _platformSettings;
    private bool _isActive = false;
    /// <summary>
    /// This is non-null only while an auto-refresh loop is running, so it also stops a second loop
    /// from starting.
    /// </summary>
    private CancellationTokenSource _cts = null;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _addWorkspace);
        AssertionExceptionCustom.AssertNotNull(this, _quit);
        AssertionExceptionCustom.AssertNotNull(this, _goBack);
        AssertionExceptionCustom.AssertNotNull(this, _cardContainer);
        AssertionExceptionCustom.AssertNotNull(this, _card);
        AssertionExceptionCustom.AssertNotNull(this, _addSession);
        AssertionExceptionCustom.AssertNotNull(this, _singleplayerButton);

        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _lanService = AppServiceLocator.Get<ILanService>();
        _platformSettings = AppServiceLocator.Get<IPlatformSettings>();

        _addWorkspace.Pressed += OnAddWorkspacePressed;
        _quit.Pressed += OnQuitPressed;
        _goBack.Pressed += OnGoBackPressed;

        // With offline mode off, the button is hidden and never subscribed, so SingleplayerPressed
        // cannot fire.
        if (_platformSettings.EnableOfflineMode)
        {
            _singleplayerButton.Pressed += OnSingleplayerPressed;
        }
        else
        {
            _singleplayerButton.Visible = false;
        }
    }

    private void OnSingleplayerPressed()
    {
        SingleplayerPressed?.Invoke();
    }

    public override void _EnterTree()
    {
        base.VisibilityChanged += OnVisibilityChanged;
    }

    public override void _ExitTree()
    {
        base.VisibilityChanged -= OnVisibilityChanged;
    }

    private void OnVisibilityChanged()
    {
        // The LAN service gets the new value of Visible each time it changes.
        _lanService.OnLanSelectorVisibilityChange(Visible);
    }

    private void OnQuitPressed()
    {
        UIDialogUtils.OnQuitPressed(_appEventService);
    }

    private void OnGoBackPressed()
    {
        GoBackPressed?.Invoke();
    }

    private void OnAddWorkspacePressed()
    {
        AddSessionPressed?.Invoke();
    }

    #region Workspace Population

    /// <summary>
    /// Enabling twice still gives one loop, because a new source is made only when none exists.
    /// Disabling cancels and disposes the source, and the loop then ends.
    /// </summary>
    public void EnableAutoRefresh(bool enable)
    {
        _isActive = enable;
        if (_isActive)
        {
            if (_cts == null)
            {
                _cts = new CancellationTokenSource();
                // The task is not awaited, so this method returns at once while the loop keeps
                // running.
                AutoRefresh(_cts.Token);
            }
            return;
        }
        else
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
        }
    }

    private async Task AutoRefresh(CancellationToken ctsToken)
    {
        // The token is checked only here, so a cancel that arrives during the wait still lets one
        // more Refresh run before the loop exits.
        while (!ctsToken.IsCancellationRequested)
        {
            try
            {
                await AsyncUtils.WaitForSeconds(this, 1f);
                Refresh();
            }
            catch (TaskCanceledException)
            {
                // End this thing on TaskCancelled Exceptions :)
                break;
            }
        }
    }

    /// <summary>
    /// A failure in either step is reported through OnError, so the auto-refresh loop keeps running
    /// after an error.
    /// </summary>
    public void Refresh()
    {
        try
        {
            RemoveAllCards();
            PopulateCards();
        }
        catch (System.Exception exception)
        {
            OnError?.Invoke(exception);
        }
    }

    private void PopulateCards()
    {
        // The data is read before the old cards are removed, so an exception here leaves the
        // current cards shown.
        var cards = _lanService.GetLanWorkspaceCardsData();
        RemoveAllCards();
        // The newest cards come first: a card created on day 3 is listed above one from day 1.
        foreach (var card in cards.OrderByDescending(d => d.CreatedAt))
        {
            AddCard(
                title: card.Title,
                playerCount: card.PlayerCount,
                date: card.CreatedAt.ToShortDateString(),
                creatorIp: card.CreatedByIp,
                sceneName: card.SceneName,
                sceneUid: card.ScenarioPath
            );
        }
    }

    private void RemoveAllCards()
    {
        if (_cardContainer == null)
        {
            throw new System.InvalidOperationException("Trying to remove all cards, but _cardContainer is null");
        }

        // The loop counts down because removing a child shifts the ones after it. RemoveChild
        // detaches each card at once, so new cards are not mixed with cards still waiting to be
        // freed.
        for (int i = _cardContainer.GetChildCount() - 1; i >= 0; i--)
        {
            var child = _cardContainer.GetChild(i);
            if (child != _addSession)
            {
                _cardContainer.RemoveChild(child);
                child.QueueFree();
            }
        }
    }

    private void AddCard(string title, int playerCount, string date, string creatorIp, string sceneName, string sceneUid)
    {
        if (_card == null)
        {
            throw new System.InvalidOperationException("Trying to instantiate a card, but _card is null");
        }

        if (_cardContainer == null)
        {
            throw new System.InvalidOperationException("Trying to instantiate a card, but _cardContainer is null");
        }

        var newCard = _card.Instantiate<LanWorkspaceCard>();
        // The callback captures this card's creatorIp and sceneUid, so pressing the card reports
        // its own session.
        newCard.Populate(title, playerCount, date, creatorIp, sceneName, () =>
        {
            JoinSessionPressed?.Invoke(creatorIp, sceneUid);
        });
        _cardContainer.AddChild(newCard);
    }

    #endregion
}
