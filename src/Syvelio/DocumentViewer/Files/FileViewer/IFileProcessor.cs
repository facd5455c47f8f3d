/*
 * Per-file page renderer contract: textures are fetched by page index, handed back through
 * RemoveTexture, and the page count is reported asynchronously.
 */
using System.Threading.Tasks;
using Godot;
using Syvelio.DocumentViewer.Files.FileViewer;

namespace Syvelio.DocumentViewer.Files.FileViewer;

public interface IFileProcessor {
    Task Init();
    Task<Texture2D> GetTexture(int page);
    void RemoveTexture(Texture2D texture);
    Task<int> GetPageCount();
}
