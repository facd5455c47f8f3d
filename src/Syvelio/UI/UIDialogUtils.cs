/*
 * Static helpers that open translated dialogs through the dialog manager singleton. When no
 * instance exists, no dialog is shown.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Lobby;

namespace Syvelio.UI
{
    public static class UIDialogUtils
    {
        public static void OnQuitPressed(IAppEventService appEventService)
        {
            var title = TranslationServer.Translate("QUIT_APP_TITLE");
            var message = TranslationServer.Translate("QUIT_APP_MESSAGE");
            // Confirming the dialog calls the service's QuitApp, and no second callback is passed.
            Syvelio.Lobby.DialogManagerSingleton.Instance?.ShowDialog(title, message, appEventService.QuitApp, null, false);
        }

        public static void OnUsernameChangeIfLmsServiceIsInvalid()
        {
            var title = TranslationServer.Translate("USERNAME_CHANGE_IF_LMS_SERVICE_IS_INVALID_HEADER");
            var message = TranslationServer.Translate("USERNAME_CHANGE_IF_LMS_SERVICE_IS_INVALID_MESSAGE");
            // Both callbacks are null, so this dialog only shows the message and triggers no
            // action.
            Syvelio.Lobby.DialogManagerSingleton.Instance?.ShowDialog(title, message, null, null, true);
        }
    }
}
