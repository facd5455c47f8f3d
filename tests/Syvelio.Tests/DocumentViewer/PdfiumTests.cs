using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Syvelio.DocumentViewer.PdfConverter;
using Xunit;

namespace Syvelio.Tests.DocumentViewer;

public class PdfiumTests {
    /// <summary>
    /// A one-page PDF of 200 x 100 points with a black rectangle from (50, 25) to (150, 75).
    /// </summary>
    private static byte[] MakePdf() {
        const string content = "0 0 0 rg 50 25 100 50 re f";
        var objects = new[] {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Contents 4 0 R >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++) {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    [Fact]
    public void APageRendersThroughTheBindingsAtOnePixelPerPoint() {
        var bytes = MakePdf();
        Pdfium.FPDF_InitLibrary();
        var pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        var doc = Pdfium.FPDF_LoadMemDocument(bytes, bytes.Length, null!);
        Assert.NotEqual(IntPtr.Zero, doc);
        try {
            Assert.Equal(1, Pdfium.FPDF_GetPageCount(doc));
            var page = Pdfium.FPDF_LoadPage(doc, 0);
            var width = (int)Pdfium.FPDF_GetPageWidth(page);
            var height = (int)Pdfium.FPDF_GetPageHeight(page);
            Assert.Equal((200, 100), (width, height));

            var bitmap = Pdfium.FPDFBitmap_Create(width, height, 1);
            Pdfium.FPDFBitmap_FillRect(bitmap, 0, 0, width, height, 0xFFFFFFFF);
            Pdfium.FPDF_RenderPageBitmap(bitmap, page, 0, 0, width, height, 0, 0);
            var stride = Pdfium.FPDFBitmap_GetStride(bitmap);
            var pixels = new byte[stride * height];
            Marshal.Copy(Pdfium.FPDFBitmap_GetBuffer(bitmap), pixels, 0, pixels.Length);
            Pdfium.FPDFBitmap_Destroy(bitmap);
            Pdfium.FPDF_ClosePage(page);

            Assert.Equal(width * 4, stride);
            var dark = 0;
            for (var i = 0; i < pixels.Length; i += 4)
                if (pixels[i] < 128) dark++;
            Assert.Equal(100 * 50, dark);
            // Row 50 from the top is PDF y = 50: dark at x = 100, white at x = 10.
            Assert.Equal(0, pixels[50 * stride + 100 * 4]);
            Assert.Equal(255, pixels[50 * stride + 10 * 4]);
        }
        finally {
            Pdfium.FPDF_CloseDocument(doc);
            pin.Free();
        }
    }
}
