using Godot;
using System.Linq;
using Godot.Collections;
using Syvelio.Interaction.Common;
using System.Collections.Generic;
using Syvelio.Physics;

namespace Syvelio.Interaction.InteractionAreas;

/// <summary>
/// Specialized collision area for detecting proximity and interactions between <see cref="Interactable"/> and <see cref="Interactor"/> objects. Represents an area within which those objects can interact.
/// </summary>
[GlobalClass]
public partial class ProximityArea3D : BaseProximityArea3D
{
    /// <summary>
    /// Delegate representing an event handler for handling proximity when an <see cref="Interactable"/> object enters the proximity area.
    /// </summary>
    /// <param name="interactable">The <see cref="Interactable"/> object that has entered the proximity area.</param>
    public delegate void ProximityAreaEventArgs(Interactable interactable);

    /// <summary>
    /// Event triggered when an interactable object enters the interactor area.
    /// </summary>
    public event ProximityAreaEventArgs OnEnterProximityArea;

    /// <summary>
    /// Event handler for handling proximity when an <see cref="Interactable"/> object exits the proximity area.
    /// </summary>
    public event ProximityAreaEventArgs OnExitProximityArea;

    /// <summary>
    /// Entries stay in arrival order; Enter adds without a duplicate check, so a body reported
    /// entering twice appears twice, and Exit removes only one occurrence.
    /// </summary>
    public Array<Interactable> ObjectsInArea { get; private set; } = new Array<Interactable>();

    public override void _EnterTree()
    {
        base._EnterTree();

        // OR keeps any layers set in the editor and adds this layer and mask bit instead of
        // replacing them.
        CollisionLayer |= Layers.InteractionArea;
        CollisionMask |= Layers.Interactable;
    }


    /// <summary>
    /// Entry needs at least one shared group name, so an area or interactable with no groups never
    /// registers anything.
    /// </summary>
    protected override bool CheckEnter(object body)
    {
        return body is Interactable interactable // Check if the body is an Interactable
            && GetGroups().Intersect(interactable.GetGroups()).Any() // Check if the interactable is in the same group as the interactor
            && IsValidInteractableForArea(interactable, interactable.Interactor); // Check if the interactable is valid for the area.
    }

    /// <summary>
    /// Checks whether the given interactable object is valid for the area.
    /// </summary>
    /// <param name="interactable">The interactable object to check.</param>
    /// <returns>True if the interactable object is valid for the area, otherwise false.</returns>
    protected virtual bool IsValidInteractableForArea(Interactable interactable, RemoteInteractor interactor)
    {
        // Default accepts every interactable; subclasses narrow entry here, and the interactor
        // passed may be null.
        return true;
    }

    /// <summary>
    /// Exit skips the validity check, so an object that stopped passing it can still leave and be
    /// removed from the list.
    /// </summary>
    protected override bool CheckExit(object body)
    {
        return body is Interactable interactable // Check if the body is an Interactable
            && GetGroups().Intersect(interactable.GetGroups()).Any(); // Check if the interactable is in the same group as the interactor
    }

    protected override void Enter(object input)
    {
        if (input is not Interactable interactable)
        {
            return;
        }

        ObjectsInArea.Add(interactable);
        // The list is updated before the event fires, so handlers already see the object in
        // ObjectsInArea.
        OnEnterProximityArea?.Invoke(interactable);
    }

    protected override void Exit(object input)
    {
        if (input is not Interactable interactable)
        {
            return;
        }

        ObjectsInArea.Remove(interactable);
        OnExitProximityArea?.Invoke(interactable);
    }
}
