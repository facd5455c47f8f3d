/*
 * Downloads one cloud file at a time to its local path through a Godot HttpRequest node, which it
 * adds as a child of the given parent. DownloadFile stores the item and the callbacks.
 * RequestDownload then asks the cloud handler for the file's metadata. If a local copy of the
 * expected size exists it reports success at once; otherwise it starts the HTTP request. The
 * node's RequestCompleted signal lands in OnDownloadCompleted, which writes the body to disk and
 * fires the success or failure callback. IsDownloading is set when a request starts and cleared by
 * logging wrappers that run before the caller's callbacks.
 */
using System;
using System.Threading.Tasks;
using Godot;
using Syvelio.Foundation.Observability;
using Syvelio.Cloud.Models;

namespace Syvelio.DocumentViewer.Files;

public class FileDownloader
{
    /// <summary>
    /// The HttpRequest is attached to the parent once here and reused for every download this
    /// instance performs, so it stays in the scene tree where it can process requests.
    /// </summary>
    public FileDownloader(Node parent, CloudFilesHandler cloudFilesHandler)
    {
        _cloudFilesHandler = cloudFilesHandler;
        _http = new HttpRequest();
        parent.AddChild(_http);
        _http.RequestCompleted += OnDownloadCompleted;
    }
    
    public bool IsDownloading { get; set; } = false;
    private Action<FileItem>? _onSuccess;
    private Action<FileItem>? _onFail;
    private CloudFilesHandler _cloudFilesHandler;
    private HttpRequest _http;
    /// <summary>
    /// Item of the latest DownloadFile call; RetryDownload and the completion handler both read it.
    /// </summary>
    private FileItem? _downloadedFileItem;

    public void DownloadFile(FileItem fileItem, Action<FileItem> onSuccess, Action<FileItem>? onFail)
    {
        // Both callbacks are rebuilt with = rather than appended to, so reusing this downloader
        // for another item drops the previous caller's handlers. Each wrapper runs first and
        // clears IsDownloading before the caller's callback sees the item.
        _onSuccess = (setFileItem) =>
        {
            Log.Write($"{setFileItem.Name} Download Success");
            IsDownloading = false;
        };
        _onFail = (setFileItem) =>
        {
            Log.Write($"{setFileItem?.Name} Download Fail");
            IsDownloading = false;
        };
        _downloadedFileItem = fileItem;
        _onSuccess += onSuccess;
        _onFail += onFail;
        _ = RequestDownload(fileItem);
    }

    private async Task RequestDownload(FileItem fileItem)
    {
        try
        {
            IsDownloading = true;
            if (fileItem.Id == null)
            {
                _onFail?.Invoke(fileItem);
                return;
            }
            UserFileResponse userFileResponse = await _cloudFilesHandler.GetUserFileById(fileItem.Id);
            // A local copy counts as complete only when its byte length equals the reported size
            // times 1000, truncated to an int. For example, 12.5 kilobytes gives 12500, so only a
            // file of exactly 12500 bytes skips the download.
            if (FileAccess.FileExists(fileItem.Path)
                && FileAccess.GetFileAsBytes(fileItem.Path).Length == (int)(userFileResponse.SizeKilobytes * 1000f))
            {
                _onSuccess?.Invoke(fileItem);
            }
            else
            {
                // The result arrives later through RequestCompleted, not from this call.
                _http.Request(userFileResponse.TransferUrl);
            }
        }
        catch (Exception e)
        {
            // When an exception is logged here, the failure callback fires and clears IsDownloading.
            Log.Write(e.ToString(), LogLevel.Error);
            _onFail?.Invoke(fileItem);
        }
    }

    public void RetryDownload()
    {
        if (_downloadedFileItem != null)
        {
            _ = RequestDownload(_downloadedFileItem);
        }
        else
        {
            _onFail?.Invoke(_downloadedFileItem!);
        }
    }

    /// <summary>
    /// Exceptions here are only logged, and neither callback runs for them.
    /// </summary>
    private async void OnDownloadCompleted(long result, long responseCode, string[] headers, byte[] body)
    {
        try
        {
            if (responseCode != 200)
            {
                Log.Write($"Failed to download file: {responseCode}", LogLevel.Error);                
                if (_downloadedFileItem != null)
                {
                    _onFail?.Invoke(_downloadedFileItem);
                }
                return;
            }
            if (_downloadedFileItem?.Path != null)
            {
                SaveFile(_downloadedFileItem.Path, body);
            }
            // Waits for the next process frame after writing, so the success callback runs a frame
            // after the file is saved.
            await _http.ToSignal(_http.GetTree(), "process_frame");
            if (_downloadedFileItem != null)
            {
                _onSuccess?.Invoke(_downloadedFileItem);
            }
        }
        catch (Exception e)
        {
            Log.Write(e.ToString(), LogLevel.Error);
        }
    }

    /// <summary>
    /// Creates any missing parent folders first; if the file cannot be opened for writing, nothing
    /// is stored and no error is raised.
    /// </summary>
    private static void SaveFile(string localPath, byte[] bytes)
    {
        DirAccess.MakeDirRecursiveAbsolute(localPath.GetBaseDir());

        using var f = FileAccess.Open(localPath, FileAccess.ModeFlags.Write);
        f?.StoreBuffer(bytes);
        f?.Flush();
    }
}
