/*
 * Relays document requests as events: each method raises its matching event, or does nothing when
 * no handler is subscribed. DocumentViewerTracker subscribes to the retrieve and deposit events to
 * forward them to the server, and calls ProvideSpawnNode after a viewer has spawned. The three
 * properties are plain settable slots with no logic.
 */
using System;
using Syvelio.DocumentViewer.Files;
using Syvelio.DocumentViewer.PdfConverter;
using Syvelio.Inventory;
using Godot;

namespace Syvelio.DocumentViewer;

public class DocumentViewerService : IDocumentViewerService
{
    public FileLibrary FileLibrary { get; set; }
    public FileLoader FileLoader { get; set; }
    public FileDownloaderHandle FileDownloaderHandle { get; set; }
    
    public event Action<Vector3, Vector3, string, RetrieveDocumentEventData> OnRetrieveDocument;
    public event Action<DepositDocumentEventData> OnDepositDocument;
    public event Action<SpawnedNodeProvidedEventData> OnSpawnedNodeProvided;

    public void DepositDocument(DepositDocumentEventData depositItemEventData)
    {
        OnDepositDocument?.Invoke(depositItemEventData);
    }

    public void RetrieveDocument(RetrieveDocumentEventData eventData, Vector3 spawnPosition, Vector3 spawningPlayerCameraPosition, string userId)
    {
        // The parameter order differs from the event: eventData comes first here but last in the
        // invocation, after the positions and the user id.
        OnRetrieveDocument?.Invoke(spawnPosition, spawningPlayerCameraPosition, userId, eventData);
    }

    public void ProvideSpawnNode(SpawnedNodeProvidedEventData spawnNode)
    {
        OnSpawnedNodeProvided?.Invoke(spawnNode);
    }
}
