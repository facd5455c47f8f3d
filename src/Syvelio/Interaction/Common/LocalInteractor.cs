using System;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Interaction.Common;

namespace Syvelio.Interaction.Common;

/// <summary>
/// Client-side interactor base class. Receives input from a LocalPlayer's inputs and accordingly
/// attempts to manipulate {@link Interactable}s
/// </summary>
[GlobalClass]
public abstract partial class LocalInteractor : Node3D
{
    public delegate void InteractableEventArgs(Interactable hovered);
    
    /// <summary>
    /// When the player starts hovering over an interactable.
    /// </summary>
    public event InteractableEventArgs OnHover;
    
    /// <summary>
    /// When the player stops hovering over an interactable.
    /// </summary>
    public event InteractableEventArgs OnUnhover;
    
    /// <summary>
    /// When the player indicates they are actively interacting with a hovered interactable.
    /// For example if they press E on a PC with a hovered interactable.
    /// </summary>
    public event Action OnInteract;
    
    /// <summary>
    /// When the player indicates they have stopped interacting with a hovered interactable.
    /// For example if they release E on a PC with a hovered interactable.
    /// </summary>
    public event Action OnInteractStop;

    public RemoteInteractor RemoteInteractor;
    private IAppEventService _appEventService;
    public Interactable CurrentHover { get; protected set; }

    /// <summary>
    /// The service is looked up on every tree entry and unsubscribed on exit, so re-parenting does
    /// not leave duplicate handlers.
    /// </summary>
    public override void _EnterTree()
    {
        base._EnterTree();
        _appEventService = AppServiceLocator.Get<IAppEventService>();
        _appEventService.OnInteractionStarted += OnInteractionStarted;
        _appEventService.OnInteractionEnded += OnInteractionEnded;
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        _appEventService.OnInteractionStarted -= OnInteractionStarted;
        _appEventService.OnInteractionEnded -= OnInteractionEnded;
    }

    private void OnInteractionStarted(RemoteInteractor obj)
    {
        // The service raises events for every interactor; only our own RemoteInteractor is
        // forwarded, and nothing is forwarded while it is unset.
        if (RemoteInteractor == obj)
        {
            OnInteract?.Invoke();
        }
    }

    private void OnInteractionEnded(RemoteInteractor obj)
    {
        if (RemoteInteractor == obj)
        {
            OnInteractStop?.Invoke();
        }
    }

    public override void _Process(double delta)
    {
        base._Process(delta);
        CheckForCurrentHovers();
    }

    private void CheckForCurrentHovers()
    {
        // Runs every frame; hover and unhover are raised only on change, never repeated for the
        // same target.
        if (TryGetInteractable(out var hover, out var hitPos))
        {
            if (hover != CurrentHover)
            {
                // The previous hover may have been freed, so it is unhovered only if still a live
                // instance.
                if(GodotObject.IsInstanceValid(CurrentHover))
                {
                    CurrentHover.Unhover();
                    OnUnhover?.Invoke(CurrentHover);
                }
                    
                hover.Hover();
                OnHover?.Invoke(hover);
                CurrentHover = hover;
            }
        }
        else if (GodotObject.IsInstanceValid(CurrentHover))
        {
            CurrentHover.Unhover();
            OnUnhover?.Invoke(CurrentHover);
            CurrentHover = null;
        }
    }

    /// <summary>
    /// Returns whether an interaction was started.
    /// </summary>
    public bool BeginManipulationOnHovered()
    {
        // Without a RemoteInteractor there is nowhere to send the request, so nothing starts.
        if (!GodotObject.IsInstanceValid(RemoteInteractor))
            return false;
        // The raycast is repeated here rather than trusting CurrentHover, so the hit position is
        // from this frame.
        if (!TryGetInteractable(out var interactable, out var hitPosition))
            return false;

        //Set these right away - no need to wait for the replicator.
        RemoteInteractor.ManipulateTarget = new Transform3D(RemoteInteractor.GlobalBasis, hitPosition);
        RemoteInteractor.ManipulateRequest = interactable.GetPath();

        // The start is predicted locally so the player sees the grab before the server confirms
        // it.
        interactable.StartInteractionLocallyPredicted(RemoteInteractor, RemoteInteractor.GlobalTransform, hitPosition);

        return true;
    }
    
    public void EndManipulation()
    {
        if (!GodotObject.IsInstanceValid(RemoteInteractor))
            return;
        
        // Clearing the request releases whatever IsRequestedBy matched, since the path no longer
        // compares equal.
        RemoteInteractor.ManipulateRequest = null;

        //Might not be, but at any rate we're trying to release anything being held.
    }

    public abstract bool TryGetInteractable([NotNullWhen(true)] out Interactable interactable, out Vector3 hitPosition);
    public abstract Transform3D GetInteractorGlobalTransform();
}
