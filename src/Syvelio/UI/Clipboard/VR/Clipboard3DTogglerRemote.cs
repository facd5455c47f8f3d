using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.Common;

namespace Syvelio.UI.Clipboard.VR;

public partial class Clipboard3DTogglerRemote : Node
{
    [Export] private RemotePlayer _remotePlayer;
    
    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _remotePlayer);

        ILocalPlayerService localPlayerProvider = AppServiceLocator.Get<ILocalPlayerService>();
        
        // only if RPC enabled
        if (Multiplayer.HasMultiplayerPeer() && IsMultiplayerAuthority() && localPlayerProvider.LocalPlayerSyncDataSource != null)
        {
            // pass on the remote player to the clipboard. It is being passed on from the RemotePlayerController
            // but the clipboard doesn't have a reference upwards to the player, which it needs.
            localPlayerProvider.LocalPlayerSyncDataSource.GetParent().GetNode<Clipboard3DTogglerLocal>("Clipboard3DTogglerLocal").SetRemotePlayer(_remotePlayer);
        }
    }
}
