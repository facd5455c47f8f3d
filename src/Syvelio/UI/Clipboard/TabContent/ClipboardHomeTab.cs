/*
 * Shows the local player's name and, for online sessions, the scenario name, room title and join
 * code. The labels are filled once on ready and again whenever the local player joins a session.
 * The subscription is removed on exit, guarded in case _Ready never set the service.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Session;

namespace Syvelio.UI.Clipboard.TabContent;

/// <summary>
/// タブに表示するコンテンツの仮の実装
/// 任意のコンテンツを作成する場合は、IClipboardTabContentを実装したクラスを作成し、ClipboardTabConfigに設定します
/// </summary>
public partial class ClipboardHomeTab : Node
{
    [Export]
    private RichTextLabel _nameLabel;
    [Export]
    private RichTextLabel _sessionNameLabel;
    [Export]
    private RichTextLabel _scenarioNameLabel;
    [Export]
    private RichTextLabel _joinCodeLabel;

    private ILocalPlayerInfoService _localPlayerInfoService;
    private ISessionService _sessionService;

    public override void _Ready()
    {
        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        _sessionService = AppServiceLocator.Get<ISessionService>();
        // Subscribing before the first fill means later joins also refresh the labels.
        _localPlayerInfoService.OnLocalPlayerJoinSession += LocalPlayerInfoServiceOnLocalPlayerJoinSession;
        SetupLabels();
    }

    public override void _ExitTree()
    {
        if(_localPlayerInfoService != null)
            _localPlayerInfoService.OnLocalPlayerJoinSession -= LocalPlayerInfoServiceOnLocalPlayerJoinSession;
    }

    private void LocalPlayerInfoServiceOnLocalPlayerJoinSession(SessionMode sessionmode)
    {
        SetupLabels();
    }

    private void SetupLabels()
    {
        // Every label and service is asserted before any label is written, so a missing reference
        // fails here rather than partway through.
        AssertionExceptionCustom.AssertNotNull(this, _nameLabel);
        AssertionExceptionCustom.AssertNotNull(this, _sessionNameLabel);
        AssertionExceptionCustom.AssertNotNull(this, _scenarioNameLabel);
        AssertionExceptionCustom.AssertNotNull(this, _joinCodeLabel);
        AssertionExceptionCustom.AssertNotNull(this, _localPlayerInfoService);
        AssertionExceptionCustom.AssertNotNull(this, _sessionService);

        // If no name is available, the name label keeps its previous text.
        if (_localPlayerInfoService.TryGetName(out string name))
        {
            _nameLabel.Text = name;
        }

        // For any non-online mode, the three session labels are left unchanged rather than
        // cleared.
        if (_localPlayerInfoService.GetSessionMode() is SessionModeOnline sessionModeOnline)
        {
            _scenarioNameLabel.Text = sessionModeOnline.Scenario.ScenarioName;
            _sessionNameLabel.Text = sessionModeOnline.RoomTitle;
            _joinCodeLabel.Text = sessionModeOnline.JoinCode;
        }
    }
}
