using System.Collections.Generic;
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;
using Syvelio.UI.NameTag;
using TordaTix;

namespace Syvelio.Player.Common;

/// <summary>
/// RemotePlayer is a base class that represents a player that is not controlled by the local user.
/// It is used to synchronize the state of other players in a multiplayer game.
/// Platform specific implementations should inherit from this class and implement the platform specific logic.
/// </summary>
public abstract partial class RemotePlayer : Node3D, ISynchronizable
{
    protected ILocalPlayerService LocalPlayerService;
    private IRemotePlayerService _remotePlayerService;
    
    [Export] private UINameTag3D _nameTag;
    [Export] private RemotePlayerSpeaker _playerSpeaker;

    private bool _isShowingClipboard;

    public string UserId { get; private set; }
    public string PlayerName { get; private set; }
    public string RoomName { get; private set; }
    
    public bool IsShowingClipboard
    {
        get => _isShowingClipboard;
        set
        {
            // Signal fires only on a real change, so repeated writes of the same value from
            // synchronisation do not re-notify listeners.
            var oldValue = _isShowingClipboard;
            _isShowingClipboard = value;
            if (_isShowingClipboard != oldValue)
            {
                EmitSignalOnIsShowingClipboardChanged(_isShowingClipboard);
            }
        }
    }
    
    [Signal]
    public delegate void OnIsShowingClipboardChangedEventHandler(bool isShowing);

    public override void _EnterTree()
    {
        // Services are looked up on entering the tree, before _Ready, so registration happens as
        // soon as the node is in the scene.
        LocalPlayerService = AppServiceLocator.Get<ILocalPlayerService>();
        _remotePlayerService = AppServiceLocator.Get<IRemotePlayerService>();
        // Registration is paired with removal in _ExitTree; re-entering the tree adds the player
        // again and raises the added event again.
        _remotePlayerService.Add(this);
    }

    public override void _ExitTree()
    {
        _remotePlayerService.Remove(this);
    }

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _nameTag);
        AssertionExceptionCustom.AssertNotNull(this, _playerSpeaker);

        // The synchronizer is built from GetSynchronizableProperties, so a property only
        // replicates if it is yielded there.
        SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());

        _nameTag.SetRemotePlayerSpeaker(_playerSpeaker);

        // Without a multiplayer peer neither branch runs: the mesh stays visible and no local
        // properties are connected or matched.
        if (Multiplayer.HasMultiplayerPeer())
        {
            // On the authority peer this node mirrors the local user, so its mesh is hidden and
            // its state is driven from the local player.
            if (IsMultiplayerAuthority())
            {
                // Hide the remote player mesh, that the local user sees.
                Visible = false;
                // Need to connect to the local player properties to synchronize them.
                ConnectLocalPlayerProperties();
            }
        }
    }

    /// <summary>
    /// This method is called every frame.
    /// </summary>
    /// <param name="delta">The delta time/elapsed time since the last frame </param>
    public override void _Process(double delta)
    {
        if (Multiplayer.HasMultiplayerPeer())
        {
            if (IsMultiplayerAuthority())
            {
                // Match the state of the local player with the remote player.
                MatchLocalPlayerProperties();
            }
        }
    }

    public void Setup(string name, string userId, string roomName)
    {
        // Setup may run before _Ready, so the name tag is checked here as well.
        AssertionExceptionCustom.AssertNotNull(this, _nameTag);

        _nameTag.SetNameOnNameTag(name);
        PlayerName = name;
        UserId = userId;
        RoomName = roomName;
    }

    public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        // Clipboard visibility is the only property replicated here, with false as its initial
        // value.
        yield return new SynchronizableProperty(nameof(IsShowingClipboard), false, this);
    }
    
    /// <summary>
    /// This method is used to match the state of the local player with the remote player.
    /// The remote player mesh need to represent the state of the local player.
    /// Implement this method to synchronize the state of the local player with the remote player.
    /// </summary>
    protected abstract void MatchLocalPlayerProperties();
    
    /// <summary>
    /// This method is used to connect the player specific properties to the local player properties.
    /// Each implementation should connect the properties otherwise the local player cannot synchronize them.
    /// </summary>
    protected abstract void ConnectLocalPlayerProperties();

    /// <summary>
    /// This method should return the head of the remote player.
    /// </summary>
    public abstract Node3D GetHead();
    
}
