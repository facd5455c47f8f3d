/*
 * P/Invoke bindings to the native pdfium library for loading a PDF from memory, reading page sizes
 * and rendering pages into bitmaps, plus a BitmapData struct that holds managed pixels with their
 * width and height. Native handles come back as IntPtr and must be released with the matching
 * close or destroy call.
 */
using System;
using System.Runtime.InteropServices;

namespace Syvelio.DocumentViewer.PdfConverter;

public struct BitmapData {
    public byte[] Pixels;
    public int Width;
    public int Height;
}


internal static class Pdfium {
    /// <summary>
    /// The runtime's native loader resolves the library by this name, so the platform's pdfium
    /// binary must be findable under it.
    /// </summary>
    const string LIB = "pdfium";

    [DllImport(LIB)]
    public static extern void FPDF_InitLibrary();

    [DllImport(LIB)]
    public static extern void FPDF_DestroyLibrary();

    /// <summary>
    /// CharSet.Unicode marshals the password string as UTF-16.
    /// </summary>
    [DllImport(LIB, CharSet = CharSet.Unicode)]
    public static extern IntPtr FPDF_LoadMemDocument(byte[] data, int size, string password);

    [DllImport(LIB)]
    public static extern void FPDF_CloseDocument(IntPtr document);

    [DllImport(LIB)]
    public static extern int FPDF_GetPageCount(IntPtr document);

    [DllImport(LIB)]
    public static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);

    [DllImport(LIB)]
    public static extern void FPDF_ClosePage(IntPtr page);

    [DllImport(LIB)]
    public static extern double FPDF_GetPageWidth(IntPtr page);

    [DllImport(LIB)]
    public static extern double FPDF_GetPageHeight(IntPtr page);

    // Creates a bitmap that can be passed to RenderPageBitmap.  Note that pdfium takes ownership of buffer.
    // alpha: 0 for no alpha, 1 for alpha.
    [DllImport(LIB)]
    public static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);

    [DllImport(LIB)]
    public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

    [DllImport(LIB)]
    public static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);

    /// <summary>
    /// Stride is the byte length of one bitmap row, so copies should step rows by stride rather
    /// than by width times four.
    /// </summary>
    [DllImport(LIB)]
    public static extern int FPDFBitmap_GetStride(IntPtr bitmap);

    [DllImport(LIB)]
    public static extern void FPDFBitmap_FillRect(
        IntPtr bitmap,
        int left,
        int top,
        int width,
        int height,
        uint color
    );

    [DllImport(LIB)]
    public static extern void FPDF_RenderPageBitmap(
        IntPtr bitmap,
        IntPtr page,
        int startX,
        int startY,
        int sizeX,
        int sizeY,
        int rotate,
        int flags
    );
}
