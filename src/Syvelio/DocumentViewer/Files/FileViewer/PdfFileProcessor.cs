using System.Threading.Tasks;
using Godot;
using Godot.Collections;
using Syvelio.DocumentViewer.PdfConverter;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.DocumentViewer.Files.FileViewer;

/// <summary>
/// Renders PDF pages into textures, recycling textures that are no longer shown instead of
/// allocating new ones.
/// </summary>
public class PdfFileProcessor : IFileProcessor
{
    // the file to load
    private FileItem _fileItem;

    // stand by textures are textures that are already loaded, but not displayed yet
    private readonly Array<Texture2D> _standByTextures;
    private readonly IDocumentViewerService _documentViewerService;

    
    private  FileLoader PdfFileLoader
    {
        get
        {
            return _documentViewerService.FileLoader;
        }
    }
    
    public PdfFileProcessor(FileItem fileItem)
    {
        _fileItem = fileItem;
      
        _standByTextures = new Array<Texture2D>();
        _documentViewerService = AppServiceLocator.Get<IDocumentViewerService>();
    }

    public async Task Init()
    {
        if (string.IsNullOrEmpty(_fileItem.Path))
            return;

        if (PdfFileLoader ==null)
            return;

        // Pre-renders page 0 and, for multi-page files, page 1, so the first GetTexture calls can
        // reuse these textures.
        _standByTextures.Add(await  PdfFileLoader.UpdatePagesTextures(_fileItem.Path, 0, null));

        if (await GetPageCount() > 1)
        {
            _standByTextures.Add(await  PdfFileLoader.UpdatePagesTextures(_fileItem.Path, 1, null));
        }
    }

    public async Task<Texture2D> GetTexture(int page)
    {
        string path = _fileItem.Path;
        if (string.IsNullOrEmpty(path))
            return null;

        if (PdfFileLoader ==null)
            return null;
     
        // Takes the oldest standby texture first; its current content is overwritten with the
        // requested page.
        Texture2D selectedTexture = _standByTextures.Count > 0 ? _standByTextures[0] : null;

        if (selectedTexture != null)
        {
            // we take out the first texture, and remove it
            _standByTextures.Remove(selectedTexture);

            // load into the given texture as we already had it loaded in memory
            await PdfFileLoader.UpdatePagesTextures(path, page, selectedTexture);
        }
        else
        {
            // else we just call to create a new texture
            selectedTexture = await PdfFileLoader.UpdatePagesTextures(path, page, null);
        }

        // Null if the loader could not produce a texture for a new page.
        return selectedTexture;
    }

    /// <summary>
    /// Callers must stop using the texture after this, since a later GetTexture may draw a
    /// different page into it.
    /// </summary>
    public void RemoveTexture(Texture2D texture)
    {
        // we move the texture to the standby as a optimisation, we might be able to use it later on
        _standByTextures.Add(texture);
    }

    public async Task<int> GetPageCount()
    {
        // Unlike the other methods, an empty path is passed on to the loader here; only null
        // returns 0.
        if (_fileItem.Path !=null && PdfFileLoader!= null)
            return await PdfFileLoader.GetPagesCount(_fileItem.Path);

        return 0;
    }
}
