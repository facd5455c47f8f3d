using Godot;
using Syvelio.DocumentViewer.UI;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactors;
using Syvelio.Inventory;
using Syvelio.Utilities;
using System.Linq;

namespace Syvelio.DocumentViewer
{
    /// <summary>
    /// PC (mouse / keyboard / gamepad) pickup trigger. Picks up the inspected document
    /// the moment the player clicks a request button in the clipboard tab — a single click
    /// spawns the matching document and hands it to the player's carry request.
    /// </summary>
    public partial class PcDocumentViewerTrigger : BaseDocumentViewerTrigger
    {
        [Export] private PcRayLocalInteractor _pcRayLocalInteractor;

        [Export] protected Control ClipboardRoot;

        private FileTabContentContainer _boundTabUi;

        public override void _Ready()
        {
            base._Ready();

            AssertionExceptionCustom.AssertNotNull(this, ClipboardRoot);
            AssertionExceptionCustom.AssertNotNull(this, _pcRayLocalInteractor);
        }

        public override void _Process(double delta)
        {
            // The tab UI can be built or rebuilt after this node is ready, so binding is retried
            // every frame until a live instance is found; handlers subscribe only once per bound
            // instance.
            if (_boundTabUi == null || !GodotObject.IsInstanceValid(_boundTabUi))
            {
                var tabUi = HierarchyUtils.GetChildrenOfType<FileTabContentContainer>(ClipboardRoot, true)
                                          .FirstOrDefault();
                if (tabUi != null)
                {
                    tabUi.FileButtonPressed += OnFileButtonPressed;
                    tabUi.DepositZoneClicked += OnDepositZoneClicked;
                    _boundTabUi = tabUi;
                }
            }

            UpdateDepositVisual();
        }

        private void OnFileButtonPressed(FileButton button)
        {
            var remoteInteractor = _pcRayLocalInteractor.RemoteInteractor;
            // No remote interactor means no player identity yet, so the click is ignored rather
            // than spawning an unowned document.
            if (remoteInteractor == null)
            {
                return;
            }

            var userId = remoteInteractor.Player.UserId;

            // The camera position is passed with the spawn point, so the spawn request carries
            // where the player is viewing from.
            _boundTabUi?.RequestSpawn(
                GetSpawnPosition(),
                GetViewport().GetCamera3D().GlobalPosition,
                userId
            );
        }

        /// <summary>
        /// Routes the deposit-zone press to a despawn of whatever document is currently
        /// carried. No-op if nothing is carried or the carried interactable is not a document.
        /// </summary>
        private void OnDepositZoneClicked()
        {
            var remoteInteractor = _pcRayLocalInteractor.RemoteInteractor;
            if (remoteInteractor == null)
            {
                return;
            }

            var carried = ResolveCarried(remoteInteractor);
            if (carried == null || !IsDocument(carried))
            {
                return;
            }

            // The despawn is keyed by node path, the same form the carry request stores.
            _boundTabUi?.RequestDespawn(carried.GetPath());

            // The carry request is cleared after the despawn request, because the path is read
            // from it before it is dropped.
            remoteInteractor.CarryRequest = null;
        }

        /// <summary>
        /// Surfaces the "drop to deposit" frame while a document is being carried,
        /// and clears it the instant it's not. Cheap per-frame poll keyed off the carry
        /// state — the tab UI doesn't need to know about interactors.
        /// </summary>
        private void UpdateDepositVisual()
        {
            if (_boundTabUi == null || !GodotObject.IsInstanceValid(_boundTabUi))
            {
                return;
            }

            var remoteInteractor = _pcRayLocalInteractor.RemoteInteractor;
            // Any failure along the chain (no interactor, nothing carried, stale path,
            // non-document) hides the deposit frame.
            var carryingDocument = remoteInteractor != null
                && ResolveCarried(remoteInteractor) is { } carried
                && IsDocument(carried);

            _boundTabUi.ShowDropToDeposit(carryingDocument);
        }

        /// <summary>
        /// Resolves the path-based carry request to the actual node, returning null when nothing
        /// is being carried or the path no longer resolves.
        /// </summary>
        private Interactable ResolveCarried(RemoteInteractor remote)
        {
            var path = remote.CarryRequest;
            return path == null
                ? null
                : GetTree().Root.GetNodeOrNull<Interactable>(path);
        }

        /// <summary>
        /// Identifies a document by its <see cref="SpawnableDocumentViewer"/> child — the
        /// marker only documents carry. Every other interactable returns false.
        /// </summary>
        private static bool IsDocument(Interactable interactable)
        {
            // Only direct children are checked, so a viewer nested deeper does not mark the
            // interactable as a document.
            return HierarchyUtils.GetChildrenOfType<SpawnableDocumentViewer>(interactable, false).Length > 0;
        }

        protected override void OnSpawnedNodeProvided(SpawnedNodeProvidedEventData eventData)
        {
            var remoteInteractor = _pcRayLocalInteractor.RemoteInteractor;
            // Spawn results reach every trigger in the shared scene, so only the player whose user
            // id made the request takes the node as their carry request.
            if (remoteInteractor == null || remoteInteractor.Player.UserId != eventData.UserId)
            {
                return;
            }

            remoteInteractor.CarryRequest = eventData.SpawnedNode;
        }

        protected override Vector3 GetSpawnPosition()
        {
            var cameraPosition = _pcRayLocalInteractor.GlobalPosition;
            var cameraTransform = _pcRayLocalInteractor.GlobalTransform;

            // Godot cameras look down their local -Z, so this puts the spawn 0.75 units in front
            // of the interactor along its view direction, e.g. a camera at the origin facing -Z
            // spawns at (0, 0, -0.75).
            return cameraPosition + cameraTransform.Basis.Z * -0.75f;
        }
    }
}
