/*
 * Builds the PC clipboard panel. On ready it fetches the player-info and clipboard services and
 * creates one tab per configured tab. It then hands those tabs to a ClipboardController and
 * initializes that controller before the navigation controller. The name label is refreshed on
 * every session join, and that subscription is removed on exit. If a time label exists, its scene
 * text becomes a format string that a repeating timer applies to the current time every half
 * second.
 */
using System;
using System.Collections.Generic;
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.UI.Clipboard.Common;
using Syvelio.Foundation;

namespace Syvelio.UI.Clipboard.PC;

/// <summary>
/// クリップボードの2D実装です
/// </summary>
public partial class Clipboard2D : ClipboardContent2D, IClipboardContent
{
    public ClipboardController Controller { get; private set; }

#pragma warning disable CS0169 // _tabsの警告
    /// <summary>
    /// InitializeTabs replaces this array only when the prefab, parent and service are all set;
    /// otherwise the inspector-assigned tabs reach the controller.
    /// </summary>
    [Export] private ClipboardTab2D[] _tabs = Array.Empty<ClipboardTab2D>();
#pragma warning restore CS0169 
    [Export] private PackedScene _tabPrefab;
    [Export] private Control _tabParent;
    [Export] private RichTextLabel _timeLabel;
    [Export] private Label _nameLabel;
    [Export] private float _animationTime = 0.2f;
    [Export] private Tween.TransitionType _transitionType = Tween.TransitionType.Cubic;
    [Export] private ClipboardNavigationController2D _navigationController;

    private ILocalPlayerInfoService _localPlayerInfoService;
    private IClipboardService _clipboardService;
    private string _timeFormat;

    public override void _Ready()
    {
        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        _clipboardService = AppServiceLocator.Get<IClipboardService>();
        
        // Tabs must exist before the controller is built, because the controller receives the
        // _tabs array at construction.
        InitializeTabs();
        Controller = new ClipboardController(this, _tabs, this, _navigationController, _animationTime, _transitionType);
        Controller.Initialize();
        _navigationController.Initialize();
        _localPlayerInfoService.OnLocalPlayerJoinSession += LocalPlayerInfoServiceOnLocalPlayerJoinSession;
        SetupNameLabel();
        
        // 時刻情報を更新
        if (_timeLabel != null)
        {
            // The scene text is captured once as the format, before the first tick overwrites it.
            _timeFormat = _timeLabel.Text;
            var timer = new Godot.Timer
            {
                WaitTime = 0.5f,
                OneShot = false,
                Autostart = true
            };
            timer.Timeout += () =>
            {
                // The format is translated on every tick, so the current locale applies; a format
                // of "HH:mm" would show "14:05".
                _timeLabel.Text = DateTime.Now.ToString(Tr(_timeFormat));
            };
            // With Autostart, the timer starts on entering the tree, and the first update comes
            // 0.5 s later, so the raw format shows until then.
            AddChild(timer);
        }
    }
    private void LocalPlayerInfoServiceOnLocalPlayerJoinSession(SessionMode sessionmode)
    {
        SetupNameLabel();
    }
    private void SetupNameLabel()
    {
        // When no name is available, the label keeps its current text.
        if (_nameLabel != null && _localPlayerInfoService != null
                && _localPlayerInfoService.TryGetName(out string playerName))
        {
            _nameLabel.Text = playerName;
        }
    }

    public override void _ExitTree()
    {
        if (_localPlayerInfoService != null)
            _localPlayerInfoService.OnLocalPlayerJoinSession -= LocalPlayerInfoServiceOnLocalPlayerJoinSession;
    }

    /// <summary>
    /// Tab(からClipboardを開く際のタブ)を、IClipboardServiceから取得したタブ設定を基に初期化します。
    /// </summary>
    private void InitializeTabs()
    {
        // If any piece is missing, nothing is built and _tabs stays as exported.
        if (_tabPrefab == null || _tabParent == null || _clipboardService == null)
            return;

        List<ClipboardTab2D> tabList = new List<ClipboardTab2D>();

        foreach (ClipboardTabConfig tabConfig in _clipboardService.GetTabConfigs())
        {
            var instance = _tabPrefab.Instantiate<ClipboardTab2D>();
            instance.Text = tabConfig.TabName;
            instance.TabContent = tabConfig.TabContent;    // ClipboardTabにタブのコンテンツを設定
            instance.TabType = tabConfig.TabType;
            // A null icon leaves the prefab's own icon in place.
            if (tabConfig.Icon != null)
            {
                instance.Icon = tabConfig.Icon;
            }
            _tabParent.AddChild(instance);
            tabList.Add(instance);
        }
        _tabs = tabList.ToArray();
    }
}
