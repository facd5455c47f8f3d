/*
 * Creates, shows and hides a VR clipboard for the local player. The first toggle asks the server
 * by RPC to spawn the clipboard through the MultiplayerSpawner. The spawn function builds the
 * clipboard on each peer that runs it and records the owner's peer id. The Spawned handler then
 * lets only the owner's peer put it into the chosen hand's interactor, and other peers hide it.
 * Later toggles reuse the same instance, either moving and showing it or releasing and hiding it.
 * Teleports and session ends release the carry and hide it.
 */
using System;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Interaction.Interactors;
using Syvelio.Player.Common;
using Syvelio.Session;
using Syvelio.UI.Clipboard.Map;

namespace Syvelio.UI.Clipboard.VR;

/// <summary>
/// クリップボードの表示・非表示を切り替えるコンポーネント。
/// 
/// 設計方針:
/// - クリップボードインスタンスは使い回し, 表示/非表示で制御する
/// - 左右2つのVrDirectRemoteInteractor (CarryRequestで制御) で操作する
/// </summary>
public partial class Clipboard3DToggler : Node
{
    [Export] private RemotePlayer _remotePlayer = null!;
    [Export] private VrDirectRemoteInteractor _interactorLeft = null!;
    [Export] private VrDirectRemoteInteractor _interactorRight = null!;
    [Export] private MultiplayerSpawner _multiplayerSpawner = null!;
    [Export] private PackedScene _clipboardScene = null!;

    public PackedScene ClipboardScene => _clipboardScene;

    /// <summary>
    /// Set only in SpawnClipboard, so it stays null until a spawn reaches this peer; while null,
    /// Toggle sends a spawn request instead of showing or hiding.
    /// </summary>
    private ClipboardGrabbable? _instantiatedClipboard;
    /// <summary>
    /// The peer id passed in the spawn parameters; OnClipboardSpawned compares it with the local id
    /// to decide whether to carry or hide.
    /// </summary>
    private int _clipboardOwnerId;
    /// <summary>
    /// The hand from the latest Toggle; it is reused when the spawn arrives later and when a
    /// teleport releases the carry.
    /// </summary>
    private bool _isLeft;
    private IMapService _mapService = null!;

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _remotePlayer);
        AssertionExceptionCustom.AssertNotNull(this, _multiplayerSpawner);
        AssertionExceptionCustom.AssertNotNull(this, _clipboardScene);
        AssertionExceptionCustom.AssertNotNull(this, _interactorLeft);
        AssertionExceptionCustom.AssertNotNull(this, _interactorRight);

        var localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();

        // Peer 1, the server, gets authority over the spawner and its children, so Spawn is called
        // on the server side.
        _multiplayerSpawner.SetMultiplayerAuthority(1, true);
        // Assigned on every instance, because each peer that replicates a spawn needs the same
        // function to rebuild the node from its parameters.
        _multiplayerSpawner.SpawnFunction = Callable.From<Godot.Collections.Array, Node3D>(SpawnClipboard);
        _multiplayerSpawner.Spawned += OnClipboardSpawned;

        // The registration and event hooks below run only on the instance the local peer controls,
        // and only when a local player data source exists.
        if (!Multiplayer.HasMultiplayerPeer() || !IsMultiplayerAuthority() || localPlayerService.LocalPlayerSyncDataSource is null)
        {
            return;
        }

        // Registers this toggler with the trigger node that is a sibling of the local player's
        // sync data source.
        localPlayerService.LocalPlayerSyncDataSource.GetParent().GetNode<Clipboard3DTogglerTrigger>(nameof(Clipboard3DTogglerTrigger)).SetClipboard3DToggler(this);

        _mapService = AppServiceLocator.Get<IMapService>();
        _mapService.OnBeforeTeleported += OnBeforeTeleportedOrDisconnected;
        AppServiceLocator.Get<IAppEventService>().OnSessionEnded += _ => OnBeforeTeleportedOrDisconnected();
    }

    private Node3D SpawnClipboard(Godot.Collections.Array spawnParams)
    {
        // The order must match the array built in SpawnClipboardOnServer: camera position, target
        // position, owner peer id.
        var cameraPosition = spawnParams[0].AsVector3();
        var targetPosition = spawnParams[1].AsVector3();
        var uniqueId = spawnParams[2].AsInt32();

        if (_clipboardScene is null)
        {
            throw new NullReferenceException($"{nameof(_clipboardScene)} is not found.");
        }

        var node = _clipboardScene.Instantiate();
        if (node is not ClipboardGrabbable clipboardGrabbable)
        {
            return null!;
        }

        clipboardGrabbable.Name = $"(Spawned) {clipboardGrabbable.Name}";
        clipboardGrabbable.GlobalTransform = GetSpawnTransform(cameraPosition, targetPosition);
        // Stored on each peer that runs the spawn, so the Spawned handler on that peer can compare
        // it with its own id.
        _clipboardOwnerId = uniqueId;
        _instantiatedClipboard = clipboardGrabbable;

        return clipboardGrabbable;
    }

    /// <summary>
    /// クリップボードがスポーンされた際の処理
    /// </summary>
    private void OnClipboardSpawned(Node node)
    {
        if (node is not ClipboardGrabbable clipboardGrabbable)
        {
            return;
        }

        if (Multiplayer.HasMultiplayerPeer())
        {
            // 自分の所有物ならクリップボードを持ち、VrDirectRemoteInteractorに渡す
            if (Multiplayer.GetUniqueId() == _clipboardOwnerId)
            {
                clipboardGrabbable.Enter();
                RequestCarryClipboard(_isLeft);
            }
            else
            {
                // 他人の場合はクリップボードを非表示にする
                clipboardGrabbable.HideClipboard();
            }
        }
    }

    /// <summary>
    /// サーバーにクリップボードをスポーンしてもらうRPC
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
    private void SpawnClipboardOnServer(Vector3 cameraPosition, Vector3 targetPosition, int uniqueId)
    {
        // CallLocal also runs the RPC on the caller, so this check keeps the Spawn call on the
        // server.
        if (!Multiplayer.IsServer())
        {
            return;
        }

        AssertionExceptionCustom.AssertNotNull(this, _multiplayerSpawner);
        _multiplayerSpawner.Spawn(new Godot.Collections.Array { cameraPosition, targetPosition, uniqueId });
    }

    public void Toggle(Vector3 cameraPosition, Vector3 targetPosition, bool isLeft)
    {
        AssertionExceptionCustom.AssertNotNull(this, _remotePlayer);

        if (!Multiplayer.HasMultiplayerPeer() || !IsMultiplayerAuthority())
        {
            return;
        }

        // Kept in a field because a new clipboard arrives only after this call returns.
        _isLeft = isLeft;

        // There are three states: no instance yet, so request a spawn; hidden, so move, show and
        // carry it; visible, so release and hide it.
        if (_instantiatedClipboard is null)
        {
            var uniqueId = Multiplayer.GetUniqueId();
            RpcId(MultiplayerPeer.TargetPeerServer, MethodName.SpawnClipboardOnServer, cameraPosition, targetPosition, uniqueId);
            // Raised right away, although the clipboard appears only when the server's spawn
            // replicates back.
            _remotePlayer.IsShowingClipboard = true;
        }
        else if (_instantiatedClipboard.Visible == false)
        {
            _instantiatedClipboard.GlobalTransform = GetSpawnTransform(cameraPosition, targetPosition);
            _instantiatedClipboard.SetClipboardVisible(true);
            _instantiatedClipboard.Enter();
            RequestCarryClipboard(_isLeft);
            _remotePlayer.IsShowingClipboard = true;
        }
        else
        {
            // Hiding waits for Exit's callback; setting Visible to false there is what sends the
            // next Toggle into the show branch.
            _instantiatedClipboard.Exit(() =>
            {
                _instantiatedClipboard.SetClipboardVisible(false);
                _instantiatedClipboard.Visible = false;
            });
            _remotePlayer.IsShowingClipboard = false;
        }
    }

    /// <summary>
    /// クリップボードをキャリーするリクエストを送る
    /// </summary>
    public void RequestCarryClipboard(bool isLeft)
    {
        if (!IsInstanceValid(_instantiatedClipboard))
        {
            return;
        }

        // A true isLeft picks the left interactor; the request is made by setting the clipboard's
        // node path.
        var interactor = isLeft ? _interactorLeft : _interactorRight;
        interactor.CarryRequest = _instantiatedClipboard.GetPath();
    }

    /// <summary>
    /// クリップボードのキャリーを解除する
    /// 解除だけすることはなく、キャリーがあった場合でも再度RequestCarryClipboardを実行する前提のため、
    /// スポーンし直す場合と非表示にする場合の2つの場合で呼び出し箇所がある。
    /// </summary>
    public void DisengageClipboard(bool isLeft)
    {
        if (!IsInstanceValid(_instantiatedClipboard))
        {
            return;
        }

        var interactor = isLeft ? _interactorLeft : _interactorRight;
        // A null CarryRequest clears the carry on the chosen hand only.
        interactor.CarryRequest = null;
    }

    private static Transform3D GetSpawnTransform(Vector3 cameraPosition, Vector3 targetPosition)
    {
        // Example: camera (0,1.5,0) and target (0,1,-0.5) give a direction of (0,0.5,0.5) with a
        // squared length of 0.5, so the check passes.
        var direction = cameraPosition - targetPosition;
        // A squared length under 1e-6 means the points are less than 0.001 apart; the identity
        // transform then places the clipboard at the world origin, not at the target.
        if (!(direction.LengthSquared() > 0.000001f)) // 0除算を防ぐ
        {
            return Transform3D.Identity;
        }

        var normalized = direction.Normalized();
        // -Z points from the camera toward the target, so +Z faces the camera; the rotation then
        // tilts the basis 15 degrees about its own X axis, and the origin is the target.
        var basis = Basis.LookingAt(-normalized, Vector3.Up);
        basis = basis.Rotated(basis.X.Normalized(), Mathf.DegToRad(15f));
        return new Transform3D(basis, targetPosition);
    }

    private void OnBeforeTeleportedOrDisconnected()
    {
        AssertionExceptionCustom.AssertNotNull(this, _remotePlayer);

        // 遷移したらクリップボードを非表示にする
        if (!IsInstanceValid(_instantiatedClipboard))
        {
            return;
        }

        // Releases the hand used at the latest Toggle, so no interactor keeps carrying a clipboard
        // that is about to be hidden.
        DisengageClipboard(_isLeft);

        _remotePlayer.IsShowingClipboard = false;
        _instantiatedClipboard.Exit(() =>
        {
            _instantiatedClipboard.SetClipboardVisible(false);
        });
    }
}
