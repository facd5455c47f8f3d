/*
 * Renders a single PDF page into a Godot texture with PDFium. The file is read fully into memory
 * on the calling thread, then document loading, page rendering and the pixel copy run inside
 * Task.Run. The finished RGBA pixels are written into the shared Image and from there into a new
 * or existing ImageTexture. Cancel sets a token that is checked before the task starts, before
 * rendering and before the texture is touched. Nothing in the class replaces the token source, so
 * once cancelled, every later conversion returns null or a cancelled task. Native handles are
 * released in reverse order: bitmap, then page, then document, then the pinned buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Godot;
using Syvelio.Foundation.Observability;

namespace Syvelio.DocumentViewer.PdfConverter;

public class PdfToImageConverter(Node node, Image image)
{
    /// <summary>
    /// Used only to confirm the owner is still valid and inside the tree before a texture is
    /// written.
    /// </summary>
    private readonly Node _node = node;
    private readonly Image _image = image; //Faster than creating a new object on every frame
    private CancellationTokenSource _cancellationTokenSource = new();

    public void Cancel()
    {
        _cancellationTokenSource.Cancel();
    }

    public static Task<int> GetPagesCount(string path)
    {
        using var fileAccess = FileAccess.Open(path, FileAccess.ModeFlags.Read);
        // A file that cannot be opened counts as zero pages rather than raising an error.
        if (fileAccess == null)
        {
            return Task.FromResult(0);
        }
        var pdfBytes = fileAccess.GetBuffer((long)fileAccess.GetLength());
        return Task.Run(() =>
        {
            nint doc = IntPtr.Zero;
            // PDFium reads the buffer for as long as the document is open, so it must not move.
            var pin = GCHandle.Alloc(pdfBytes, GCHandleType.Pinned);
            try
            {
                doc = Pdfium.FPDF_LoadMemDocument(pdfBytes, pdfBytes.Length, null);
                return Pdfium.FPDF_GetPageCount(doc);
            }
            finally
            {
                // The document is closed before the pin is freed so PDFium never sees the buffer
                // move; a zero handle means loading failed and there is nothing to close.
                if (doc != IntPtr.Zero)
                    Pdfium.FPDF_CloseDocument(doc);
                pin.Free();
            }
        });
    }

    public async Task<Texture2D?> UpdatePagesTextures(string path, int pageToLoad, Texture2D textureToLoad)
    {
        var bitmapData = await GetPagesData(path, pageToLoad);
        // A null from GetPagesData (unreadable file, failed load, no pages or cancellation) leaves
        // the texture untouched and yields null.
        return bitmapData == null ? null : SetBitmapDataToTexture((BitmapData)bitmapData, textureToLoad);
    }

    private Texture2D? SetBitmapDataToTexture(BitmapData pageData, Texture2D textureToLoad)
    {
        // The owning node may have left the tree while the render ran off-thread, so the texture
        // is written only if the node is still live and nothing was cancelled.
        if (_cancellationTokenSource.IsCancellationRequested
            || !GodotObject.IsInstanceValid(_node)
            || !_node.IsInsideTree())
            return null;
        return ConvertBitmap(pageData, textureToLoad as ImageTexture);
    }

    private async Task<BitmapData?> GetPagesData(string path, int pageToLoad)
    {
        using var fileAccess = FileAccess.Open(path, FileAccess.ModeFlags.Read);
        if (fileAccess == null)
        {
            return null;
        }

        byte[] pdfBytes = fileAccess.GetBuffer((long)fileAccess.GetLength());
        return await GetPagesData(pdfBytes, pageToLoad);
    }

    private async Task<BitmapData?> GetPagesData(byte[] pdfBytes, int pageToLoad)
    {
        // Passing the token means a cancellation before the task starts produces a cancelled task
        // instead of running it; once the task is running, only the explicit check below stops it.
        return await Task.Run(async () =>
        {
            nint doc = IntPtr.Zero;
            // PDFium reads the buffer for as long as the document is open, so it must not move.
            var pin = GCHandle.Alloc(pdfBytes, GCHandleType.Pinned);
            try
            {
                doc = Pdfium.FPDF_LoadMemDocument(pdfBytes, pdfBytes.Length, null);
                if (doc == IntPtr.Zero)
                {
                    Log.Write("PDF Load Failed");
                    return null;
                }

                if (Pdfium.FPDF_GetPageCount(doc) == 0)
                {
                    Log.Write("PDF Have No Pages");
                    return null;
                }

                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    return null;
                }

                // The page and its bitmap are released inside GetPageBitmap before the document is
                // closed in the finally block.
                return await GetPageBitmap(doc, pageToLoad);
            }
            finally
            {
                if (doc != IntPtr.Zero)
                    Pdfium.FPDF_CloseDocument(doc);
                pin.Free();
            }
        }, _cancellationTokenSource.Token);
    }

    private ImageTexture? ConvertBitmap(BitmapData bitmapData, ImageTexture? texture)
    {
        //Load pixel data to image object, Format RGBA8: 4 byte per pixel, 1B Red + 1B Green + 1B Blue + 1B Alpha as Alpha Channel
        _image.SetData(bitmapData.Width, bitmapData.Height, false, Image.Format.Rgba8, bitmapData.Pixels);

        if (texture == null)
        {
            return ImageTexture.CreateFromImage(_image);
        }

        // ImageTexture.Update needs the same size as the existing texture, so a page with
        // different dimensions goes through SetImage, which reallocates; a same-size page is
        // updated in place.
        if (texture.GetWidth() != bitmapData.Width || texture.GetHeight() != bitmapData.Height)
        {
            texture.SetImage(_image);
            return texture;
        }

        texture.Update(_image);
        return texture;
    }

    private static async Task<BitmapData?> GetPageBitmap(nint doc, int pageIndex = 0)
    {
        nint page = IntPtr.Zero;
        try
        {
            page = Pdfium.FPDF_LoadPage(doc, pageIndex);
            // Page size comes back in PDF points and is truncated, and the page is rendered at one
            // pixel per point: a 595.28 by 841.89 page becomes a 595 by 841 bitmap.
            int width = (int)Pdfium.FPDF_GetPageWidth(page);
            int height = (int)Pdfium.FPDF_GetPageHeight(page);

            return await ConvertPageToBitmapData(width, height, page);
        }
        finally
        {
            if (page != IntPtr.Zero)
                Pdfium.FPDF_ClosePage(page);
        }
    }


    private static async Task<BitmapData?> ConvertPageToBitmapData(int width, int height, nint page)
    {
        nint bitmap = IntPtr.Zero;
        try
        {
            // Create PDF Bitmap Format BGRA. B + G + R + A, each channel is uint8, uint8 max value is 255 or 0xFF in hexadecimal * Channel Count is 4 so 0xFFFFFFFF
            bitmap = Pdfium.FPDFBitmap_Create(width, height, 1);
            // Filling first gives transparent areas of the page a white backdrop, since rendering
            // draws over what the bitmap already holds.
            Pdfium.FPDFBitmap_FillRect(bitmap, 0, 0, width, height, 0xFFFFFFFF); //White Background

            // Render PDF to Bitmap
            Pdfium.FPDF_RenderPageBitmap(bitmap, page, 0, 0, width, height, 0, 0);

            // Get BGRA Buffer
            IntPtr bufferPtr = Pdfium.FPDFBitmap_GetBuffer(bitmap);
            int stride = Pdfium.FPDFBitmap_GetStride(bitmap);
            // The copy size uses the stride rather than width times four, because rows can carry
            // padding.
            int bufferSize = stride * height;

            byte[] pixels = new byte[bufferSize];
            // The pixels are copied into managed memory because the buffer belongs to the bitmap,
            // which is destroyed in the finally block.
            System.Runtime.InteropServices.Marshal.Copy(bufferPtr, pixels, 0, bufferSize);


            //Break
            await Task.Yield();

            var bitmapData = new BitmapData()
            {
                Pixels = pixels,
                Width = width,
                Height = height,
            };

            ConvertBgraToRgba(bitmapData.Pixels);

            return bitmapData;
        }
        finally
        {
            if (bitmap != IntPtr.Zero)
                Pdfium.FPDFBitmap_Destroy(bitmap);
        }
    }

    private static void ConvertBgraToRgba(byte[] pixels)
    {
        // Steps through the buffer one 4-byte pixel at a time and swaps bytes 0 and 2, so a BGRA
        // pixel of 10, 20, 30, 255 becomes RGBA 30, 20, 10, 255 with green and alpha unchanged.
        for (int i = 0; i < pixels.Length; i += 4)
        {
            (pixels[i + 2], pixels[i]) = (pixels[i], pixels[i + 2]);  //Swap R and B
        }
    }
}
