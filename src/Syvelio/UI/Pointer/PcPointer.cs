/*
 * Drives a mouse-controlled pointer on top of UiPointerBase and keeps its reticle styled to match
 * the current interaction state. Each frame it aims the raycast, re-enables the pointer, checks
 * whether a 3D-embedded UI control is under it, and shows the reticle only while the mouse is
 * captured. Events from the app event service and the local interactor set the state flags, and
 * each change recomputes the reticle style. Left mouse presses go to the base button handling, and
 * releases are deferred.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Interaction.Interactors;
using Syvelio.Player.PC;

namespace Syvelio.UI.Pointer;

public partial class PcPointer : UiPointerBase
{
    #region Properties

    [Export] private Panel _reticle;

    [Export] private Syvelio.Interaction.Common.LocalInteractor _localInteractor;

    [Export] private StyleBoxFlat _defaultReticleStyle;

    [Export] private StyleBoxFlat _remoteReticleStyle;

    [Export] private StyleBoxFlat _hoveringReticleStyle;

    [Export] private Camera3D _camera;

    private bool _isHovering;
    private bool _isHoveringUi;
    private bool _isInteracting;
    private bool _isInScenario;
    private bool _isReticleDisabled;

    #endregion Properties

    public override void _Ready()
    {
        // The camera is required because UpdateRayCast projects the mouse through it whenever the
        // mouse is not captured.
        AssertionExceptionCustom.AssertNotNull(this, _camera);

        base._Ready();

        if (Engine.IsEditorHint())
        {
            return;
        }

        var appEventService = AppServiceLocator.Get<IAppEventService>();
        appEventService.OnToggleRemoteLaserPointer += OnToggleRemotePointer;
        appEventService.OnLobbyLoaded += OnLobbyLoaded;
        appEventService.OnScenarioLoaded += OnScenarioLoaded;


        // The interactor is optional; without it the hover and interact flags stay false, so the
        // style depends only on UI hover, remote-pointer and scenario state.
        if (_localInteractor is not null)
        {
            _localInteractor.OnHover += OnHover;
            _localInteractor.OnUnhover += OnUnhover;
            _localInteractor.OnInteract += OnInteract;
            _localInteractor.OnInteractStop += OnInteractStop;
        }
        
    }

    public override void _Process(double delta)
    {
        base._Process(delta);

        if (Engine.IsEditorHint() || !IsInsideTree())
        {
            return;
        }

        UpdateRayCast();
        SetPointerEnabled();
        UpdateUiHover();

        if (_reticle is not null)
        {
            // Ctrl+R in _UnhandledInput can hide the reticle even while the mouse is captured.
            _reticle.Visible = DisplayServer.MouseGetMode().Equals(DisplayServer.MouseMode.Captured) && !_isReticleDisabled;
        }
        
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        if (Engine.IsEditorHint() || !IsInsideTree())
        {
            return;
        }

        if (@event is InputEventMouseButton { ButtonIndex: MouseButton.Left } mouseEvent)
        {
            if (mouseEvent.Pressed)
            {
                OnButtonPressed(ActiveButtonAction);
            }
            else
            {
                // The release runs later at idle time instead of inside input handling, and
                // OnButtonReleased then checks for a target collider.
                CallDeferred(MethodName.OnButtonReleased, ActiveButtonAction);
            }
        }

        if (_reticle is not null)
        {
            if (@event is InputEventKey { Keycode: Key.R } keyEvent && keyEvent.Pressed && keyEvent.CtrlPressed)
            {
                // This toggle is only reachable when a reticle is assigned.
                _isReticleDisabled = !_isReticleDisabled;
            }
        }
    }

    private void OnLobbyLoaded()
    {
        _isInScenario = false;
        UpdateReticle();
    }

    private void OnScenarioLoaded()
    {
        _isInScenario = true;
        UpdateReticle();
    }

    private void OnHover(Syvelio.Interaction.Common.Interactable hovered)
    {
        _isHovering = true;
        UpdateReticle();
    }

    private void OnUnhover(Syvelio.Interaction.Common.Interactable hovered)
    {
        _isHovering = false;
        UpdateReticle();
    }

    private void OnInteract()
    {
        _isInteracting = true;
        UpdateReticle();
    }

    private void OnInteractStop()
    {
        _isInteracting = false;
        UpdateReticle();
    }

    private void OnToggleRemotePointer(bool isVisible, LaserPointerTypes pointerTypes)
    {
        ShowRemoteLaserPointer = isVisible;
        UpdateReticle();
    }

    private void UpdateRayCast()
    {
        var rayCast = GetNode<RayCast3D>(NodePathRayCast);

        // With a captured mouse, the ray takes the identity local transform relative to its
        // parent, and the interactor gets null instead of a mouse transform.
        if (DisplayServer.MouseGetMode().Equals(DisplayServer.MouseMode.Captured))
        {
            rayCast.Transform = Transform3D.Identity;
            if (_localInteractor is PcRayLocalInteractor interactor)
            {
                interactor.InjectInteractorTransform(null);
            }
            return;
        }

        // Otherwise the ray is cast from the camera through the cursor, and the same global
        // transform goes to the interactor so both aim identically.
        var mat = LocalPcPlayerInputHelper.GetMouseTransform3D(_camera);
        rayCast.GlobalTransform = mat;
        if (_localInteractor is PcRayLocalInteractor interactor2)
        {
            interactor2.InjectInteractorTransform(mat);
        }
    }

    private void UpdateUiHover()
    {
        // This is true only when the target is a Viewport2DIn3DStaticBody that reports an
        // interactive control under the pointer.
        SetHoveringUi(CurrentTarget is Viewport2DIn3DStaticBody { } body && body.IsHoveringInteractiveControl());
    }

    private void SetHoveringUi(bool value)
    {
        // This runs every frame, so restyling happens only when the value actually flips.
        if (_isHoveringUi == value) return;

        _isHoveringUi = value;
        UpdateReticle();
    }

    private void UpdateReticle()
    {
        AssertionExceptionCustom.AssertNotNull(this, _reticle);

        // Hover-type states win. For example, in the lobby with nothing hovered, the lobby flag
        // makes this pick the remote style; in a scenario with the remote pointer off, it picks
        // the default.
        _reticle.AddThemeStyleboxOverride("panel",
            _isHovering || _isInteracting || _isHoveringUi ? _hoveringReticleStyle :
            ShowRemoteLaserPointer || !_isInScenario ? _remoteReticleStyle : _defaultReticleStyle);
    }

    private void SetPointerEnabled()
    {
        if (!IsInsideTree())
        {
            return;
        }

        if (!Enabled)
        {
            Enabled = true;
        }
        // The update is scheduled every frame, not only when Enabled changes.
        CallDeferred(MethodName.UpdatePointer);
    }

    private void OnButtonPressed(string buttonName)
    {
        // A press is forwarded only while the pointer is enabled.
        if (buttonName == ActiveButtonAction && Enabled)
        {
            ButtonPressed(Device);
        }
    }

    private void OnButtonReleased(string buttonName)
    {
        // A release depends on having a target collider rather than on Enabled.
        if (buttonName == ActiveButtonAction && _targetCollider != null)
        {
            ButtonReleased(Device);
        }
    }

    
}
