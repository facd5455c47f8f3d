/*
 * Shows one file from the document viewer service's library on a DocumentViewerUI, and toggles a
 * collision shape on every peer while a player interacts with it. _Ready hooks the interactable's
 * start and stop events, fetches the services and calls Init. Init looks up the item by file type
 * and key. If the key is absent, it subscribes itself to the library's load event once, so it
 * retries after loading. SetFileItem must run before _Ready, because Init only runs from _Ready
 * and from that load event.
 */
using Godot;
using Syvelio.DocumentViewer.Files;
using Syvelio.DocumentViewer.SizeSelector;
using Syvelio.DocumentViewer.UI;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction;
using Syvelio.Interaction.Common;
using Syvelio.Player.Common;
using Syvelio.Foundation;

namespace Syvelio.DocumentViewer;

public partial class SpawnableDocumentViewer : Node
{
    [Export] private DocumentViewerUI _documentViewerUi;
    [Export] private Interactable _interactable;
    [Export] private CollisionShape3D _collisionShape3D;

    private IDocumentViewerService _documentViewerService;
    private IPlatformInfo _platformInfo;

    private FileType _fileType;
    private string _key = string.Empty;
    private Vector3 _initialScale = Vector3.One;
    private SizeSelectorEnum _sizeEnum;
    /// <summary>
    /// Set after the first failed lookup, so a second failure logs an error instead of subscribing
    /// to the load event again.
    /// </summary>
    private bool _wasWaitForLibrary = false;

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _documentViewerUi);
        AssertionExceptionCustom.AssertNotNull(this, _collisionShape3D);

        _interactable.OnStart += InteractableOnStart;
        _interactable.OnStop += InteractableOnStop;

        _documentViewerService = AppServiceLocator.Get<IDocumentViewerService>();
        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();

        Init();
    }

    private void InteractableOnStop()
    {
        // Ensure all instances enable the collision
        Rpc(MethodName.EnableCollisionShape3D, true);
    }

    private void InteractableOnStart()
    {
        var remoteInteractor = _interactable.Interactor;
        var remotePlayer = remoteInteractor?.Player;

        // The shape is disabled only when the interacting player is showing the clipboard; a null
        // interactor or player leaves it unchanged.
        if (remotePlayer is { IsShowingClipboard: true })
        {
            Rpc(MethodName.EnableCollisionShape3D, false);
        }
    }

    /// <summary>
    /// AnyPeer with CallLocal lets whichever peer raises the event send the call, and also applies
    /// it on that peer, so all instances keep the same shape state.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void EnableCollisionShape3D(bool enabled)
    {
        if (enabled)
        {
            _collisionShape3D.Disabled = false;
        }
        else
        {
            _collisionShape3D.Disabled = true;
        }
    }

    public override void _ExitTree()
    {
        // Init may have subscribed to OnFileLibraryLoad, and unsubscribing here stops the library
        // from calling Init after this node leaves the tree.
        if (_documentViewerService?.FileLibrary == null)
        {
            return;
        }

        var library = _documentViewerService.FileLibrary;
        library.OnFileLibraryLoad -= Init;
    }

    private void Init()
    {
        _documentViewerUi.SetNotAvailable();

        // Unsubscribing on entry means a retry started by the load event does not stay subscribed
        // for later loads.
        if (_documentViewerService is { FileLibrary: not null })
        {
            _documentViewerService.FileLibrary.OnFileLibraryLoad -= Init;
        }

        // Without a local player nothing is looked up, and the UI stays in the not-available state
        // set above.
        if (!_platformInfo.HasLocalPlayer)
        {
            return;
        }

        var fileDictionary = _documentViewerService?.FileLibrary?.GetFileDictionary(_fileType);

        if (fileDictionary == null)
        {
            Log.Write("File list is null", LogLevel.Error);
            return;
        }

        if (string.IsNullOrEmpty(_key))
        {
            Log.Write("Key is empty, no item selected.", LogLevel.Error);
            return;
        }

        if (!fileDictionary.TryGetValue(_key, out var item))
        {
            if (_documentViewerService?.FileLibrary == null)
            {
                return;
            }

            if (_wasWaitForLibrary)
            {
                // Waiting for library already occurred, and resulting in failure.
                // May be due invalid code, or asset key not found.
                Log.Write("Failed to get file item, Even after library finish loading", LogLevel.Error);
            }
            else
            {
                Log.Write("Failed to get file item, Try to wait for library to finish loading",
                    LogLevel.Debug);
                var library = _documentViewerService.FileLibrary;
                // When loading finishes, Init runs again with _wasWaitForLibrary true, so a miss
                // on that pass is final.
                library.OnFileLibraryLoad += Init;
                _wasWaitForLibrary = true;
                // The UI shows a waiting state until that retry either sets the item or leaves
                // this state in place.
                _documentViewerUi.SetWaitingForCloudFiles();
            }

            return;
        }

        if (item == null)
        {
            Log.Write("File item is null", LogLevel.Error);
            return;
        }

        _documentViewerUi.SetItem(item);
    }

    /// <summary>
    /// Only stores the values; they take effect the next time Init runs.
    /// </summary>
    public void SetFileItem(FileType type, string key)
    {
        _fileType = type;
        _key = key;
    }

    public void SetSize(SizeSelectorEnum sizeEnum, Vector3 initialScale)
    {
        _initialScale = initialScale;
        _sizeEnum = sizeEnum;
    }
}
