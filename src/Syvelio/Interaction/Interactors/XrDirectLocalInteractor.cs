#nullable enable
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Interaction.Drivers.Kit;
using Syvelio.Player.VR;
using Syvelio.Physics;


namespace Syvelio.Interaction.Interactors;


/// <summary>
/// <see cref="LocalInteractor"/> for an in-person avatar. Owns an <see cref="InputConverter"/>
/// (the OpenXR controller translator). Detection is via a tiny sphere query at the controller
/// tip — point-based, so the body rarely blocks it. Dispatches input to an
/// <see cref="IInteractionDriver"/> engaged on the current target: a channel driver where
/// the target has one (<see cref="IProvideVrCarryDriver"/>, <see cref="IProvideVrManipulateDriver"/>)
/// and — for a plain hover-focusable — a plain press on the hovered target as a fallback.
/// Target acquisition, engage/disengage and the live drivers' ticks all run in _Process.
/// </summary>
[GlobalClass]
public partial class XrDirectLocalInteractor : LocalInteractor
{
    /// <summary>
    /// Radius of the spherical query shape around the controller tip. ~5 mm.
    /// </summary>
    private const float OverlapRadius = 0.005f;

    [Export] private XRController3D _controller = null!;

    private readonly InputConverter _inputConverter = new OpenXrControllerInputConverter();

    /// <summary>The open CARRY channel's driver, or <c>null</c> if none engaged.</summary>
    private IInteractionDriver? _carryDriver;

    /// <summary>The open MANIPULATE channel's driver, or <c>null</c> if none engaged.</summary>
    private IInteractionDriver? _manipulateDriver;

    public InputConverter InputConverter => _inputConverter;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _controller);

        _controller.ButtonPressed   += button => _inputConverter.OnButtonPressed(button);
        _controller.ButtonReleased  += button => _inputConverter.OnButtonReleased(button);
        _inputConverter.OnInput     += DispatchInput;
    }

    public override void _Process(double delta)
    {
        base._Process(delta);
        // Target acquisition + driver engage/disengage hang off the per-frame channel request;
        // each live driver ticks in its channel update.
        UpdateCarryChannel(delta);
        UpdateManipulateChannel(delta);
    }

    private void DispatchInput(InputActionTypes button, bool pressed)
    {
        // Live channel drivers consume input first.
        if (_carryDriver != null && _carryDriver.OnInput(button, pressed)) return;
        if (_manipulateDriver != null && _manipulateDriver.OnInput(button, pressed)) return;

        // Trigger = the primary action (mirrors the mouse's left button):
        //   - nothing engaged + something hovered: carry (object) / manipulate (widget) /
        //     plain-press (neither), checked carry-first.
        //   - releasing the trigger ends a plain press.
        if (button != InputActionTypes.VrTriggerClick) return;

        if (pressed)
        {
            // Carry is checked before manipulate, so a target that offers both is always carried
            // when the trigger is pressed.
            if (TryInitiateCarry()) return;
            if (TryInitiateManipulate()) return;
            BeginManipulationOnHovered();
        }
        else
        {
            // Every trigger release reaches this call, even when nothing was pressed, so
            // EndManipulation has to cope with no active plain press.
            EndManipulation();
        }
    }

    /// <summary>
    /// Carry / manipulate decision: carry if the hovered target provides a carry driver
    /// (<see cref="IProvideVrCarryDriver"/>), else manipulate if a manipulate driver can be created
    /// for it. If neither applies, the trigger press (<see cref="DispatchInput"/>) falls through to a
    /// plain press on the hovered target. Returns <c>true</c> iff a channel driver engaged.
    /// </summary>
    private bool TryInitiateCarry()
    {
        RemoteInteractor? remote = RemoteInteractor;
        // Without a remote interactor there is nothing to engage through, so the press drops to a
        // plain press on whatever is hovered.
        if (remote == null) return false;
        if (!TryGetInteractable(out Interactable? target, out Vector3 hitPosition)) return false;

        IInteractionDriver? driver = CreateCarryDriver(target!, remote, hitPosition);
        if (driver == null) return false;

        EngageCarry(remote, target!, hitPosition, driver);
        return true;
    }
    private bool TryInitiateManipulate()
    {
        RemoteInteractor? remote = RemoteInteractor;
        if (remote == null) return false;
        if (!TryGetInteractable(out Interactable? target, out Vector3 hitPosition)) return false;

        IInteractionDriver? driver = CreateManipulateDriver(target!, remote, hitPosition);
        if (driver == null) return false;

        EngageManipulate(remote, target!, hitPosition, driver);
        return true;
    }

    /// <summary>
    /// How this interactor drives a manipulate target: the <see cref="IProvideVrManipulateDriver"/>
    /// contract first; else the shared <see cref="VrRescaleDriver"/> for a rescalable handle with a
    /// <see cref="RescaleLookup"/> match; else <c>null</c> (no driver → act as a plain press).
    /// </summary>
    private IInteractionDriver? CreateManipulateDriver(Interactable target, RemoteInteractor remote, Vector3 hitPosition)
    {
        if (target.Interaction is IProvideVrManipulateDriver providing)
            return providing.CreateVrManipulateDriver(new VrDriverContext(this, remote, target, hitPosition));
        // The group check runs first, so the lookup is only done for nodes in the
        // rescalable_handles group.
        if (target.IsInGroup("rescalable_handles") && RescaleLookup.FindRescaleFor(target) != null)
            return new VrRescaleDriver(new VrDriverContext(this, remote, target, hitPosition));
        return null;
    }

    /// <summary>
    /// How this interactor drives a CARRY target: the <see cref="IProvideVrCarryDriver"/>
    /// contract; <c>null</c> when it provides none (not carryable).
    /// </summary>
    private IInteractionDriver? CreateCarryDriver(Interactable target, RemoteInteractor remote, Vector3 hitPosition)
        => target.Interaction is IProvideVrCarryDriver providing
            ? providing.CreateVrCarryDriver(new VrDriverContext(this, remote, target, hitPosition))
            : null;

    // ----- Live-channel management -----

    private void UpdateCarryChannel(double delta)
    {
        RemoteInteractor? remote = RemoteInteractor;
        // With no remote interactor both channels are torn down, so a driver never outlives its
        // remote.
        if (remote == null) { DisengageCarry(); return; }

        NodePath? requested = remote.CarryRequest;
        if (requested != null)
        {
            if (_carryDriver == null)
            {
                // The request arrives as a path from the remote, so the target is resolved from
                // the scene root; if the node is missing or gives no driver, the channel stays
                // idle and the lookup is retried every frame while the request stands.
                Interactable? target = GetTree().Root.GetNodeOrNull<Interactable>(requested);
                if (target != null)
                {
                    // A remotely requested engage has no controller hit, so the target's own
                    // origin stands in as the hit position.
                    IInteractionDriver? driver = CreateCarryDriver(target, remote, target.GlobalPosition);
                    if (driver != null) EngageCarry(remote, target, target.GlobalPosition, driver);
                }
            }
        }
        else DisengageCarry();

        // The tick runs after any engage in this frame, so a freshly engaged driver gets its first
        // tick in the same frame it engaged.
        _carryDriver?.Tick(delta);
    }

    private void UpdateManipulateChannel(double delta)
    {
        RemoteInteractor? remote = RemoteInteractor;
        if (remote == null) { DisengageManipulate(); return; }

        NodePath? requested = remote.ManipulateRequest;
        if (requested != null)
        {
            if (_manipulateDriver == null)
            {
                Interactable? target = GetTree().Root.GetNodeOrNull<Interactable>(requested);
                if (target != null)
                {
                    IInteractionDriver? driver = CreateManipulateDriver(target, remote, target.GlobalPosition);
                    if (driver != null) EngageManipulate(remote, target, target.GlobalPosition, driver);
                }
            }
        }
        else DisengageManipulate();

        _manipulateDriver?.Tick(delta);
    }
    private void EngageCarry(RemoteInteractor remote, Interactable target, Vector3 hitPosition, IInteractionDriver driver)
    {
        // CARRY: the remote's CarryTarget starts at the target's world transform.
        remote.CarryTarget = target.GlobalTransform;
        // Writing the request here is what keeps UpdateCarryChannel from tearing the channel down
        // on the next frame, since it disengages whenever the request is null.
        remote.CarryRequest = target.GetPath();
        target.StartInteractionLocallyPredicted(remote, remote.GlobalTransform, hitPosition);
        _carryDriver = driver;
        _carryDriver.OnEngage();
    }
    private void EngageManipulate(RemoteInteractor remote, Interactable target, Vector3 hitPosition, IInteractionDriver driver)
    {
        // The manipulate frame keeps the remote's orientation but sits at the grab point, so the
        // driver measures motion from where the tip touched.
        remote.ManipulateTarget = new Transform3D(remote.GlobalBasis, hitPosition);
        remote.ManipulateRequest = target.GetPath();
        target.StartInteractionLocallyPredicted(remote, remote.GlobalTransform, hitPosition);
        _manipulateDriver = driver;
        driver.OnEngage();
    }
    private void DisengageCarry()
    {
        if (_carryDriver != null)
        {
            _carryDriver.OnDisengage();
            _carryDriver = null;
        }
    }
    private void DisengageManipulate()
    {
        if (_manipulateDriver != null)
        {
            _manipulateDriver.OnDisengage();
            _manipulateDriver = null;
        }
    }
    public override Transform3D GetInteractorGlobalTransform() => GlobalTransform;

    /// <summary>
    /// Point-based detect from the controller tip — the single nearest enabled interactable
    /// overlapping a tiny sphere around this interactor (which should be a child of the
    /// controller, so it inherits the controller's transform). No ray, no body.
    /// </summary>
    public override bool TryGetInteractable(out Interactable? interactable, out Vector3 hitPosition)
    {
        PhysicsDirectSpaceState3D spaceState = GetWorld3D().DirectSpaceState;

        var shape = new SphereShape3D { Radius = OverlapRadius };
        var query = new PhysicsShapeQueryParameters3D
        {
            Shape = shape,
            CollideWithAreas = true,
            Transform = Transform3D.Identity.Translated(GlobalPosition),
            CollisionMask = Layers.Interactable,
        };

        // At most 32 overlaps are returned; beyond that some candidates may never be seen, so the
        // nearest one can be missed.
        Godot.Collections.Array<Godot.Collections.Dictionary> hits = spaceState.IntersectShape(query, maxResults: 32);

        // Nearest enabled Interactable to the controller tip.
        Interactable? best = null;
        float bestDist = float.MaxValue;
        foreach (Godot.Collections.Dictionary hit in hits)
        {
            if (hit["collider"].AsGodotObject() is not Interactable i || !i.Enabled) continue;
            // Distance is measured to the interactable's origin, not to the contact point, so a
            // large object whose origin is far off can lose to a smaller one nearby.
            float dist = GlobalPosition.DistanceTo(i.GlobalPosition);
            if (dist >= bestDist) continue;
            bestDist = dist;
            best = i;
        }
        if (best != null)
        {
            interactable = best;
            // Something's there — the hit position is the controller tip.
            hitPosition = GlobalPosition;
            return true;
        }

        interactable = null;
        hitPosition = default;
        return false;
    }

}
