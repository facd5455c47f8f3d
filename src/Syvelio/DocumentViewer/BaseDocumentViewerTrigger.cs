/*
 * Base Node3D that drives a document viewer's file tab every frame. Once a subclass supplies a
 * FileTabContentContainer, _Process refreshes the current interactable, toggles the
 * drop-to-deposit hint, and turns one-shot spawn and despawn flags into requests on that
 * container. Subclasses fill in the interactable lookup, the spawn position and the handling of
 * spawned nodes through the virtual hooks. The document viewer and local player info services come
 * from the service locator in _Ready.
 */
using Godot;
using Syvelio.DocumentViewer.UI;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Interaction.Common;
using Syvelio.Inventory;

namespace Syvelio.DocumentViewer;

public partial class BaseDocumentViewerTrigger : Node3D
{
    protected Interactable CurrentInteractable;
    protected LocalInteractor CurrentInteractor;
    protected FileTabContentContainer FileTabContentContainer;
    private IDocumentViewerService _documentViewerService;
    private ILocalPlayerInfoService _localPlayerInfoService;
    /// <summary>
    /// One-shot flags set by subclasses; _Process sends at most one request for each and clears it
    /// in the same frame.
    /// </summary>
    protected bool IsRequestingSpawn { get; set; }
    protected bool IsRequestingDespawn { get; set; }

    public override void _Ready()
    {
        base._Ready();
        _documentViewerService = AppServiceLocator.Get<IDocumentViewerService>();
        _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();

        _documentViewerService.OnSpawnedNodeProvided += OnSpawnedNodeProvided;
    }

    public override void _Process(double delta)
    {
        // Nothing runs until a subclass assigns a live container, since this class never assigns
        // it itself.
        if (FileTabContentContainer == null || !IsInstanceValid(FileTabContentContainer))
        {
            return;
        }

        // Runs first so that the drop hint and any despawn act on this frame's interactable.
        GetInteractable();

        HandleDropToDeposit(FileTabContentContainer);

        if (IsRequestingSpawn)
        {
            RequestSpawn(FileTabContentContainer);
            IsRequestingSpawn = false;
        }

        if (IsRequestingDespawn)
        {
            RequestDespawn(FileTabContentContainer);
            IsRequestingDespawn = false;
        }
    }

    protected virtual void HandleDropToDeposit(FileTabContentContainer fileTabContentContainer)
    {
        if (IsInteractorNotCarrying())
        {
            fileTabContentContainer.ShowDropToDeposit(false);
            return;
        }

        // When the interactor is carrying, or it or its remote interactor is null, the hint is
        // shown only while a valid interactable exists; otherwise it keeps its last state.
        if (CurrentInteractable != null && IsInstanceValid(CurrentInteractable))
        {
            fileTabContentContainer.ShowDropToDeposit(true);
        }
    }

    private void RequestSpawn(FileTabContentContainer fileTabContentContainer)
    {
        // The success flag is discarded, so clientId is passed on whether or not the lookup
        // worked, and the active camera's global position is sent as the player position.
        _ = _localPlayerInfoService.TryGetId(out var clientId);
        var playerPosition = GetViewport().GetCamera3D().GlobalPosition;
        fileTabContentContainer.RequestSpawn(GetSpawnPosition(), playerPosition, clientId);
    }

    private void RequestDespawn(FileTabContentContainer fileTabContentContainer)
    {
        if (CurrentInteractable == null || !IsInstanceValid(CurrentInteractable))
        {
            return;
        }
        fileTabContentContainer.RequestDespawn(CurrentInteractable.GetPath());
        // Cleared so that a repeated despawn does nothing until GetInteractable finds a new
        // target.
        CurrentInteractable = null;
    }

    protected virtual void OnSpawnedNodeProvided(SpawnedNodeProvidedEventData obj) { }

    protected virtual void GetInteractable() { }

    protected virtual Vector3 GetSpawnPosition()
    {
        return Vector3.Zero;
    }

    protected virtual bool IsInteractorNotCarrying()
    {
        // True only when a remote interactor exists and is not carrying; a null interactor or
        // remote interactor gives false.
        return CurrentInteractor?.RemoteInteractor is { IsCarrying: false };
    }
}
