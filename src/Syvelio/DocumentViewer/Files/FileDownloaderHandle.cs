/*
 * Hands out FileDownloader instances to document viewer UIs and keeps those UIs in step. There is
 * one active downloader per FileItem, keyed by object reference because FileItem does not override
 * equality. Several UIs can bind to the same downloader, so a second request for an item already
 * in flight just joins it. Finished downloaders go back to a standby queue for reuse, while failed
 * ones stay registered so a later request or a Retry action restarts them. While in the tree, the
 * node registers itself with the document viewer service.
 */
using System.Collections.Generic;
using Godot;
using Syvelio.DocumentViewer.UI;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.DocumentViewer.Files;

public partial class FileDownloaderHandle : Node
{
    /// <summary>
    /// Items whose download has started and not yet succeeded, including failed ones waiting for a
    /// retry.
    /// </summary>
    private Dictionary<FileItem, FileDownloader> _fileDownloadersQueue = [];
    private Queue<FileDownloader> _standByFileDownloaderQueue = [];
    private CloudFilesHandler _cloudFilesHandler = new();
    /// <summary>
    /// Each UI is bound to at most one downloader. Dictionary.Add throws if a UI that is still
    /// bound asks again, so the UI must be cancelled or completed first.
    /// </summary>
    private Dictionary<DocumentViewerUI, FileDownloader> _fileDownloaderBinds = [];
    private IDocumentViewerService? _documentViewerService;
    
    public override void _EnterTree()
    {
        _documentViewerService = AppServiceLocator.Get<IDocumentViewerService>();
        _documentViewerService.FileDownloaderHandle = this;
    }

    public override void _ExitTree()
    {
        if (_documentViewerService?.FileDownloaderHandle == this)
        {
            _documentViewerService.FileDownloaderHandle = null;
        }
    }
    
    public void DownloadFile(DocumentViewerUI docViewerUi, FileItem fileItem)
    {
        docViewerUi.SetStartDownload();
        if (_fileDownloadersQueue.TryGetValue(fileItem, out var fileDownloader))
        {
            _fileDownloaderBinds.Add(docViewerUi, fileDownloader);
            // A failed downloader has IsDownloading cleared by its failure wrapper, so falling
            // through to the retry below means the last attempt failed.
            if (fileDownloader.IsDownloading)
                return;

            var boundUIs = GetBoundDocViewerUIs(fileDownloader);
            foreach (var ui in boundUIs)
            {
                ui.SetStartDownload();
            }
            fileDownloader.RetryDownload();
            return;
        }
            
        // Items without a local path or cloud Id are dropped silently, after the UI has already
        // been told the download started.
        if (string.IsNullOrEmpty(fileItem.Path) || string.IsNullOrEmpty(fileItem.Id))
            return;

        if (!_standByFileDownloaderQueue.TryDequeue(out fileDownloader))
        {
            fileDownloader = new FileDownloader(this, _cloudFilesHandler);
        }

        _fileDownloadersQueue.Add(fileItem, fileDownloader);
        _fileDownloaderBinds.Add(docViewerUi, fileDownloader);

        // On success, the item entry is removed and the downloader returns to standby before the
        // bound UIs are notified. On failure, both the entry and the bindings stay in place.
        fileDownloader.DownloadFile(fileItem, (downloadedFileItem) =>
        {
            _fileDownloadersQueue.Remove(downloadedFileItem);
            _standByFileDownloaderQueue.Enqueue(fileDownloader);
            ProcessOnDownloadComplete(fileDownloader, downloadedFileItem);
        }, (_) => ProcessOnDownloadFailed(fileDownloader));
    }

    public void CancelDownloadFile(DocumentViewerUI docViewerUi)
    {
        _fileDownloaderBinds.Remove(docViewerUi);
    }
    
    private void ProcessOnDownloadFailed(FileDownloader fileDownloader)
    {
        var boundDocUIs = GetBoundDocViewerUIs(fileDownloader);
        foreach(var ui in boundDocUIs)
        {
            // Every bound UI gets the same retry action, which resets all of them to the
            // downloading state, not just the pressed one. The list is the one captured when the
            // failure was handled.
            ui.SetRetry(() =>
            {
                foreach (var delegateUI in boundDocUIs)
                {
                    delegateUI.SetStartDownload();
                }
                fileDownloader.RetryDownload();
            });
        }
    }

    private void ProcessOnDownloadComplete(FileDownloader fileDownloader, FileItem fileItem)
    {
        var boundDocUIs = GetBoundDocViewerUIs(fileDownloader);
        foreach(var ui in boundDocUIs)
        {
            ui.SetupItem(fileItem);
            // Unbinding here lets the same UI request another download later without a duplicate
            // key.
            _fileDownloaderBinds.Remove(ui);
        }
    }

    private List<DocumentViewerUI> GetBoundDocViewerUIs(FileDownloader fileDownloader)
    {
        List<DocumentViewerUI> boundDocUIs = [];
        foreach (var kvp in _fileDownloaderBinds)
        {
            if (kvp.Value == fileDownloader)
            {
                boundDocUIs.Add(kvp.Key);
            }
        }
        return boundDocUIs;
    }
}
