/*
 * Godot panel that shows one workspace's details and forwards its two buttons to callbacks
 * supplied by the caller. The scene must assign the exported controls. _Ready wires the buttons,
 * and Populate fills the labels, flag and handlers, in either order. Delete goes through a
 * confirmation dialog before the caller's handler runs.
 */
namespace Syvelio.Lobby;

using Godot;
using Syvelio.Foundation.Debug;
using System;
using System.Collections.Generic;

public partial class WorkspaceCard : PanelContainer
{
    [Export] private Label? _title;
    [Export] private Label? _playerCount;
    [Export] private Label? _date;
    [Export] private Label? _scenarioName;
    [Export] private Label? _creator;
    [Export] private Label? _joinCode;
    [Export] private Button? _join;
    [Export] private Button? _delete;
    [Export] private TextureRect? _languageIcon;
    /// <summary>
    /// Flag textures are loaded when each card is constructed and keyed by language code. "pt" and
    /// "pt_BR" are separate keys, so a regional code gets a flag only when that exact code is
    /// listed.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, Texture2D> _flags = new()
    {
        { "en", GD.Load<Texture2D>("res://addons/Syvelio/UI/Graphics/Flags/uk-on.svg") },
        { "de", GD.Load<Texture2D>("res://addons/Syvelio/UI/Graphics/Flags/DE-on.svg") },
        { "da", GD.Load<Texture2D>("res://addons/Syvelio/UI/Graphics/Flags/DK-on.svg") },
        { "fr", GD.Load<Texture2D>("res://addons/Syvelio/UI/Graphics/Flags/FR-on.png") },
        { "jp", GD.Load<Texture2D>("res://addons/Syvelio/UI/Graphics/Flags/JP-off.svg") },
        { "pt", GD.Load<Texture2D>("res://addons/Syvelio/UI/Graphics/Flags/PT.png") },
        { "pt_BR", GD.Load<Texture2D>("res://addons/Syvelio/UI/Graphics/Flags/BR.png") }
    };

    /// <summary>
    /// Populate stores these, and the button handlers read them. A press before Populate, or with a
    /// null handler, does nothing.
    /// </summary>
    private Action? _joinHandler;
    private Action? _deleteHandler;


    #region Godot
    public override void _Ready()
    {
        // Only the two buttons are checked here because _Ready needs them for subscribing. The
        // labels and icon are checked in Populate, where they are first used.
        AssertionExceptionCustom.AssertNotNull(this, _join);
        AssertionExceptionCustom.AssertNotNull(this, _delete);

        _join.Pressed += OnJoinPressed;
        _delete.Pressed += OnDeletePressed;
    }
    #endregion


    #region Public Methods
    public void Populate(string title, int playerCount, string date, string scenarioName, string creatorName, string joinCode, Action? joinHandler, Action? deleteHandler, string language)
    {
        AssertionExceptionCustom.AssertNotNull(this, _title);
        AssertionExceptionCustom.AssertNotNull(this, _playerCount);
        AssertionExceptionCustom.AssertNotNull(this, _date);
        AssertionExceptionCustom.AssertNotNull(this, _scenarioName);
        AssertionExceptionCustom.AssertNotNull(this, _creator);
        AssertionExceptionCustom.AssertNotNull(this, _joinCode);
        AssertionExceptionCustom.AssertNotNull(this, _languageIcon);

        _title.Text = title;
        // The count is shown against the fixed session maximum: 3 players with a maximum of 8
        // reads "3 of 8".
        _playerCount.Text = $"{playerCount} of {Foundation.Constants.MaxPlayersPerSession}";
        _date.Text = date;
        _scenarioName.Text = scenarioName;
        _creator.Text = creatorName;
        _joinCode.Text = joinCode;
        _joinHandler = joinHandler;
        _deleteHandler = deleteHandler;
        
        // An unlisted language leaves the icon unchanged, so a card repopulated with an unknown
        // code keeps its previous flag.
        if (_flags.TryGetValue(language, out var flag))
        {
            _languageIcon.Texture = flag;
        }
    }
    #endregion


    #region Private Methods
    private void OnJoinPressed()
    {
        _joinHandler?.Invoke();
    }

    private void OnDeletePressed()
    {
        DeleteWorkspaceCard();
    }

    private void DeleteWorkspaceCard()
    {
        // Pressing delete only opens the confirmation dialog. The stored delete handler runs
        // inside the dialog's callback. If no dialog manager instance exists, the press has no
        // effect.
        string title = TranslationServer.Translate("LOBBY_SESSION_3");
        string body = TranslationServer.Translate("LOBBY_SESSION_4");
        DialogManagerSingleton.Instance?.ShowDialog(title, body, () =>
        {
            _deleteHandler?.Invoke();
        }, null, false);
    }
    #endregion
}
