/*
 * One page slot: a TextureRect whose label shows while it has no texture, and whose minimum height
 * is scaled to a texture's aspect ratio at the slot's fixed minimum width.
 */
using System;
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.DocumentViewer.Files.FileViewer;

public partial class FileViewerPage : TextureRect
{
    [Export]
    private Label _blockingLabel;

    public int PageNumber { get; set; }

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _blockingLabel);
    }

    public void UpdatePageSize(Vector2 size)
    {
        if (!(Math.Abs(size.X - CustomMinimumSize.X) > 0.01f))
        {
            return;
        }

        // With a minimum width of 800 and a 1600x2000 texture, the ratio is 0.5 and the height
        // becomes 1000.
        var heightRatio = CustomMinimumSize.X / size.X;
        CustomMinimumSize = new Vector2(CustomMinimumSize.X, size.Y * heightRatio);
    }

    public void SetNewTexture(Texture2D texture)
    {
        Texture = texture;
        _blockingLabel.Hide();
    }

    public void RemoveTexture(out Texture2D removedTexture)
    {
        removedTexture = Texture;
        Texture = null;
        _blockingLabel.Show();
    }
}
