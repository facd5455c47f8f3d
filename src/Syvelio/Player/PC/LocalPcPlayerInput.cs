/*
 * Turns local mouse and keyboard input into camera rotation, movement, interaction and menu
 * toggling for a PC player, using Godot's node callbacks. Mouse motion is collected in _Input and
 * either added to the engaged manipulate driver's context or summed for the next _Process.
 * _Process feeds that motion and the held movement keys to either a movement override or the
 * default helper routines. Primary presses try the carry driver first, then the manipulate driver,
 * then the ray interactor's hover manipulation. Each frame, both driver slots are reconciled with
 * the CarryRequest and ManipulateRequest paths on the remote interactor. The quick menu and
 * in-game menu register themselves as the mouse visibility request on the local player service,
 * and _Process captures the mouse whenever that request is null.
 */
using Godot;
using System.Collections.Generic;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Drivers.Kit;
using Syvelio.Interaction.Interactions;
using Syvelio.Interaction.Interactors;
using Syvelio.Interaction.Tooltips;
using Syvelio.Player.Common;
using Syvelio.Player.Common.Teleport;
using Syvelio.Session;
using Syvelio.Sounds;
using Syvelio.UI.Clipboard.Map;
using Syvelio.UI.Clipboard.PC;

namespace Syvelio.Player.PC;

/// <summary>
/// Client-side PC input handling for a local player.
/// </summary>
public partial class LocalPcPlayerInput : Node
{
    [Export]
    private Node3D _nodeToMove = null!;
    [Export]
    private Node3D _nodeToRotate = null!;
    [Export]
    private Control _quickMenu = null!;
    [Export]
    private Clipboard2D _inGameMenu = null!;
    [Export]
    private TeleportController _teleportController = null!;
    
    /// <summary>
    /// Resolved from the service locator when the node is constructed, before _Ready runs; its
    /// CurrentMouseModeVisibleRequest and CurrentMovementOverride are read every frame.
    /// </summary>
    private readonly ILocalPlayerService _localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();
    
    [Export]
    private float _mouseSensitivity = 0.0016666667f;
    [Export]
    private float _sprintSpeedMultiplier = 2.5f;
    /// <summary>
    /// Keys are added by _UnhandledKeyInput on presses and removed by SyncHeldMovementKeys each
    /// processed frame, so the set only ever holds members of MovementKeys.
    /// </summary>
    private readonly HashSet<Key> _heldMovementKeys = new();
    private readonly ISoundEffectService _soundEffectService = AppServiceLocator.Get<ISoundEffectService>();

    /// <summary>
    /// Sentinel request for a visible cursor outside a session; comparing by reference lets a left
    /// click clear only this request and never one owned by a menu.
    /// </summary>
    private readonly object MouseVisibleInLobby = new();

    /// <summary>
    /// Space and Shift are listed here so teleport and sprint are tracked through the same press
    /// and poll path as the direction keys.
    /// </summary>
    private static readonly HashSet<Key> MovementKeys = new()
    {
        Key.A, Key.D, Key.Down, Key.Up, Key.S, Key.W, Key.Shift, Key.Space,
    };

    private const Key MoveLeft = Key.A;
    private const Key MoveRight = Key.D;
    /// <summary>
    /// The arrows drive vertical movement while W and S drive forward and backward; the arrows also
    /// page the clipboard when it is open.
    /// </summary>
    private const Key MoveDown = Key.Down;
    private const Key MoveUp = Key.Up;
    private const Key MoveBackward = Key.S;
    private const Key MoveForward = Key.W;
    private const Key Teleport = Key.Space;
    private const Key Sprint = Key.Shift;

    private const Key PcPrimary = Key.E;
    private const Key PcSecondary = Key.Q;
    private const Key Escape = Key.Escape;


    private const Key InGameMenu = Key.Tab;
    private const Key Map = Key.M;

    /// <summary>
    /// Set by the session join and leave events; menu keys and clipboard navigation do nothing
    /// while it is false.
    /// </summary>
    private bool _isInSession;

    public IActionTooltips? DesiredActionTooltips { get; private set; } = null;
    /// <summary>
    /// Hover tooltips appear only while neither a manipulate nor a carry driver is engaged.
    /// </summary>
    public ITooltipData? DesiredHoverTooltip => _manipulateDriver == null && _carryDriver == null ? _pcRayLocal.CurrentHover?.HoverTooltip : null;
    [Export]
    private PcRayLocalInteractor _pcRayLocal = null!;

    /// <summary>
    /// Each slot holds at most one driver; a new one is built only when the slot is null, and the
    /// matching Disengage method clears it.
    /// </summary>
    private IInteractionDriver? _carryDriver;
    private IInteractionDriver? _manipulateDriver;
    /// <summary>
    /// Its MouseDelta collects raw mouse motion during a frame and is zeroed after the manipulate
    /// driver ticks.
    /// </summary>
    private PcDriverContext? _manipulateContext;
    
    /// <summary>
    /// Sum of sensitivity-scaled motion since the last movement update; it is handed to
    /// MovementInput and then reset.
    /// </summary>
    private Vector2 _accumulatedMouseMotionSinceLastFrame;
    
    public override void _Ready()
    {
        // Exported references must be assigned in the scene; the asserts run before any event
        // subscription.
        this.AssertNotNull(_nodeToMove);
        this.AssertNotNull(_nodeToRotate);
        this.AssertNotNull(_quickMenu);
        this.AssertNotNull(_inGameMenu);
        this.AssertNotNull(_teleportController);
        this.AssertNotNull(_pcRayLocal);
        
        base._Ready();

        // These subscriptions keep _isInSession current and close the in-game menu on map
        // teleports and session end.
        var localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
        localPlayerInfoService.OnLocalPlayerJoinSession += OnLocalPlayerJoinSession;
        localPlayerInfoService.OnLocalPlayerLeaveSession += OnLocalPlayerLeaveSession;

        AppServiceLocator.Get<IMapService>().OnBeforeTeleported += MapServiceOnBeforeTeleported;
        
        AppServiceLocator.Get<IAppEventService>().OnSessionEnded += OnServerDisconnected;
    }

    public override void _Process(double delta)
    {    
        // Drivers are reconciled before UpdateTooltips runs, so tooltips reflect this frame's
        // driver state.
        UpdateCarryChannel(delta);
        UpdateManipulateChannel(delta);
        UpdateTooltips();

        // ensure mouse is visible on the screen if needed
        DisplayServer.MouseSetMode(_localPlayerService.CurrentMouseModeVisibleRequest == null ? DisplayServer.MouseMode.Captured : DisplayServer.MouseMode.Visible);

        // if in clipboard, do not handle movement
        if (_inGameMenu.Visible || _quickMenu.Visible)
            return;

        // update teleport gizmo
        SyncHeldMovementKeys();
        // The teleport gizmo is active exactly while Space is held; with a menu open, the early
        // return above leaves it in its last state.
        _teleportController.SetActive(_heldMovementKeys.Contains(Teleport));

        var movementInput = new MovementInput(
            _heldMovementKeys.Contains(MoveRight),
            _heldMovementKeys.Contains(MoveLeft),
            _heldMovementKeys.Contains(MoveUp),
            _heldMovementKeys.Contains(MoveDown),
            _heldMovementKeys.Contains(MoveForward),
            _heldMovementKeys.Contains(MoveBackward),
            _heldMovementKeys.Contains(Sprint),
            _sprintSpeedMultiplier,
            _accumulatedMouseMotionSinceLastFrame);
        // Cleared only here, after the menu check, so each batch of accumulated motion is consumed
        // once.
        _accumulatedMouseMotionSinceLastFrame = new();

        // A movement override replaces default rotation and translation entirely and receives both
        // nodes and the same input.
        var movementOverride = _localPlayerService.CurrentMovementOverride;
        if (movementOverride != null)
        {
            movementOverride.PerformMovement(_nodeToMove, _nodeToRotate, delta, movementInput);
        }
        else
        {
            // Rotation is applied before translation is computed from _nodeToRotate, so movement
            // direction follows the rotation just made.
            var deltaRotation =
                LocalPcPlayerInputHelper.GetDefaultDeltaRotationFromMouseDeltaMotion(movementInput.MouseDeltaMovement);
            LocalPcPlayerInputHelper.PerformDefaultRotationFromDeltaRotation(_nodeToRotate, deltaRotation);
            var translation = LocalPcPlayerInputHelper.GetDefaultDesiredTranslationFromInput(delta, _nodeToRotate, movementInput);
            LocalPcPlayerInputHelper.PerformDefaultMovementFromTranslation(_nodeToMove, translation);
        }
    }

    public override void _Input(InputEvent @event)
    {
        // Motion is used only while the cursor is captured; with a menu showing the cursor, the
        // event falls through and matches none of the key checks.
        if (@event is InputEventMouseMotion mouseMotion)
        {
            var (motionX, motionY) = mouseMotion.Relative;
            if (DisplayServer.MouseGetMode() == DisplayServer.MouseMode.Captured)
            {
                // While manipulating, raw unscaled motion goes to the driver context instead of
                // the camera, so the view does not turn.
                if (_manipulateDriver != null && _manipulateContext != null)
                {
                    _manipulateContext.MouseDelta += new Vector2(motionX, motionY);
                }
                else
                {
                    _accumulatedMouseMotionSinceLastFrame += new Vector2(motionX, motionY) * _mouseSensitivity;
                }
                return;
            }
        }

        // Tab and M are handled in _Input rather than _UnhandledInput, so GUI controls do not get
        // the key first.
        if (@event is InputEventKey { PhysicalKeycode: InGameMenu, Pressed: true, Echo: false })
        {
            HandleInGameMenuKeyPressed();
            return;
        }

        if (@event is InputEventKey { PhysicalKeycode: Map, Pressed: true, Echo: false })
        {
            // M toggles the same in-game menu but asks for the map tab; pressing it with the menu
            // open closes it.
            HandleInGameMenuKeyPressed(true);
            return;
        }
    }

    /// <summary>
    /// Tracks held movement keys via _UnhandledKeyInput.
    /// </summary>
    public override void _UnhandledKeyInput(InputEvent @event)
    {
        // Only presses are recorded; releases are detected by polling in SyncHeldMovementKeys. An
        // echo press just re-adds a key that is already there.
        if (@event is InputEventKey { Pressed: true } keyEvent)
        {
            var key = keyEvent.PhysicalKeycode;
            if (MovementKeys.Contains(key))
                _heldMovementKeys.Add(key);
        }
    }

    /// <summary>
    /// Reconciles <see cref="_heldMovementKeys"/> with the real physical key
    /// state. If the window loses focus while a key is held, the release event
    /// never reaches the game and the key stays "down" on return. Polling
    /// <c>Input.IsPhysicalKeyPressed</c> catches that.
    /// </summary>
    private void SyncHeldMovementKeys()
    {
        // This only removes keys; a held key whose press never arrived as unhandled input is not
        // added here.
        foreach (var key in MovementKeys)
        {
            if (!Godot.Input.IsPhysicalKeyPressed(key))
                _heldMovementKeys.Remove(key);
        }
    }

    /// <summary>
    /// Handles primary, secondary and escape input that nothing else handled,
    /// and clipboard navigation.
    /// </summary>
    public override void _UnhandledInput(InputEvent @event)
    {
        // Both press and release dispatch. A click no driver claims also drops the lobby cursor
        // request, so the next _Process recaptures the mouse.
        if (@event is InputEventMouseButton { ButtonIndex: MouseButton.Left } mouseButton)
        {
            var pressed = mouseButton.Pressed;
            if (!DispatchPrimaryButton(pressed))
            {
                // Only the lobby sentinel is cleared, so a click while a menu owns the request
                // leaves that menu's cursor visible.
                if (_localPlayerService.CurrentMouseModeVisibleRequest == MouseVisibleInLobby)
                {
                    _localPlayerService.CurrentMouseModeVisibleRequest = null;
                }
            }
        }
        else if (@event is InputEventKey { PhysicalKeycode: Key.E } ek)
        {
            // Echo events are skipped; the original press already dispatched.
            var pressed = ek.Pressed;
            // E shares the left-button dispatch but never clears the lobby cursor request.
            if (!ek.Echo) DispatchPrimaryButton(pressed);
            
        }

        if (@event is InputEventKey { PhysicalKeycode: PcSecondary } ekq)
        {
            var pressed = ekq.Pressed;
            if (!ekq.Echo)
            {
                // Q reaches only an engaged carry driver, and its return value is ignored.
                _carryDriver?.OnInput(InputActionTypes.PcSecondary, pressed);
            }
        }
        else if (@event is InputEventKey { PhysicalKeycode: Escape } eke)
        {
            var pressed = eke.Pressed;
            // With no menu open, Escape goes to the carry driver first; the quick menu toggles
            // only on a press the driver did not claim. With no driver, the ?? yields false, so a
            // press toggles and a release does nothing.
            if (!(!_inGameMenu.Visible && !_quickMenu.Visible && (_carryDriver?.OnInput(InputActionTypes.PcEscape, pressed) ?? false)) && pressed)
                HandleQuickMenuKeyPressed();
        }
            
        // Every non-echo key press is offered to clipboard navigation, which ignores it unless in
        // a session with the in-game menu open.
        if (@event is InputEventKey { Pressed: true } k
                 && !k.Echo)
            HandleClipboardNavigation(k.PhysicalKeycode);
    }

    
    public override void _Notification(int notification)
    {
        // Losing window focus during a session with a captured cursor opens the quick menu, which
        // also makes the cursor visible.
        if (notification == NotificationApplicationFocusOut)
        {
            // Any existing request means something already shows the cursor, so nothing changes.
            if (_localPlayerService.CurrentMouseModeVisibleRequest != null)
                return;
            
            if (!_isInSession)
                return;
            
            SetQuickMenuVisible(true);
        }
    }

    private void UpdateTooltips()
    {
        // While the in-game menu is open, no action tooltips are offered.
        if (_inGameMenu.Visible)
        {
            DesiredActionTooltips = null;
            return;
        }
        
        var movementActionTooltips = _localPlayerService.CurrentMovementOverride?.OptionalActionTooltips;
        
        var currentHoverCarryTooltips = _carryDriver?.DesiredTooltips ;
        // With no carry driver engaged, hovering a GrabInteraction shows the generic grab hints.
        if (currentHoverCarryTooltips == null && _pcRayLocal.CurrentHover?.Interaction is GrabInteraction)
        {
            currentHoverCarryTooltips = PcGrabDriver.GenericGrabbableHoverTooltips;
        }
        
        var currentHoverDriveTooltips = _pcRayLocal.CurrentHover?.Interaction is DriveInteraction ? PcDriveDriver.GenericDriveHoverTooltips : null;
         // While the carry driver is placing, drive and manipulation hover hints are dropped.
         var hoverDriveActionTooltips = (_carryDriver is IPlacingDriver { IsPlacing: true }) ? null : currentHoverDriveTooltips;
         
         var hoverManipulationTooltips = (_carryDriver is IPlacingDriver { IsPlacing: true }) ? null : _pcRayLocal.CurrentHover?.HoveredActionTooltipsProvider?.DesiredTooltips;

         // Nested from first to last: hover manipulation, then carry, then drive hover, then the
         // movement override's tooltips.
         DesiredActionTooltips = new ActionTooltipsWithFallback(hoverManipulationTooltips,
             new ActionTooltipsWithFallback(currentHoverCarryTooltips,
                 new ActionTooltipsWithFallback(hoverDriveActionTooltips, movementActionTooltips)));
    }


    /// <summary>
    /// Returns true only when a carry or manipulate driver claimed the input; on false,
    /// _UnhandledInput may clear the lobby cursor request.
    /// </summary>
    private bool DispatchPrimaryButton(bool pressed)
    {
        // carry takes priority — once a grabbable is held, LMB press/release
        // toggles carry mode.
        if (HandleCarryPrimary(pressed)) return true;

        if (HandleManipulatePrimary(pressed)) return true;

        // The fallback begins hover manipulation on press and ends it on release.
        if (pressed)
        {
            _pcRayLocal.BeginManipulationOnHovered();
        }
        else
        {
            _pcRayLocal.EndManipulation();
        }

        return false;
    }

    /// <summary>
    /// With a driver engaged, every press and release is forwarded and its result returned.
    /// Otherwise only a press can start one, and it returns false if there is no remote interactor,
    /// no interactable under the ray, or no driver for the target.
    /// </summary>
    private bool HandleManipulatePrimary(bool pressed)
    {
        if (_manipulateDriver != null)
        {
            return _manipulateDriver.OnInput(InputActionTypes.PcPrimary, pressed);
        }

        if (!pressed) return false;

        var remote = _pcRayLocal.RemoteInteractor;
        if (remote == null) return false;
        
        if (!_pcRayLocal.TryGetInteractable(out var target, out var hitPosition)) return false;

        var context = CreateDriverContext(remote, hitPosition, target);
        var driver = TryCreateManipulateDriver(context);
        if (driver == null) return false;

        EngageManipulate(driver, context);
        return true;
    }

    /// <summary>
    /// Drivers receive the ray interactor, remote interactor, target, hit point and the node that
    /// rotates.
    /// </summary>
    private PcDriverContext CreateDriverContext(RemoteInteractor remote, Vector3 hitPosition, Interactable target)
    {
        return new PcDriverContext(_pcRayLocal, remote, target, hitPosition, _nodeToRotate);
    }

    /// <summary>
    /// Asks a target's interaction (or its generic fallback path) to build a
    /// manipulate driver. Targets either implement IProvidePcManipulateDriver OR are
    /// recognised by the generic RescaleLookup against the `rescalable_handles` group.
    /// </summary>
    private static IInteractionDriver? TryCreateManipulateDriver(PcDriverContext context)
    {
        if (context.Target.Interaction is IProvidePcManipulateDriver provider)
        {
            return provider.CreatePcManipulateDriver(context);
        }

        // Generic rescale: targets in the `rescalable_handles` group resolve via RescaleLookup.
        if (context.Target.IsInGroup("rescalable_handles")
            && RescaleLookup.FindRescaleFor(context.Target) != null)
        {
            // Group membership alone is not enough; RescaleLookup must also find a rescale, or
            // null is returned.
            return new PcRescaleDriver(context);
        }

        return null;
    }

    /// <summary>
    /// Carry has no generic path: only interactions implementing IProvidePcCarryDriver can be
    /// carried.
    /// </summary>
    private static IInteractionDriver? TryCreateCarryDriver(PcDriverContext context)
    {
        if (context.Target.Interaction is IProvidePcCarryDriver provider)
        {
            return provider.CreatePcCarryDriver(context);
        }

        return null;
    }

    /// <summary>
    /// ManipulateRequest on the remote interactor decides whether a driver should exist, so a path
    /// set elsewhere engages a driver here and a cleared path releases it.
    /// </summary>
    private void UpdateManipulateChannel(double delta)
    {
        var remote = _pcRayLocal.RemoteInteractor;
        if (remote == null)
        {
            DisengageManipulate();
            return;
        }

        var path = remote.ManipulateRequest;
        if (path != null)
        {
            // An engaged driver is kept even if the path names another node; a new one is built
            // only when the slot is empty.
            if (_manipulateDriver == null)
            {
                // The path is resolved from the scene root, and the target's global position is
                // used as the hit position because there is no ray hit.
                var target = GetTree().Root.GetNodeOrNull<Interactable>(path);
                if (target != null)
                {
                    var context = CreateDriverContext(remote, target.GlobalPosition, target);
                    var driver = TryCreateManipulateDriver(context);
                    if (driver != null)
                    {
                        EngageManipulate(driver, context);
                    }
                }
            }
        }
        else
        {
            DisengageManipulate();
        }

        // A driver engaged this frame ticks in the same frame; zeroing MouseDelta afterwards means
        // each tick sees one frame of motion.
        _manipulateDriver?.Tick(delta);
        if (_manipulateContext != null)
        {
            _manipulateContext.MouseDelta = Vector2.Zero;
        }
    }

    /// <summary>
    /// Writing ManipulateRequest here makes the next UpdateManipulateChannel find a path and keep
    /// the driver instead of disengaging it.
    /// </summary>
    private void EngageManipulate(IInteractionDriver driver, PcDriverContext context)
    {
        var remote = context.RemoteInteractor;
        var target = context.Target;

        // The manipulate target starts at the hit point, using the remote interactor's basis.
        remote.ManipulateTarget =
            new Transform3D(remote.GlobalBasis, context.HitPosition);
        remote.ManipulateRequest = target.GetPath();

        target.StartInteractionLocallyPredicted(remote, remote.GlobalTransform, context.HitPosition);

        _manipulateDriver = driver;
        _manipulateContext = context;
        driver.OnEngage();
    }

    /// <summary>
    /// Does nothing when no driver is engaged, so it can run every frame; ManipulateRequest is not
    /// cleared here.
    /// </summary>
    private void DisengageManipulate()
    {
        if (_manipulateDriver != null)
        {
            _manipulateDriver.OnDisengage();
            _manipulateDriver = null;
            _manipulateContext = null;
        }
    }

    /// <summary>
    /// Mirrors HandleManipulatePrimary, except CarryRequest is written here because EngageCarry
    /// does not write it.
    /// </summary>
    private bool HandleCarryPrimary(bool pressed)
    {
        if (_carryDriver != null)
        {
            return _carryDriver.OnInput(InputActionTypes.PcPrimary, pressed);
        }

        if (!pressed) return false;

        var remote = _pcRayLocal.RemoteInteractor;
        if (remote == null) return false;
        if (!_pcRayLocal.TryGetInteractable(out var target, out var hitPosition)) return false;

        var context = CreateDriverContext(remote, hitPosition, target);
        var driver = TryCreateCarryDriver(context);
        if (driver == null) return false;

        // Without this path, the next UpdateCarryChannel would see null and disengage the new
        // driver.
        remote.CarryRequest = target.GetPath();
        EngageCarry(driver, context);
        return true;
    }

    /// <summary>
    /// Polled from <see cref="_Process"/>. Reflects host-side carry state via
    /// <see cref="RemoteInteractor.CarryRequest"/>; engages the matching driver
    /// when it appears, and tears down when it's cleared.
    /// </summary>
    private void UpdateCarryChannel(double delta)
    {
        var remote = _pcRayLocal.RemoteInteractor;
        if (remote == null)
        {
            DisengageCarry();
            return;
        }

        var path = remote.CarryRequest;
        if (path != null)
        {
            if (_carryDriver == null)
            {
                var target = GetTree().Root.GetNodeOrNull<Interactable>(path);
                if (target != null)
                {
                    var context = CreateDriverContext(remote, target.GlobalPosition, target);
                    var driver = TryCreateCarryDriver(context);
                    if (driver != null)
                    {
                        EngageCarry(driver, context);
                    }
                }
            }
        }
        else
        {
            DisengageCarry();
        }

        // A driver engaged this frame also ticks this frame.
        _carryDriver?.Tick(delta);
    }

    private void EngageCarry(IInteractionDriver driver, PcDriverContext context)
    {
        var remote = context.RemoteInteractor;
        var target = context.Target;

        // The carry target starts at the object's current global transform.
        remote.CarryTarget = target.GlobalTransform;
        target.StartInteractionLocallyPredicted(remote, remote.GlobalTransform, context.HitPosition);

        _carryDriver = driver;
        _carryDriver.OnEngage();
    }

    /// <summary>
    /// Clears only the local slot; CarryRequest is left as it is.
    /// </summary>
    private void DisengageCarry()
    {
        if (_carryDriver != null)
        {
            _carryDriver.OnDisengage();
            _carryDriver = null;
        }
    }

    private void OnLocalPlayerJoinSession(SessionMode sessionMode)
    {
        _isInSession = true;
    }
    
    /// <summary>
    /// Closing both menus also releases any cursor request they owned.
    /// </summary>
    private void OnLocalPlayerLeaveSession()
    {
        _isInSession = false;

        SetQuickMenuVisible(false);
        SetInGameMenuVisible(false);
    }
    
    /// <summary>
    /// In a session, Escape closes an open in-game menu first, then lets a movement override
    /// consume it, and otherwise toggles the quick menu. Outside a session, it sets the lobby
    /// sentinel only if no request exists.
    /// </summary>
    private void HandleQuickMenuKeyPressed()
    {
        if (_isInSession)
        {
            var newVisible = !_quickMenu.Visible;
            // Example: in-game menu open, quick menu closed, so newVisible is true; the in-game
            // menu closes and the quick menu stays closed.
            if (newVisible && _inGameMenu.Visible)
            {
                SetInGameMenuVisible(false);
                return;
            }
            
            if (_localPlayerService.CurrentMovementOverride is { } movementOverride && movementOverride.HandleEscape())
                return;
            
            SetQuickMenuVisible(newVisible);
        }
        else
        {
            _localPlayerService.CurrentMouseModeVisibleRequest ??= MouseVisibleInLobby;
        }
    }

    /// <summary>
    /// Opening claims the request with _quickMenu; closing releases it only if the quick menu still
    /// owns it, so another owner's request survives.
    /// </summary>
    private void SetQuickMenuVisible(bool visible)
    {
        _quickMenu.Visible = visible;
            
        // ensure mouse is visible on the screen if needed
        if (visible)
            _localPlayerService.CurrentMouseModeVisibleRequest = _quickMenu;
        else if (_localPlayerService.CurrentMouseModeVisibleRequest == _quickMenu)
            _localPlayerService.CurrentMouseModeVisibleRequest = null;
    }
 
    /// <summary>
    /// forcePrimaryMap is passed through even when closing, so M also switches the tab as the menu
    /// closes.
    /// </summary>
    private void HandleInGameMenuKeyPressed(bool forcePrimaryMap = false)
    {
        if (!_isInSession) 
            return;
        
        var newVisible = !_inGameMenu.Visible;
            
        // If we are opening the in-game menu, first close the quick menu if opened.
        if (newVisible && _quickMenu.Visible)
        {
            SetQuickMenuVisible(false);
        }
        
        SetInGameMenuVisible(newVisible, forcePrimaryMap);
        
        // The clipboard state is mirrored onto the remote PC player when there is one, and the
        // sound plays on both open and close.
        if (_pcRayLocal.RemoteInteractor?.Player is RemotePcPlayer remotePcPlayer)
        {
            remotePcPlayer.IsShowingClipboard = newVisible;
        }
        
        _soundEffectService.PlayClipboardToggle();
    }

    /// <summary>
    /// The same ownership rule as SetQuickMenuVisible applies: the menu claims the request when
    /// shown and releases it only if it still owns it.
    /// </summary>
    public void SetInGameMenuVisible(bool visible, bool forcePrimaryMap = false)
    {
        _inGameMenu.Visible = visible;
        if (forcePrimaryMap)
        {
            _inGameMenu.Controller.GoToTab(new ClipboardTab2D(), true);
        }
        
        // ensure mouse is visible on the screen if needed
        if (visible)
            _localPlayerService.CurrentMouseModeVisibleRequest = _inGameMenu;
        else if (_localPlayerService.CurrentMouseModeVisibleRequest == _inGameMenu)
            _localPlayerService.CurrentMouseModeVisibleRequest = null;
    }
     
    /// <summary>
    /// Left and right change section, up goes to the next page and down to the previous one; Up and
    /// Down also move the player, but _Process skips movement while the menu is visible.
    /// </summary>
    public void HandleClipboardNavigation(Key key)
    {
        if (!_isInSession)
            return;

        if (!_inGameMenu.Visible)
            return;

        switch (key)
        {
            case Key.Left:
                _inGameMenu.Controller.GoToPreviousSection();
                break;
            case Key.Right:
                _inGameMenu.Controller.GoToNextSection();
                break;
            case Key.Up:
                _inGameMenu.Controller.GoToNextPage();
                break;
            case Key.Down:
                _inGameMenu.Controller.GoToPreviousPage();
                break;
        }
    }
    
    /// <summary>
    /// Unlike the key path, this plays no sound and sets IsShowingClipboard on any player type.
    /// </summary>
    private void MapServiceOnBeforeTeleported()
    {
        SetInGameMenuVisible(false);
        if (_pcRayLocal.RemoteInteractor?.Player is { } player)
        {
            player.IsShowingClipboard = false;
        }
    }
    
    /// <summary>
    /// IsInstanceValid guards against a freed menu. Closing goes through the key handler, which
    /// returns early once _isInSession is false, so the menu stays open if the leave event fired
    /// first.
    /// </summary>
    private void OnServerDisconnected(SessionEndedReason endedReason)
    {
        if (GodotObject.IsInstanceValid(_inGameMenu) && _inGameMenu is {Visible: true})
        {
            HandleInGameMenuKeyPressed();
        }
    }
}
