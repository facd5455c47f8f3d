/*
 * Declares the document viewer service: methods for depositing and retrieving documents and for
 * providing spawned nodes, events with matching payloads, and settable file library, loader and
 * downloader handle.
 */
using System;
using Godot;
using Syvelio.DocumentViewer.Files;
using Syvelio.DocumentViewer.PdfConverter;
using Syvelio.Inventory;

namespace Syvelio.DocumentViewer;

public interface IDocumentViewerService {
    /// <summary>
    /// This event's arguments run spawn position, camera position, user id and then event data,
    /// whereas RetrieveDocument takes the event data first.
    /// </summary>
    public event Action<Vector3, Vector3, string, RetrieveDocumentEventData> OnRetrieveDocument;
    public event Action<DepositDocumentEventData> OnDepositDocument;
    public event Action<SpawnedNodeProvidedEventData> OnSpawnedNodeProvided;
    public void DepositDocument(DepositDocumentEventData depositItemEventData);
    public void RetrieveDocument(RetrieveDocumentEventData eventData, Vector3 spawnPosition, Vector3 spawningPlayerCameraPosition, string userId);
    public void ProvideSpawnNode(SpawnedNodeProvidedEventData spawnNode);

    public FileLibrary FileLibrary { get; set; }
    public FileLoader FileLoader { get; set; }

    public FileDownloaderHandle FileDownloaderHandle { get; set; }
}
