/*
 * Spawns and removes shared document viewers over Godot multiplayer. Retrieve and deposit events
 * from IDocumentViewerService go by RPC to peer 1. Peer 1 then spawns through the
 * MultiplayerSpawner or frees the node. The spawner's SpawnFunction rebuilds each viewer from a
 * six-element array on every peer, and every spawn is reported back to the service with the node
 * path and the requesting user id. _currentUserRequestingRetrieve is shared state: SpawnNode sets
 * it and OnSpawned reads it, so it holds the user of the most recent spawn.
 */
using System;
using System.Linq;
using Syvelio.DocumentViewer.Files;
using Syvelio.DocumentViewer.SizeSelector;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Inventory;
using Syvelio.Interaction.Common;
using Syvelio.Utilities;
using Godot;
using GodotArray = Godot.Collections.Array;

namespace Syvelio.DocumentViewer;

public partial class DocumentViewerTracker : Node
{
    [Export] private MultiplayerSpawner _fileSpawner;
    [Export] private PackedScene _videoPlayer;
    [Export] private PackedScene _fileViewer;
    [Export] private PackedScene _imageViewer;

    private IDocumentViewerService _documentViewerService;
    private string _currentUserRequestingRetrieve;
    private IPlatformInfo _platformInfo;

    public override void _Ready()
    {
        // The exported spawner and scenes must be assigned, since every spawn depends on them.
        AssertionExceptionCustom.AssertNotNull(this, _fileSpawner);
        AssertionExceptionCustom.AssertNotNull(this, _videoPlayer);
        AssertionExceptionCustom.AssertNotNull(this, _fileViewer);
        AssertionExceptionCustom.AssertNotNull(this, _imageViewer);
        
        _documentViewerService = AppServiceLocator.Get<IDocumentViewerService>();
        _platformInfo = AppServiceLocator.Get<IPlatformInfo>();
        // These handlers are removed in _ExitTree, so the subscriptions stay paired.
        _documentViewerService.OnRetrieveDocument += OnRetrieveDocument;
        _documentViewerService.OnDepositDocument += OnDepositDocument;

        SetupSpawner();
    }

    public override void _ExitTree()
    {
        _documentViewerService.OnRetrieveDocument -= OnRetrieveDocument;
        _documentViewerService.OnDepositDocument -= OnDepositDocument;
    }

    private void SetupSpawner()
    {
        // With a custom spawn function, the array passed to Spawn runs through SpawnNode on the
        // authority and is replicated so remote peers run SpawnNode with the same data.
        _fileSpawner.SpawnFunction = Callable.From<GodotArray, Node>(SpawnNode);
        // Godot raises Spawned only on peers that receive the replicated spawn, so the spawning
        // peer reports through SpawnNodeRpc instead.
        _fileSpawner.Spawned += OnSpawned;
    }

    private void OnSpawned(Node node)
    {
        _documentViewerService.ProvideSpawnNode(new SpawnedNodeProvidedEventData(node.GetPath(),_currentUserRequestingRetrieve));
    }

    private Node SpawnNode(GodotArray spawnParams)
    {
        // The index order must match the array built in SpawnNodeRpc: type, key, position, camera
        // position, user id, size.
        int fileType = spawnParams[0].AsInt32();
        string fileKey = spawnParams[1].AsString();
        Vector3 spawnPosition = spawnParams[2].AsVector3();
        Vector3 spawningPlayerCameraPosition = spawnParams[3].AsVector3();
        _currentUserRequestingRetrieve = spawnParams[4].AsString();
        int size = spawnParams[5].AsInt32();

        Vector3 initialScale = Vector3.One;

        Node documentPlayerScene = GetAssociatedDocumentPlayerScene((FileType)fileType).Instantiate();
        if(documentPlayerScene is Node3D node3D)
        {
            node3D.Position = spawnPosition;
            // useModelFront true turns the model's front toward the camera. The radian Euler
            // angles are converted to degrees, so π/2 becomes 90.
            node3D.RotationDegrees = node3D.Transform.LookingAt(spawningPlayerCameraPosition, null, true).Basis.GetEuler() * (180f / Mathf.Pi);
            // The scale is captured before resizing, so SetSize receives the scene's original
            // scale.
            initialScale = node3D.GetScale();
            // The size factor scales all axes alike: a scale of (1,2,1) with a factor of 1.5 gives
            // (1.5,3,1.5).
            node3D.Scale = GetScale(node3D.GetScale(), (SizeSelectorEnum)size);
        }

        // First() throws if the scene has no SpawnableDocumentViewer child.
        var spawnableDocumentViewers = documentPlayerScene.GetChildrenOfType<SpawnableDocumentViewer>().First();
        spawnableDocumentViewers.SetFileItem((FileType)fileType, fileKey);
        spawnableDocumentViewers.SetSize((SizeSelectorEnum)size, initialScale);

        return documentPlayerScene;
    }

    // Called by client
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void SpawnNodeRpc(int fileType, string fileKey, Vector3 spawnPosition, Vector3 spawningPlayerCameraPosition, string userId, int size)
    {
        // AnyPeer lets clients call this, and CallLocal lets peer 1 run it when it sends the RPC
        // to itself.
        Node spawnedDocumentViewerScene = _fileSpawner.Spawn(new GodotArray(){fileType, fileKey, spawnPosition, spawningPlayerCameraPosition, userId, size});
        // Spawned does not fire on the peer that called Spawn, so that peer reports manually when
        // it has a local player. Without a local player, it skips the report.
        if (spawnedDocumentViewerScene != null && _platformInfo.HasLocalPlayer)
        {
            OnSpawned(spawnedDocumentViewerScene);
        }
    }

    // Where the event is send to
    private void OnRetrieveDocument(Vector3 spawnPosition, Vector3 spawningPlayerCameraPosition, string userId, RetrieveDocumentEventData eventData)
    {
        // Peer id 1 is the server in Godot multiplayer, so every spawn request runs there.
        RpcId(1, MethodName.SpawnNodeRpc, eventData.FileType, eventData.Key, spawnPosition, spawningPlayerCameraPosition, userId, eventData.Size);
    }

    // Called by the client
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void DestroyNodeRpc(string interactablePath)
    {
        Node objectToDestroy = GetNodeOrNull<Node>(interactablePath);
        // Removal is limited to nodes below the spawner's SpawnPath root. A missing node or any
        // other path is logged and ignored.
        if (!IsSpawnedViewerNode(objectToDestroy))
        {
            Log.Write($"Cant destroy {interactablePath} because it is not a spawned document viewer.", LogLevel.Debug);
            return;
        }

        if (objectToDestroy is Interactable interactable)
        {
            // The interaction is stopped on the server before the node is freed.
            interactable.ServerStopInteraction();
        }
        
        objectToDestroy?.QueueFree();
    }

    // Where the event is send to
    private void OnDepositDocument(DepositDocumentEventData eventData)
    {
        RpcId(1, MethodName.DestroyNodeRpc, eventData.InteractableNodePath);
    }
    
    private bool IsSpawnedViewerNode(Node node)
    {
        if (node == null)
        {
            return false;
        }

        Node spawnRoot = _fileSpawner.GetNodeOrNull(_fileSpawner.SpawnPath);
        // IsAncestorOf is false for the root itself, so the spawn root can never be destroyed
        // here.
        return spawnRoot != null && spawnRoot.IsAncestorOf(node);
    }

    private static Vector3 GetScale(Vector3 initialScale, SizeSelectorEnum scale)
    {   
        float selectedSize = SizeSelectorSize.GetSize(scale);
        return new Vector3(initialScale.X * selectedSize, initialScale.Y * selectedSize, initialScale.Z * selectedSize);
    }

    private PackedScene GetAssociatedDocumentPlayerScene(FileType fileType)
    {
        switch (fileType)
        {
            case FileType.Video:
                return _videoPlayer;
            case FileType.Document:
                return _fileViewer;
            case FileType.Image:
                return _imageViewer;
            default:
                // Unknown file types are logged as errors and yield no scene.
                Log.Write("File type not supported", LogLevel.Error);
                return null;
        }
    }
}
