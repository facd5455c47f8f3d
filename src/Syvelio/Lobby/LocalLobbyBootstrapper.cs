/*
 * Picks the desktop or XR lobby scene from the platform info, instantiates it, hooks the caller's
 * join and singleplayer handlers to its events, and adds it as a child of this node before
 * returning it. Both scenes must be assigned in the editor, and a platform that is neither desktop
 * nor XR throws.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;

namespace Syvelio.Lobby
{
    public partial class LocalLobbyBootstrapper : Node
    {
        [Export]
        private PackedScene _pcLobby;
        [Export]
        private PackedScene _vrLobby;

        public Lobby SpawnAndInitialize(IPlatformInfo platformInfo, JoinSessionRequestedEventHandler joinSession, UICreateSingleplayerSession.CreatePressedHandler startSingleplayerSession)
        {
            var lobby = InstantiateLobbyScene(platformInfo);

            lobby.JoinSessionRequested += joinSession;
            lobby.StartSingleplayerSessionRequested += startSingleplayerSession;

            AddChild(lobby);

            return lobby;
        }

        private Lobby InstantiateLobbyScene(IPlatformInfo platformInfo)
        {
            AssertionExceptionCustom.AssertNotNull(this, _pcLobby);
            AssertionExceptionCustom.AssertNotNull(this, _vrLobby);

            // Desktop is checked first, so a platform reporting both desktop and XR gets the PC
            // lobby.
            if (platformInfo.IsDesktopDevice)
                return _pcLobby.Instantiate<Lobby>();
            else if (platformInfo.IsXrDevice)
                return _vrLobby.Instantiate<Lobby>();
            else
                throw new System.InvalidOperationException("Unable to spawn lobby scene for this platform.");
        }
    }
}
