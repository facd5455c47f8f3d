/*
 * Lets the player inspect a situation by orbiting around it. On a desktop device with a local
 * player, starting the interaction teleports the player to a reference node, reports the start
 * through a static event and takes over the player's movement. While it is the movement override,
 * WASD moves the player over a sphere centred on the interactable, mouse motion turns the view,
 * and registered teleport constraints invalidate teleports. A fresh C press requests the next
 * situation state. Escape teleports the player back to where the interaction began, releases the
 * override and reports the end of the inspection.
 */
using System;
using System.Collections.Generic;
using VALLANOR.VALLANOR.Scripts.SituationNodeSystem;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Tooltips;
using Syvelio.Player.Common;
using Syvelio.Player.Common.Teleport;
using Syvelio.Player.PC;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Scripts;

[GlobalClass]
public partial class SituationInspectableInteraction : Interaction, IMovementOverride, IActionTooltipsProvider, ITeleportConstraint
{
    /// <summary>
    /// Scales key input into radians of orbit per second, because it is multiplied by the frame
    /// delta.
    /// </summary>
    [Export] private float _wasdPanSensitivity = 3.0f;
    /// <summary>
    /// Sets the orbit sphere's radius, which is used both to read the current elevation and to
    /// place the new position.
    /// </summary>
    [Export] private float _radius = 0.5f;
    [Export] private Node3D _playerMovementReferencePlane;

    private readonly ITeleportService _teleportService = AppServiceLocator.Get<ITeleportService>();
    protected readonly ILocalPlayerService LocalPlayerService = AppServiceLocator.Get<ILocalPlayerService>();
    private readonly IPlatformInfo _platformInfoService = AppServiceLocator.Get<IPlatformInfo>();
    private readonly IActionTooltips _hoveredActionTooltips = new SimpleActionTooltips(
        new TranslatedTooltipData("Tryk E eller venstre mus for at inspicere", null),
        null, null);
    private readonly IActionTooltips _hoveredActionTooltipsWhenInspecting = new SimpleActionTooltips(
        null, new TranslatedTooltipData("Tryk C for at vælge næste situation", null), null);

    public IActionTooltips OptionalActionTooltips { get; } = new SimpleActionTooltips(null, null, null);
    /// <summary>
    /// Shows the inspecting tooltips only while this object is the current movement override.
    /// </summary>
    public IActionTooltips DesiredTooltips =>
        LocalPlayerService.CurrentMovementOverride != this
            ? _hoveredActionTooltips : _hoveredActionTooltipsWhenInspecting;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _playerMovementReferencePlane);
    }

    public override void InteractionInitialize(Interactable self)
    {
        base.InteractionInitialize(self);
        // Registers this object so the interactable reads its tooltips from DesiredTooltips.
        self.HoveredActionTooltipsProvider = this;
    }

    public void OnMovementOverrideRemoved()
    {
        // Paired with OnMovementOverrideAdded so that Apply blocks teleports only while the
        // override is active.
        _teleportService.RemoveTeleportConstraint(this);
    }

    public void OnMovementOverrideAdded()
    {
        _teleportService.AddTeleportConstraint(this);
    }

    protected override void InteractionStart(Interactable self, Transform3D interactorGlobalTransform, Vector3 hitGlobalPosition)
    {
        base.InteractionStart(self, interactorGlobalTransform, hitGlobalPosition);
        // Returning early keeps an inspection that is already running from overwriting the stored
        // return transform with the reference-plane position.
        if (LocalPlayerService.CurrentMovementOverride == this)
            return;

        if (_platformInfoService.HasLocalPlayer && _platformInfoService.IsDesktopDevice)
        {
            TeleportPlayerOneShot(_playerMovementReferencePlane.GlobalPosition,
                _playerMovementReferencePlane.GlobalRotation);
            OnSituationInspectionInteractionChanged?.Invoke(GetParent<Situation>(), true);
            LocalPlayerService.CurrentMovementOverride = this;
        }

        // Stored even when the desktop branch is skipped, and HandleEscape uses it as the return
        // point.
        _originalInteractorGlobalTransform = interactorGlobalTransform;
    }

    /// <summary>
    /// Runs the awaited teleport without blocking the caller, and logs any exception instead of
    /// letting it leave the async void method.
    /// </summary>
    private async void TeleportPlayerOneShot(Vector3 position, Vector3 rotation)
    {
        try
        {
            await _teleportService.TeleportPlayer(position, rotation, true, true);
        }
        catch (Exception err)
        {
            Log.Write(err.ToString(), LogLevel.Error, LogContext.None, true);
        }
    }

    public override void ApplyValues(Interactable self, double delta) { }
    public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties() { yield break; }

    public bool HandleEscape()
    {
        // GetEuler turns the stored basis into the Euler-vector form that was passed from
        // GlobalRotation on entry.
        TeleportPlayerOneShot(_originalInteractorGlobalTransform.Origin,
            _originalInteractorGlobalTransform.Basis.GetEuler());
        LocalPlayerService.CurrentMovementOverride = null;
        OnSituationInspectionInteractionChanged?.Invoke(GetParent<Situation>(), false);
        return true;
    }

    public void PerformMovement(Node3D nodeToMove, Node3D nodeToRotate, double delta, MovementInput input)
    {
        var globalXf = Interactable.GlobalTransform;
        // Maps the player into the interactable's local space so the angles are measured around
        // it.
        var relativePos = globalXf.AffineInverse() * nodeToMove.GlobalPosition;

        // Clamping Y/radius keeps Asin defined when the player sits farther out than the radius.
        // For example, relativePos (0.5, 0, 0) with radius 0.5 gives phi 0 and theta 0.
        var currentPhi = Mathf.Asin(Mathf.Clamp(relativePos.Y / _radius, -1f, 1f));
        var currentTheta = Mathf.Atan2(relativePos.Z, relativePos.X);

        // Opposite keys held together cancel to zero. At delta 0.016 and sensitivity 3, one key
        // adds 0.048 rad per frame.
        var dRight = (AsFloat(input.IsMoveLeftPressed) - AsFloat(input.IsMoveRightPressed))
            * (float)delta * _wasdPanSensitivity;
        var dUp = (AsFloat(input.IsMoveUpPressed || input.IsMoveForwardPressed) -
                   AsFloat(input.IsMoveDownPressed || input.IsMoveBackwardPressed))
            * (float)delta * _wasdPanSensitivity;

        var newTheta = currentTheta + dRight;
        // Elevation is clamped to a fixed range, while the azimuth wraps freely.
        var newPhi = Mathf.Clamp(currentPhi + dUp, -1.5607964f, 1.5607964f);

        // Converts spherical to Cartesian coordinates, so phi 0 and theta 0 give (radius, 0, 0).
        var newRelPos = new Vector3(
            Mathf.Cos(newPhi) * Mathf.Cos(newTheta),
            Mathf.Sin(newPhi),
            Mathf.Cos(newPhi) * Mathf.Sin(newTheta)) * _radius;

        // Transforms the target back into world space and expresses it as a displacement from the
        // current position.
        var delta3 = Interactable.GlobalTransform * newRelPos - nodeToMove.GlobalPosition;

        var space = nodeToMove.GetWorld3D().DirectSpaceState;
        // The move is split into three single-axis calls so that each axis is tried on its own.
        LocalPcPlayerInputHelper.MoveIfAble(space, nodeToMove, delta3 with { Y = 0f, Z = 0f });
        LocalPcPlayerInputHelper.MoveIfAble(space, nodeToMove, delta3 with { X = 0f, Z = 0f });
        LocalPcPlayerInputHelper.MoveIfAble(space, nodeToMove, delta3 with { X = 0f, Y = 0f });

        // Mouse look is applied apart from the orbit and then clamped.
        var deltaRotation = LocalPcPlayerInputHelper.GetDefaultDeltaRotationFromMouseDeltaMotion(input.MouseDeltaMovement);
        nodeToRotate.Rotation += deltaRotation;
        LocalPcPlayerInputHelper.ClampRotation(nodeToRotate);
    }

    private static float AsFloat(bool value) => value ? 1f : 0f;

    /// <summary>
    /// Holds the last C key state so that only the press edge acts, and held-key repeats are
    /// ignored.
    /// </summary>
    private bool _cWasPressed;
    private Transform3D _originalInteractorGlobalTransform;

    public Action OnRequestSituationStateChange;
    /// <summary>
    /// Because it is static, every instance raises this one shared event, and the Situation
    /// argument tells subscribers which one fired.
    /// </summary>
    public static Action<Situation, bool> OnSituationInspectionInteractionChanged;

    public override void _UnhandledInput(InputEvent @event)
    {
        base._UnhandledInput(@event);
        if (@event is not InputEventKey k || k.Keycode != Key.C) return;
        var wasPressed = _cWasPressed;
        _cWasPressed = k.Pressed;
        // A held key sends more pressed events, but wasPressed is then true, so they return here.
        if (!k.Pressed || wasPressed) return;
        if (LocalPlayerService.CurrentMovementOverride != this) return;
        OnRequestSituationStateChange?.Invoke();
    }

    public TeleportResolverData Apply(TeleportResolverData teleportData)
    {
        // Marks every teleport resolved while this constraint is registered as invalid.
        teleportData.IsValid = false;
        return teleportData;
    }
}
