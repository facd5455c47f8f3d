/*
 * An XR trigger that links a pointer and a local direct interactor to the base trigger's spawn and
 * despawn requests. Pointer events locate and cache a FileTabContentContainer relative to the
 * target's parent, register this trigger as hovered on enter and unregister it on exit. On move it
 * requests a spawn when it is the only hovered trigger, otherwise it cancels the spawn, and it
 * requests a despawn when the deposit area was hovered and nothing is carried. Interactor events
 * record a held interactable that contains a SpawnableDocumentViewer, and a spawned node requested
 * by this controller becomes a carry request for the matching user.
 */
using Syvelio.DocumentViewer.UI;
using Syvelio.Inventory;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactors;
using Syvelio.Utilities;
using Godot;
using System;
using System.Linq;
using Syvelio.UI.Pointer;

namespace Syvelio.DocumentViewer;

public partial class XrDocumentViewerTrigger : BaseDocumentViewerTrigger
{
    [Export] private XrPointer _xrPointer;
    [Export] private XrDirectLocalInteractor _localInteractor;

    /// <summary>
    /// A per-frame copy of the container's deposit-hover flag; HandlePointerMoved reads this copy
    /// instead of the live property.
    /// </summary>
    private bool _wasInsideDeposit;
    /// <summary>
    /// Path relative to the event target's parent, empty until a visible container is first found.
    /// </summary>
    private string _fileTabContentContainerPath = string.Empty;
    /// <summary>
    /// Marks spawns requested by this trigger's move handling, so OnSpawnedNodeProvided acts only
    /// on those and clears it after the first provided node.
    /// </summary>
    private bool _isControllerRequestingSpawn;

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _xrPointer);
        AssertionExceptionCustom.AssertNotNull(this, _localInteractor);

        _xrPointer.PointingEvent += XrPointerOnPointingEvent;

        // The local interactor's RemoteInteractor later receives carry requests and is checked for
        // carrying state.
        CurrentInteractor = _localInteractor;
        CurrentInteractor.OnInteract += CurrentInteractorOnOnInteract;
        CurrentInteractor.OnInteractStop += CurrentInteractorOnOnInteractStop;
    }

    private void CurrentInteractorOnOnInteractStop()
    {
        if (FileTabContentContainer is null) return;
        if (!IsInstanceValid(FileTabContentContainer)) return;

        FileTabContentContainer.ShowDropToDeposit(false);
        // Clearing the interactable stops HandleDropToDeposit from showing the deposit hint.
        CurrentInteractable = null;
    }

    private void CurrentInteractorOnOnInteract()
    {
        if (!_localInteractor.TryGetInteractable(out Interactable interactable, out _)) return;

        var spawnableDocumentViewers = HierarchyUtils.GetChildrenOfType<SpawnableDocumentViewer>(interactable, false);

        // Interactables without such a child leave CurrentInteractable unchanged.
        if (spawnableDocumentViewers.Length > 0)
        {
            CurrentInteractable = interactable;
        }
    }

    public override void _Process(double delta)
    {
        base._Process(delta);

        if (FileTabContentContainer is not null)
        {
            _wasInsideDeposit = FileTabContentContainer.IsMouseInsideDropToDeposit;
        }
    }

    private void XrPointerOnPointingEvent(XrPointerEvent @event)
    {
        if (!IsInstanceValid(@event.Target)) return;

        // True when a path is cached but the target's parent has no FileTabContentContainer there,
        // so the event is ignored.
        if (CheckFileTabContentContainerByPath(@event)) return;

        // An event that has no live container first locates and caches it; hover handling
        // proceeds with the same event once a container is found.
        if (FileTabContentContainer is null || !IsInstanceValid(FileTabContentContainer))
        {
            FindFileTabContentContainer(@event);
            if (FileTabContentContainer is null || !IsInstanceValid(FileTabContentContainer)) return;
        }

        if (@event.EventType == XrPointerEvent.Type.Entered)
        {
            AddOrRemoveHoveredTriggers(FileTabContentContainer, isAdd: true, isRemove: false);
        }

        if (@event.EventType == XrPointerEvent.Type.Moved)
        {
            HandlePointerMoved(FileTabContentContainer);
        }

        if (@event.EventType == XrPointerEvent.Type.Exited)
        {
            AddOrRemoveHoveredTriggers(FileTabContentContainer, isAdd: false, isRemove: true);
        }
    }

    private bool CheckFileTabContentContainerByPath(XrPointerEvent @event)
    {
        return !string.IsNullOrEmpty(_fileTabContentContainerPath) &&
               (!@event.Target.GetParent().HasNode(_fileTabContentContainerPath) ||
                @event.Target.GetParent().GetNode(_fileTabContentContainerPath) is not UI.FileTabContentContainer);
    }

    private void AddOrRemoveHoveredTriggers(FileTabContentContainer fileTabContentContainer, bool isAdd = false, bool isRemove = false)
    {
        // Both branches check membership, so repeated Entered or Exited events never add
        // duplicates or fail to remove.
        if (isAdd && !fileTabContentContainer.HoveredTriggers.Contains(this))
        {
            fileTabContentContainer.HoveredTriggers.Add(this);
        }

        if (isRemove && fileTabContentContainer.HoveredTriggers.Contains(this))
        {
            fileTabContentContainer.HoveredTriggers.Remove(this);
        }
    }

    private void FindFileTabContentContainer(XrPointerEvent @event)
    {
        if (string.IsNullOrEmpty(_fileTabContentContainerPath))
        {
            // Only a visible container is taken; when none is visible nothing is cached and the
            // next event searches again.
            FileTabContentContainer = HierarchyUtils.GetChildrenOfType<FileTabContentContainer>(@event.Target.GetParent(), true).FirstOrDefault(x => x.IsVisibleInTree());

            if (FileTabContentContainer is not null)
            {
                _fileTabContentContainerPath = @event.Target.GetParent().GetPathTo(FileTabContentContainer);
            }
        }
        else
        {
            // The earlier path check already returned for a missing or wrongly typed node, so this
            // lookup reaches an existing container.
            FileTabContentContainer = @event.Target.GetParent().GetNode<FileTabContentContainer>(_fileTabContentContainerPath);
        }
    }

    private void HandlePointerMoved(FileTabContentContainer fileTabContentContainer)
    {
        if (fileTabContentContainer.CurrentFileButton is not null)
        {
            // For example, with two controllers hovering the same container the count is 2 and the
            // spawn is cancelled.
            if (fileTabContentContainer.HoveredTriggers.Count == 1)
            {
                IsRequestingSpawn = true;
                _isControllerRequestingSpawn = true;
            }
            else
            {
                fileTabContentContainer.CancelSpawn();
            }
        }

        if (_wasInsideDeposit)
        {
            // The property pattern is also false when RemoteInteractor is null, so no despawn is
            // requested then.
            if (CurrentInteractor?.RemoteInteractor is { IsCarrying: false })
            {
                IsRequestingDespawn = true;
                fileTabContentContainer.ShowDropToDeposit(false);
            }
        }
    }

    protected override void OnSpawnedNodeProvided(SpawnedNodeProvidedEventData eventData)
    {
        if (!_isControllerRequestingSpawn) return;

        // Only the interactor whose player matches the spawning user takes the node as a carry
        // request.
        if (CurrentInteractor is not null && CurrentInteractor.RemoteInteractor is not null &&
            CurrentInteractor.RemoteInteractor.Player.UserId == eventData.UserId)
        {
            CurrentInteractor.RemoteInteractor.CarryRequest = eventData.SpawnedNode;
        }

        // Cleared even when no user matched, so a later spawn from another request is not taken.
        _isControllerRequestingSpawn = false;
    }

    /// <summary>
    /// Left empty because the interactable is set from the interactor's OnInteract event instead.
    /// </summary>
    protected override void GetInteractable()
    {
    }

    protected override void HandleDropToDeposit(FileTabContentContainer fileTabContentContainer)
    {
        if (CurrentInteractable is not null && IsInstanceValid(CurrentInteractable))
        {
            fileTabContentContainer.ShowDropToDeposit(true);
        }
    }

    protected override Vector3 GetSpawnPosition()
    {
        // Falls back to the world origin when no interactor is assigned.
        return CurrentInteractor?.GlobalPosition ?? Vector3.Zero;
    }
}
