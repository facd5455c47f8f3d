/*
 * Spawns the local player for the current platform and fills its wrist menus with buttons.
 * SpawnAndInitialize first starts OpenXR on XR devices, then instantiates and adds the local
 * player scene, and only then searches this node's subtree for wrist menus. That order matters,
 * because menus inside the new player scene are not found before AddChild.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Lobby;
using Syvelio.Player.VR.OpenXR;
using Syvelio.Utilities;
using System;
using Syvelio.UI.Menu;
using Syvelio.UI.Menu.UIWristMenuItems;

namespace Syvelio.Player.Common;

public partial class LocalPlayerBootstrapper : Node
{
    [ExportCategory("PC")]
    [Export]
    private PackedScene? _localPcPlayerScene;
    [Export]
    private PackedScene? _remotePcPlayerScene;
    [Export]
    private Array<PackedScene>? _PCUIWristButtons;
    [ExportCategory("VR")]
    [Export]
    private PackedScene? _localVrPlayerScene;
    [Export]
    private PackedScene? _remoteVrPlayerScene;
    [Export]
    private Array<PackedScene>? _VRUIWristButtons;
    [Export]
    private int _xrMaximumRefreshRate = 90;
    [Export]
    private bool _matchPhysicsRateToXrDisplayRate = true;
    /// <summary>
    /// Optional factory. When it is null, InitializeForCurrentPlatform falls back to
    /// GetDefaultOpenXrEventConsumer, which uses the two exported XR settings above.
    /// </summary>
    public Func<OpenXRInterface, IOpenXrRuntimeEventConsumer>? OpenXrEventConsumerFactoryOverride { get; set; }

    public override void _EnterTree()
    {
        base._EnterTree();
        // Both button lists are asserted here when the node enters the tree, so PopulateWristMenu
        // can later read them with null-forgiving access.
        AssertionExceptionCustom.AssertNotNull(this, _PCUIWristButtons);
        AssertionExceptionCustom.AssertNotNull(this, _VRUIWristButtons);
    }

    public void SpawnAndInitialize(IPlatformInfo platformInfo, IOpenXrInterfaceService openXrInterfaceService)
    {
        InitializeForCurrentPlatform(platformInfo, openXrInterfaceService);

        Node localPlayer = InstantiatePlayerScene(platformInfo);
        AddChild(localPlayer);
        PopulateWristMenu(platformInfo.IsXrDevice);
    }

    private void PopulateWristMenu(bool isVr)
    {
        // Populate wrist menu and VR Menu with buttons
        foreach (UIWristMenu wristMenuUI in HierarchyUtils.GetChildrenOfType<UIWristMenu>(this, true))
        {
            DialogManager menuDialogManager = wristMenuUI.GetDialogManager();
            // On PC every menu keeps the PC type. In VR the type comes from whether the enclosing
            // WristMenu is on the right hand.
            UIWristMenu.WristType wristType = UIWristMenu.WristType.PC;
            GD.Print(menuDialogManager.Name);
            IAppEventService appEventService = AppServiceLocator.Get<IAppEventService>();
            if (isVr)
            {
                WristMenu wristMenu = wristMenuUI.GetParentOfType<WristMenu>();
                wristType = wristMenu.IsRightHand() ? UIWristMenu.WristType.Right : UIWristMenu.WristType.Left;
            }
            // Every button scene is instantiated once per wrist menu. For example, two VR menus
            // and three button scenes give six buttons.
            foreach (PackedScene button in isVr ? _VRUIWristButtons! : _PCUIWristButtons!)
            {
                UIWristButton packedButton = button.Instantiate<UIWristButton>();
                packedButton.ConnectButton(wristType, menuDialogManager, appEventService);

                wristMenuUI.AddChild(packedButton);
            }
        }
    }
    private void InitializeForCurrentPlatform(IPlatformInfo platformInfo, IOpenXrInterfaceService openXrInterfaceService)
    {
        if (platformInfo.IsXrDevice)
        {
            XrBootstrapUtility.InitializeOpenXrOrQuit(
                GetTree(),
                OpenXrEventConsumerFactoryOverride ?? GetDefaultOpenXrEventConsumer,
                openXrInterfaceService);
        }
    }

    private IOpenXrRuntimeEventConsumer GetDefaultOpenXrEventConsumer(OpenXRInterface xr)
    {
        return new DefaultOpenXrRuntimeEventConsumer(
            xr,
            _xrMaximumRefreshRate,
            _matchPhysicsRateToXrDisplayRate);
    }

    private Node InstantiatePlayerScene(IPlatformInfo platformInfo)
    {
        // A device reporting both desktop and XR gets the PC scene. A platform with neither flag,
        // or whose matching scene is unset, reaches the exception.
        if (platformInfo.IsDesktopDevice && _localPcPlayerScene != null)
        {
            return _localPcPlayerScene.Instantiate();
        }

        if (platformInfo.IsXrDevice && _localVrPlayerScene != null)
        {
            return _localVrPlayerScene.Instantiate();
        }

        throw new InvalidOperationException("Unable to spawn local player for this platform.");
    }

    /// <summary>
    /// This resolves the remote scene with the same desktop-first rule as InstantiatePlayerScene,
    /// but returns the resource path instead of an instance.
    /// </summary>
    public string GetRemotePlayerScenePath(IPlatformInfo platformInfo)
    {
        if (platformInfo.IsDesktopDevice && _remotePcPlayerScene != null)
        {
            return _remotePcPlayerScene.ResourcePath;
        }

        if (platformInfo.IsXrDevice && _remoteVrPlayerScene != null)
        {
            return _remoteVrPlayerScene.ResourcePath;
        }

        throw new InvalidOperationException("Unable to get remote player for this platform.");
    }
}
