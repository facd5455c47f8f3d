/*
 * Displays a single image file in a TextureRect, starting with an optional exported texture.
 * SetupItem ignores items that are not images or have no path. It then loads cloud files through
 * the document viewer service's file loader and local ones through Godot's ResourceLoader. A
 * missing loader or a null image shows a "Can't Load Image" message, and any exception is logged.
 * Closing uses the same RPC to peer 1 as the document viewer, where only the multiplayer authority
 * frees the owning scene.
 */
using System;
using System.Threading.Tasks;
using Godot;
using Syvelio.DocumentViewer.UI;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.DocumentViewer.Files.ImageViewer;

public partial class ImageViewer : DocumentViewerUI
{
    [Export]
    private Texture2D _initialTexture;

    [Export]
    private TextureRect _textureRect;

    [Export]
    private TextureButton _closeButton;

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _textureRect);
        AssertionExceptionCustom.AssertNotNull(this, _closeButton);

        _closeButton.Pressed += CloseButtonOnPressed;

        if (_initialTexture != null)
        {
            _textureRect.Texture = _initialTexture;
        }
    }

    public override async Task SetupItem(FileItem fileItem)
    {
        try
        {
            if (fileItem == null || fileItem.Type != FileType.Image || string.IsNullOrEmpty(fileItem.Path))
            {
                return;
            }

            await base.SetupItem(fileItem);

            if (fileItem.IsCloud)
            {
                var fileLoader = AppServiceLocator.Get<IDocumentViewerService>().FileLoader;
                if (fileLoader == null)
                {
                    Foundation.Observability.Log.Write("failed to get file loader", Foundation.Observability.LogLevel.Debug);
                    SetImageFailedToLoad();
                    return;
                }

                var loadImage = await fileLoader.LoadImage(fileItem.Path);
                if (loadImage == null)
                {
                    SetImageFailedToLoad();
                    return;
                }

                _textureRect.Texture = loadImage;
            }
            else
            {
                // Local paths are loaded synchronously as Godot resources, so the path must be one
                // ResourceLoader can resolve.
                _textureRect.Texture = ResourceLoader.Load<Texture2D>(fileItem.Path);
            }
        }
        catch (Exception e)
        {
            Foundation.Observability.Log.Write(e.ToString(), Foundation.Observability.LogLevel.Error);
        }
    }

    private void SetImageFailedToLoad()
    {
        UpdateInfoUi("Can't Load Image");
    }

    private void CloseButtonOnPressed()
    {
        RpcId(1, MethodName.CloseViewer);
    }

    /// <summary>
    /// AnyPeer lets any client send the close request, but only the multiplayer authority acts on
    /// it.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void CloseViewer()
    {
        if (!IsMultiplayerAuthority())
        {
            return;
        }

        Owner.QueueFree();
    }
}
