/*
 * A Godot control base for document viewers that passes an item either to a download through the
 * located viewer service (cloud items) or straight to SetupItem (local items), and drives an info
 * panel that shows status text or hides it.
 */
using System;
using System.Threading.Tasks;
using Godot;
using Syvelio.DocumentViewer.Files;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;

namespace Syvelio.DocumentViewer.UI;

public abstract partial class DocumentViewerUI : Control
{
    /// <summary>
    /// Every status method returns silently when this panel has been freed, so messages arriving
    /// after teardown are dropped.
    /// </summary>
    [Export] private ViewerInfoUi _viewerInfoUi;
    private IDocumentViewerService _documentViewerService;

    public override void _Ready()
    {
        _documentViewerService = AppServiceLocator.Get<IDocumentViewerService>();
        AssertionExceptionCustom.AssertNotNull(this, _viewerInfoUi);
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        // Cancels any download registered for this viewer; the null-conditionals skip this when
        // the service or its downloader handle is missing.
        _documentViewerService?.FileDownloaderHandle?.CancelDownloadFile(this);
    }

    public void SetItem(FileItem fileItem)
    {
        if (fileItem.IsCloud)
        {
            _documentViewerService?.FileDownloaderHandle?.DownloadFile(this, fileItem);
        }
        else
        {
            // The returned task is discarded, so SetItem returns before an overriding asynchronous
            // setup finishes.
            SetupItem(fileItem);
        }
    }

    public virtual Task SetupItem(FileItem fileItem)
    {
        // The base setup only hides the info panel; overrides can call it once their content is
        // ready.
        RemoveBlocking();
        return Task.CompletedTask;
    }

    public void SetRetry(Action action)
    {
        if (!IsInstanceValid(_viewerInfoUi)) return;
        _viewerInfoUi.SetRetry(action);
    }

    public void RemoveBlocking()
    {
        if (!IsInstanceValid(_viewerInfoUi)) return;
        _viewerInfoUi.Hide();
    }

    public void SetNotAvailable()
    {
        UpdateInfoUi("File is not available or not accessible.");
    }

    public void SetWaitingForCloudFiles()
    {
        UpdateInfoUi("Waiting for cloud files...");
    }

    public void SetStartDownload()
    {
        UpdateInfoUi("Downloading files...");
    }

    protected void UpdateInfoUi(string text)
    {
        if (!IsInstanceValid(_viewerInfoUi)) return;

        // Showing before updating the text makes a panel hidden by RemoveBlocking visible again.
        _viewerInfoUi.Show();
        _viewerInfoUi.UpdateInfoUI(text);
    }
}
