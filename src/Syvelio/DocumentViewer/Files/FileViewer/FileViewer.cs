/*
 * Shows a document as a vertical stack of page slots inside a scroll container, loading textures
 * for the pages at the current scroll position and releasing pages that leave it. SetupItem picks
 * a processor by whether the path has an extension, initializes it, builds one page node per page,
 * then renders page 0. After that, every vertical scroll change runs UpdatePage, which swaps at
 * most one texture out and one in. The height of page 0, learned once its first texture arrives,
 * maps scroll offset to page index. Closing goes through an RPC to peer 1.
 */
using System;
using System.Threading.Tasks;
using Godot;
using Godot.Collections;
using Syvelio.DocumentViewer.UI;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.DocumentViewer.Files.FileViewer;

public partial class FileViewer : DocumentViewerUI
{
    [Export]
    private ScrollContainer _scrollContainer;

    [Export]
    private VBoxContainer _imagesContainer;

    [Export]
    private PackedScene _pageScene;

    [Export]
    private TextureButton _closeButton;

    private IFileProcessor _fileProcessor;

    /// <summary>
    /// Page nodes in creation order, which is page order, so the index is the page number.
    /// </summary>
    private Array<FileViewerPage> _pages = new();
    /// <summary>
    /// Indices of pages holding or loading a texture; an index is added before its texture is
    /// awaited.
    /// </summary>
    private Array<int> _visiblePages = new();
    /// <summary>
    /// Scroll distance per page: page 0 height plus the container separation. It stays -1 until
    /// SetPageHeight runs, so before that any positive scroll value yields negative indices, which
    /// the bounds checks ignore.
    /// </summary>
    private float _pageHeight = -1;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _scrollContainer);
        AssertionExceptionCustom.AssertNotNull(this, _imagesContainer);
        AssertionExceptionCustom.AssertNotNull(this, _pageScene);
        AssertionExceptionCustom.AssertNotNull(this, _closeButton);

        _scrollContainer.GetVScrollBar().ValueChanged += UpdatePage;
        _closeButton.Pressed += CloseButtonOnPressed;
    }

    public override async Task SetupItem(FileItem fileItem)
    {
        try
        {
            if (fileItem == null || fileItem.Type != FileType.Document || string.IsNullOrEmpty(fileItem.Path))
            {
                return;
            }

            await base.SetupItem(fileItem);

            if (IsAttachedFileItemMultiImageDocument(fileItem))
            {
                _fileProcessor = new MultiImageProcessor(fileItem);
            }
            else
            {
                _fileProcessor = new PdfFileProcessor(fileItem);
            }

            await _fileProcessor.Init();
            await PopulatePages();
            UpdatePage(0);
        }
        catch (Exception e)
        {
            Foundation.Observability.Log.Write(e.ToString(), Foundation.Observability.LogLevel.Error);
        }
    }

    private async void UpdatePage(double value)
    {
        // With a height of 500, a value of 750 gives top 1 and bottom 2, and a value of 1000 gives
        // 2 and 2. During setup, 0 / -1 gives 0 for both, so page 0 is rendered.
        var topPageVisible = Mathf.FloorToInt(value / _pageHeight);
        var bottomPageVisible = Mathf.CeilToInt(value / _pageHeight);

        var pageToRemove = -1;
        var pageToRender = -1;

        // Only the last stale index found is removed per call, so extra stale pages drop out over
        // later scroll events.
        foreach (var pageIndex in _visiblePages)
        {
            if (pageIndex != topPageVisible && pageIndex != bottomPageVisible)
            {
                pageToRemove = pageIndex;
            }
        }

        if (!_visiblePages.Contains(topPageVisible))
        {
            pageToRender = topPageVisible;
        }

        // When both pages are missing, the bottom one wins and the top one waits for a later
        // scroll event.
        if (!_visiblePages.Contains(bottomPageVisible))
        {
            pageToRender = bottomPageVisible;
        }

        RemoveTextureFromPage(pageToRemove);
        await AddTextureToPage(pageToRender);
    }

    private async Task AddTextureToPage(int pageToRender)
    {
        if (pageToRender < 0 || pageToRender >= _pages.Count)
        {
            return;
        }

        if (_fileProcessor == null)
        {
            return;
        }

        // Marking the page before the await keeps a scroll event that arrives meanwhile from
        // requesting the same page again.
        _visiblePages.Add(pageToRender);
        var textureToOverrideTo = await _fileProcessor.GetTexture(pageToRender);

        if (textureToOverrideTo == null)
        {
            return;
        }

        _pages[pageToRender].SetNewTexture(textureToOverrideTo);

        // Each texture that arrives while the height is still unknown triggers sizing of all
        // pages.
        if (_pageHeight <= 0)
        {
            await UpdatePagesSize();
        }
    }

    private void RemoveTextureFromPage(int pageToRemove)
    {
        if (pageToRemove < 0 || pageToRemove >= _pages.Count)
        {
            return;
        }

        if (_fileProcessor == null)
        {
            return;
        }

        _visiblePages.Remove(pageToRemove);
        _pages[pageToRemove].RemoveTexture(out var textureBeingRemoved);

        if (textureBeingRemoved == null)
        {
            return;
        }

        // The cleared texture is handed back to the processor.
        _fileProcessor.RemoveTexture(textureBeingRemoved);
    }

    private async Task PopulatePages()
    {
        if (_fileProcessor == null)
        {
            return;
        }

        var totalPages = await _fileProcessor.GetPageCount();
        for (var i = 0; i < totalPages; i++)
        {
            if (_pageScene.Instantiate() is FileViewerPage page)
            {
                page.PageNumber = i;
                _pages.Add(page);
                _imagesContainer.AddChild(page);
            }
        }
    }

    private async Task UpdatePagesSize()
    {
        // Hooked before resizing so the height is read once page 0's new minimum size applies;
        // SetPageHeight then unhooks itself.
        _pages[0].MinimumSizeChanged += SetPageHeight;
        AssertionExceptionCustom.AssertNotNull(this, _fileProcessor);

        for (var index = 0; index < _pages.Count; index++)
        {
            var texture = await _fileProcessor.GetTexture(index);
            if (texture != null)
            {
                _pages[index].UpdatePageSize(texture.GetSize());
            }
        }
    }

    private void SetPageHeight()
    {
        _pageHeight = _pages[0].GetSize().Y + _imagesContainer.GetThemeConstant("separation");
        _pages[0].MinimumSizeChanged -= SetPageHeight;
    }

    private static bool IsAttachedFileItemMultiImageDocument(FileItem fileItem)
    {
        // A path with no extension, such as "scans/contract", is treated as multi-image;
        // "contract.pdf" goes to the PDF processor.
        return fileItem.Path != null && string.IsNullOrEmpty(fileItem.Path.GetExtension());
    }

    private void CloseButtonOnPressed()
    {
        // Peer 1 is the server in Godot multiplayer; with CallLocal, the server runs CloseViewer
        // itself when its own button is pressed.
        RpcId(1, MethodName.CloseViewer);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void CloseViewer()
    {
        if (!IsMultiplayerAuthority())
        {
            return;
        }

        // Freeing the owner, an ancestor of this node, also frees this viewer.
        Owner.QueueFree();
    }
}
