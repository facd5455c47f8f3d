/*
 * On press, shows a dialog with the translated return message and, on confirm, asks the app event
 * service to reset to the start. ConnectButton must run before any press, because it stores the
 * dialog manager and service the handler uses.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Lobby;
using Syvelio.UI.Menu;

namespace Syvelio.UI.Menu.UIWristMenuItems;

public partial class ReloadButton : UIWristButton
{
    private IAppEventService _appEventService;
    private DialogManager _dialogManager;

    public override void ConnectButton(UIWristMenu.WristType wristType, DialogManager dialogManager, IAppEventService appEventService)
    {
        _dialogManager = dialogManager;
        _appEventService = appEventService;
        Pressed += OnResetToStart;
    }

    private void OnResetToStart()
    {
        var resetMsg = (string)TranslationServer.Translate("MENU_RETURN_POPUP");
        _dialogManager.ShowDialog(resetMsg, "", () => _appEventService.ResetToStart());
    }
}
