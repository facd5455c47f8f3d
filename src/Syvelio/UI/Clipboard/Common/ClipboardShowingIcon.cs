using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Player.Common;

namespace Syvelio.UI.Clipboard.Common;

/// <summary>
/// A node that visually indicates whether a player is currently showing a clipboard in 3d space.
/// </summary>
public partial class ClipboardShowingIcon : Node3D
{
    [Export] private RemotePlayer _remotePlayer;
    
    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _remotePlayer);
        // The RemotePlayer event drives visibility directly, so the icon shows only while that
        // player holds the clipboard.
        _remotePlayer.OnIsShowingClipboardChanged += SetVisible;
    }

    public override void _ExitTree()
    {
        AssertionExceptionCustom.AssertNotNull(this, _remotePlayer);
        // Unsubscribing here keeps the player from calling into a freed node.
        _remotePlayer.OnIsShowingClipboardChanged -= SetVisible;
    }
}
