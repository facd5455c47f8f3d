/*
 * Runs image and PDF loading jobs one at a time and hands each caller a Task for its result.
 * Public methods wrap their work with Enqueue, which stores a job that completes a
 * TaskCompletionSource. StartIfNeeded then schedules ProcessQueue with CallDeferred when no run is
 * active. ProcessQueue awaits each job before taking the next, so jobs never overlap, which
 * matters because LoadImage and the PdfToImageConverter write into the same Image. On headless
 * platforms PDFium is not initialized and the converter is never built, so the PDF methods return
 * null or zero at once while LoadImage still runs.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Godot;
using Syvelio.Foundation.Observability;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.DocumentViewer.PdfConverter;

public partial class FileLoader : Node
{
    private Image _image = new(); //Faster than creating a new object on every frame
    private ConcurrentQueue<Func<Task>> _queue = [];
    private PdfToImageConverter? _pdfConverter;
    /// <summary>
    /// True from the moment a run is scheduled until ProcessQueue finishes, so enqueuing in the
    /// meantime does not schedule a second run.
    /// </summary>
    private bool _isProcessing = false;
    private Foundation.IPlatformInfo? _platformInfo;
    private IDocumentViewerService? _documentViewerService;

    public override void _EnterTree()
    {
        _platformInfo = AppServiceLocator.Get<Foundation.IPlatformInfo>();
        if (_platformInfo.IsHeadless)
            return;
        // PDFium is initialized here and destroyed in _ExitTree; every converter call must fall
        // between the two.
        Pdfium.FPDF_InitLibrary();
        _pdfConverter = new PdfToImageConverter(this, _image);
        _documentViewerService = AppServiceLocator.Get<IDocumentViewerService>();
        _documentViewerService.FileLoader = this;
    }

    public override void _ExitTree()
    {
        if (_platformInfo != null && _platformInfo.IsHeadless)
            return;
        if (_documentViewerService?.FileLoader == this)
        {
            _documentViewerService.FileLoader = null;
        }
        // The converter is cancelled before PDFium is torn down.
        _pdfConverter?.Cancel();
        Pdfium.FPDF_DestroyLibrary();
    }

    public Task<Texture2D?> UpdatePagesTextures(string path, int pageToLoad, Texture2D textureToLoad)
    {
        if (_pdfConverter == null)
            return Task.FromResult<Texture2D?>(null);
        // The task resolves to null when the page could not be read or rendered or the converter
        // was cancelled before writing the texture.
        return Enqueue(async () => await _pdfConverter.UpdatePagesTextures(path, pageToLoad, textureToLoad));
    }

    public Task<int> GetPagesCount(string filePath)
    {
        if (_pdfConverter == null)
            return Task.FromResult(0);
        return Enqueue(async () => await PdfToImageConverter.GetPagesCount(filePath));
    }

    public Task<Texture2D?> LoadImage(string filePath)
    {
        return Enqueue<Texture2D?>(() =>
        {
            // Load picks a decoder from the file's extension. When that fails, the raw bytes are
            // tried against the JPG, PNG, BMP and WebP decoders in that order, and the first that
            // succeeds is used.
            var loadError = _image.Load(filePath);
            if (loadError == Error.Ok)
            {
                return ImageTexture.CreateFromImage(_image);
            }
            Log.Write("Image extension may be wrong, try to load with byte instead", LogLevel.Warning);
            var imageBytes = FileAccess.GetFileAsBytes(filePath);
            if (imageBytes != null && imageBytes.Length > 0)
            {
                if (_image.LoadJpgFromBuffer(imageBytes) == Error.Ok
                    || _image.LoadPngFromBuffer(imageBytes) == Error.Ok
                    || _image.LoadBmpFromBuffer(imageBytes) == Error.Ok
                    || _image.LoadWebpFromBuffer(imageBytes) == Error.Ok)
                {
                    return ImageTexture.CreateFromImage(_image);
                }
            }

            Log.Write("Failed to load image", LogLevel.Error);
            return null;
        });
    }
    private Task<T> Enqueue<T>(Func<T> func)
    {
        // RunContinuationsAsynchronously keeps the caller's await continuation from running inline
        // inside the queue loop.
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        _queue.Enqueue(() =>
        {
            try
            {
                var result = func();
                tcs.TrySetResult(result);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
            return Task.CompletedTask;
        });

        StartIfNeeded();
        return tcs.Task;
    }
    /// <summary>
    /// A cancelled conversion becomes a cancelled task, so an awaiting caller sees
    /// OperationCanceledException rather than a faulted task.
    /// </summary>
    private Task<T> Enqueue<T>(Func<Task<T>> func)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        _queue.Enqueue(async () =>
        {
            try
            {
                var result = await func();
                tcs.TrySetResult(result);
            }
            catch (OperationCanceledException oce)
            {
                tcs.TrySetCanceled(oce.CancellationToken);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
        });

        StartIfNeeded();
        return tcs.Task;
    }

    private void StartIfNeeded()
    {
        if (_isProcessing) return;
        _isProcessing = true;
        // Deferring starts the run after the current call stack returns, so several jobs enqueued
        // in one frame share a single run.
        CallDeferred(nameof(ProcessQueue));
    }

    /// <summary>
    /// Jobs hand their exceptions to their own tasks; the finally block resets the flag and restarts
    /// any remaining work.
    /// </summary>
    private async void ProcessQueue()
    {
        try
        {
            // Jobs enqueued while an earlier one is being awaited are picked up by this same loop.
            while (_queue.TryDequeue(out var work))
            {
                await work();
            }
        }
        finally
        {
            _isProcessing = false;
            if (!_queue.IsEmpty)
                StartIfNeeded();
        }
    }
}
