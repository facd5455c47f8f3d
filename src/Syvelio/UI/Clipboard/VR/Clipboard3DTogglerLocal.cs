/*
 * Shows and hides a client-side clipboard model at a left or right hand pivot of an XR player when
 * a button is pressed. A press first closes any clipboard already showing: pressing the same side
 * just closes it, while the other side closes and reopens it there. The model is built once from
 * the prefab under a plain wrapper Node, moved between pivots as needed, and placed to face the
 * camera. While the button is held, _Process keeps placing it each frame. Before a teleport or
 * when the session ends, a visible clipboard is closed by replaying a press on its current side.
 */
using System.Linq;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.Common;
using Syvelio.Session;
using Syvelio.Sounds;
using Syvelio.UI.Clipboard.Common;
using Syvelio.UI.Clipboard.Map;
using Syvelio.UI.Clipboard.PC;
using Syvelio.Utilities;

namespace Syvelio.UI.Clipboard.VR;

public partial class Clipboard3DTogglerLocal : Node
{
    [Export] private XRCamera3D _playerCamera;
    [Export] private Node3D _clipboardPivotLeft;
    [Export] private Node3D _clipboardPivotRight;
    [Export] private PackedScene _clientClipboardPrefab;

    private RemotePlayer _remotePlayer;

    private Node _instantiatedClipboard;
    private Node3D _clipboardNode;
    private Node3D _clipboardPivot;
    private bool _isButtonPressed;
    
    private ISoundEffectService _soundEffectService;
    private IMapService _mapService;

    public void SetRemotePlayer(RemotePlayer remotePlayer)
    {
        _remotePlayer = remotePlayer;
    }

    /// <summary>
    /// The prefab is required. Both service subscriptions are undone in _ExitTree.
    /// </summary>
    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _clientClipboardPrefab);
        
        _soundEffectService = AppServiceLocator.Get<ISoundEffectService>();
        _mapService = AppServiceLocator.Get<IMapService>();
        _mapService.OnBeforeTeleported += MapServiceOnBeforeTeleported;
        
        AppServiceLocator.Get<IAppEventService>().OnSessionEnded += OnServerDisconnected;    
    }

    public override void _ExitTree()
    {
        if (_mapService != null)
        {
            _mapService.OnBeforeTeleported -= MapServiceOnBeforeTeleported;
            AppServiceLocator.Get<IAppEventService>().OnSessionEnded -= OnServerDisconnected;
            // Makes _Ready run again if the node re-enters the tree, so the subscriptions removed
            // above are added back.
            RequestReady();
        }
    }

    public override void _Process(double delta)
    {
        // Only while the button is held and the model is visible does the clipboard follow the
        // pivot and keep facing the camera. Releasing the button leaves it where it last was.
        if (_isButtonPressed && IsInstanceValid(_instantiatedClipboard) && IsInstanceValid(_clipboardNode) && IsInstanceValid(_clipboardPivot) && _clipboardNode.IsVisible())
        {
            _clipboardNode.GlobalTransform = GetSpawnTransform(_playerCamera.GlobalTransform.Origin, _clipboardPivot.GlobalTransform.Origin);
        }
    }

    /// <summary>
    /// Playing the sound and setting the held flag happen whether the toggle opened, closed or
    /// moved the clipboard.
    /// </summary>
    private void OnButtonPressed(bool isLeft)
    {
        Vector3 cameraPosition = _playerCamera.GlobalTransform.Origin;
        ToggleClientOnlyClipboard(cameraPosition, isLeft);
        _soundEffectService?.PlayClipboardToggle();

        _isButtonPressed = true;
    }

    private void OnButtonReleased(bool _)
    {
        _isButtonPressed = false;
    }

    private void ToggleClientOnlyClipboard(Vector3 cameraPosition, bool isLeft)
    {
        // The chosen pivot is stored so that _Process and the deferred switch use the side of the
        // latest press.
        _clipboardPivot = isLeft ? _clipboardPivotLeft : _clipboardPivotRight;
        
        // if another clipboard is shown
        if (CloseShownClipboardOnClient(_clipboardPivot, _remotePlayer) == false)
        {
            return;
        }

        // first time Client-only clipboard
        InstantiateClipboardFirstTimeOnClient(_clipboardPivot);

        // show client-only clipboard
        if (_instantiatedClipboard == null || !IsInstanceValid(_instantiatedClipboard))
        {
            return;
        }
         
        ClipboardBillboardPopup[] popups = _instantiatedClipboard.GetChildrenOfType<ClipboardBillboardPopup>(true);

        if (popups.Length <= 0)
        {
            return;
        }

        // The opening step is handed to the first popup's RunAfterAnimationFinished rather than
        // run directly. If the model has no popup, the clipboard is never shown.
        popups[0].RunAfterAnimationFinished(() =>
        {
            SwitchClipboardOnClient(_clipboardPivot, cameraPosition, _remotePlayer);
        });
    }

    /// <summary>
    /// Hiding waits for the popup's Exit callback. If the model has no popup, nothing is hidden.
    /// </summary>
    private void CloseClientOnlyClipboard()
    {
        if (_instantiatedClipboard == null)
        {
            return;
        }
        ClipboardBillboardPopup[] popups = _instantiatedClipboard.GetChildrenOfType<ClipboardBillboardPopup>(true);

        if (popups.Length <= 0)
        {
            return;
        }

        popups[0].Exit(() =>
        {
            Node3D clipboardNode = _instantiatedClipboard.GetChild<Node3D>(0);

            if (clipboardNode != null)
            {
                clipboardNode.Visible = false;    
            }
        });
    }

    private void MapServiceOnBeforeTeleported()
    {
        // Child 0 of the wrapper is the prefab's root model, and its visibility marks the
        // clipboard as open.
        if (_instantiatedClipboard == null || !IsInstanceValid(_instantiatedClipboard) || !_instantiatedClipboard.GetChild<Node3D>(0).IsVisible())
        {
            return;
        }
        
        // Replays a press on the clipboard's current side, which closes it because it is visible
        // there. The held flag is saved and restored so this synthetic press does not start the
        // follow behaviour in _Process.
        bool wasButtonPressed = _isButtonPressed;
        OnButtonPressed(_instantiatedClipboard.GetParent() == _clipboardPivotLeft);
        _isButtonPressed = wasButtonPressed;
    }

    private void OnServerDisconnected(SessionEndedReason endedReason)
    {
        if (_instantiatedClipboard != null && IsInstanceValid(_instantiatedClipboard))
        {
            bool? isVisible = _instantiatedClipboard.GetChildrenOfType<Node3D>().FirstOrDefault()?.Visible;
            if (isVisible != null && (bool)isVisible)
            {
                OnButtonPressed(_instantiatedClipboard.GetParent() == _clipboardPivotLeft);
            }       
        }
    }

    /// <summary>
    /// Returns false when the toggle should stop because the clipboard was open on this same pivot
    /// and is now closing. Returns true when nothing was open, or when the clipboard was open on
    /// the other pivot and is being closed so it can reopen here.
    /// </summary>
    private bool CloseShownClipboardOnClient(Node3D clipboardPivot, RemotePlayer remotePlayer)
    {
        if (_instantiatedClipboard != null && _instantiatedClipboard.GetChild<Node3D>(0).IsVisible())
        {
            if (_instantiatedClipboard.GetParent<Node3D>() == clipboardPivot)
            {
                CloseClientOnlyClipboard();
                if (remotePlayer != null)
                {
                    remotePlayer.IsShowingClipboard = false;
                }
                return false;
            }
            CloseClientOnlyClipboard();
        } 
        return true;
    }
    
    /// <summary>
    /// Builds the wrapper only when none exists or the old one was freed. Later presses reuse it.
    /// </summary>
    private void InstantiateClipboardFirstTimeOnClient(Node3D clipboardPivot)
    {
        if (_instantiatedClipboard == null || !IsInstanceValid(_instantiatedClipboard))
        {
            _instantiatedClipboard = new Node();
            Node3D instantiatedClipboardModelChild = _clientClipboardPrefab.Instantiate() as Node3D;
            _instantiatedClipboard.AddChild(instantiatedClipboardModelChild);
            _instantiatedClipboard.Name = $"(Spawned) {instantiatedClipboardModelChild?.Name}";
            // Because the wrapper is a plain Node, the model does not inherit the pivot's
            // transform, so its global transform is always set explicitly.
            clipboardPivot.AddChild(_instantiatedClipboard);
        }
    }
    
    private void SwitchClipboardOnClient(Node3D clipboardPivot, Vector3 cameraPosition, RemotePlayer remotePlayer)
    {
        if (_instantiatedClipboard == null)
        {
            return;
        }
        // opened on another pivot switch and repraient
        if (_instantiatedClipboard.GetParent() != clipboardPivot)
        {
            // Reparents the wrapper so the clipboard now belongs to the pivot of the latest press.
            _instantiatedClipboard.GetParent().RemoveChild(_instantiatedClipboard);
            clipboardPivot.AddChild(_instantiatedClipboard);    
        }
        
        _clipboardNode = _instantiatedClipboard.GetChild<Node3D>(0);
        _clipboardNode.GlobalTransform = GetSpawnTransform(cameraPosition, clipboardPivot.GlobalTransform.Origin);

        // Set the current tab visible
        Clipboard2D clipboard = _instantiatedClipboard.GetChildrenOfType<Clipboard2D>(true)[0];
        IClipboardTab currentTab = clipboard.Controller.GetCurrentTab();
        // If Server has not yet goen to any tab on the log in, current will be null
        if (currentTab != null)
        {
            // Re-enters the tab the controller already holds, so the 2D content shows that tab
            // when the model becomes visible.
            clipboard.Controller.GoToTab(currentTab, false);    
        }
        
        _clipboardNode.Visible = true;   
        ClipboardBillboardPopup[] popups = _clipboardNode.GetChildrenOfType<ClipboardBillboardPopup>();

        if (popups.Length > 0)
        {
            popups[0].Enter();  
        }
        
        if (remotePlayer != null)
        {
            remotePlayer.IsShowingClipboard = true;    
        }
    }
    
    /// <summary>
    /// Places the transform at the pivot, with +Z facing the camera because LookingAt turns -Z
    /// toward its argument. Example: camera (0, 1.6, 0) and pivot (0.3, 1.2, -0.4) give the
    /// direction (-0.3, 0.4, 0.4), which is about 0.64 long before it is normalized.
    /// </summary>
    private static Transform3D GetSpawnTransform(Vector3 cameraPosition, Vector3 targetPosition)
    {
        Vector3 targetPositionToCameraPosition = cameraPosition - targetPosition;

        // A squared length of 1e-6 or less means the two points are under 0.001 apart, so they
        // give no usable direction and the identity is returned. The negated comparison also sends
        // NaN lengths to this branch.
        if (!(targetPositionToCameraPosition.LengthSquared() > 0.000001f))
        {
            return Transform3D.Identity;
        }

        targetPositionToCameraPosition = targetPositionToCameraPosition.Normalized();

        return new Transform3D(Basis.LookingAt(-targetPositionToCameraPosition, Vector3.Up), targetPosition);
    }
}
