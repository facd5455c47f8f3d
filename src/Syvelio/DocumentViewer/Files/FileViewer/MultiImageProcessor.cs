/*
 * Serves pages of a multi-image document, where each page is a separate image file. The list of
 * image paths comes from FileLibrary.LoadMultiImageDocuments and is read again on each call, so
 * nothing is cached here. GetTexture loads the entry at the page index through ResourceLoader's
 * cache, so page 2 loads the third path. An empty path or a missing library gives a null texture
 * or a page count of 0.
 */
using System.Threading.Tasks;
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.DocumentViewer.Files.FileViewer;

public class MultiImageProcessor : IFileProcessor
{
    // the file to load
    private FileItem _fileItem;
    private readonly IDocumentViewerService _documentViewerService;

    public MultiImageProcessor(FileItem fileItem)
    {
        _fileItem = fileItem;
        _documentViewerService = AppServiceLocator.Get<IDocumentViewerService>();
    }
    
    public Task Init() 
    {
        // there is nothing to do - this isn't async anyways. Just keep the interface
        return Task.CompletedTask;
    }

    public Task<Texture2D> GetTexture(int page)
    {
        string path = _fileItem.Path;
        if (string.IsNullOrEmpty(path))
            return Task.FromResult<Texture2D>(null);

        var images = _documentViewerService.FileLibrary?.LoadMultiImageDocuments(path);
        string imageFilePath = images?[page];

        // CacheMode.Reuse returns an already loaded texture for the same path instead of reading
        // the file again.
        return Task.FromResult(ResourceLoader.Load<Texture2D>(imageFilePath, null, ResourceLoader.CacheMode.Reuse));
    }


    /// <summary>
    /// No textures are kept here, so there is nothing to give back.
    /// </summary>
    public void RemoveTexture(Texture2D texture)
    {
    }

    public Task<int> GetPageCount()
    {
        string path = _fileItem.Path;
        if (string.IsNullOrEmpty(path))
            return Task.FromResult(0);

        FileLibrary fileLibrary = _documentViewerService.FileLibrary;
        if (fileLibrary == null)
        {
            return Task.FromResult(0);
        }

        int pages = fileLibrary.LoadMultiImageDocuments(path).Count;
        return Task.FromResult(pages);
    }
}
