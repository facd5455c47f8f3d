/*
 * Wrist-menu button that asks for confirmation in a dialog and, on confirm, quits the app through
 * the app event service.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Lobby;
using static Syvelio.UI.Menu.UIWristMenu;
using Syvelio.UI.Menu.UIWristMenuItems;
using System.Diagnostics.CodeAnalysis;

namespace VALLANOR.VALLANOR;

public partial class QuitAppButton : UIWristButton
{
    private IAppEventService _appEventService;
    private DialogManager _dialogManager;

    public override void ConnectButton(WristType wristType, DialogManager dialogManager, IAppEventService appEventService)
    {
        _dialogManager = dialogManager;
        this._appEventService = appEventService;
        // ConnectButton must run before any press, since the handler uses both stored references;
        // calling it again adds a second handler.
        this.Pressed += ExitToLobbyPopup;
    }

    private void ExitToLobbyPopup()
    {
        _dialogManager.ShowDialog(TranslationServer.Translate("QUIT_APP_MESSAGE"), "", () =>
        {
            _appEventService.QuitApp();
        });
    }
}
