#nullable enable
using System.Collections.Generic;
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Synchronisation;

namespace Syvelio.Interaction.Interactions;

/// <summary>
/// A push-in/push-out button. It is pressed in when an interaction starts on it and
/// stays in until that interaction stops; its position snaps between the two states.
/// </summary>
[GlobalClass]
public partial class ButtonInteraction : Common.Interaction
{
    /// <summary>How far the button travels when pressed (local space).</summary>
    [Export] public Vector3 Offset = Vector3.Back * 0.025f;

    private Vector3 _initialPosition;

    /// <summary>Synchronized via <see cref="GetSynchronizableProperties"/>.</summary>
    [Export] public bool Depressed;

    public override void InteractionInitialize(Common.Interactable self)
    {
        base.InteractionInitialize(self);
        // The rest position is taken once at initialization, so moving the node afterwards without
        // uninitializing and initializing again puts both states off from the new place.
        _initialPosition = self.Position;
        self.OnStart += Press;
        self.OnStop += Release;
    }

    public override void InteractionUninitialize(Common.Interactable self)
    {
        // Re-reading the position here takes the current position, which may still be the pressed
        // one if the button is uninitialized while held in.
        _initialPosition = self.Position;
        self.OnStart -= Press;
        self.OnStop -= Release;
    }

    public override void ApplyValues(Common.Interactable self, double delta)
    {
        // Only the origin is replaced and the rotation and scale are kept; the button snaps
        // straight to a state with no easing, whatever the delta.
        self.Transform = self.Transform with
        {
            Origin = Depressed ? _initialPosition + Offset : _initialPosition
        };
    }

    public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        yield return new SynchronizableProperty(nameof(Depressed), false, this);
    }

    public void Press() => Depressed = true;
    public void Release() => Depressed = false;

}
