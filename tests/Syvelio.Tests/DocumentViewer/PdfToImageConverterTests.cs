using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Syvelio.DocumentViewer.PdfConverter;
using Xunit;

namespace Syvelio.Tests.DocumentViewer;

public class PdfToImageConverterTests
{
    /// <summary>
    /// A PDF of two pages: 300 x 150 points, then 200 x 100 points with a red rectangle from (50, 25) to (150, 75).
    /// </summary>
    private static byte[] MakePdf()
    {
        const string content = "1 0 0 rg 50 25 100 50 re f";
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 150] >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Contents 5 0 R >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
        {
            pdf.Append($"{offset:D10} 00000 n \n");
        }
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    /// <summary>
    /// The converter's page data from the PDF bytes, the step before the pixels go to the engine's Image.
    /// </summary>
    private static Task<BitmapData?> GetPagesData(byte[] pdf, int page)
    {
        // FileLoader starts the library before it makes the converter.
        Pdfium.FPDF_InitLibrary();
        var converter = new PdfToImageConverter(null!, null!);
        var method = typeof(PdfToImageConverter).GetMethod("GetPagesData", BindingFlags.NonPublic | BindingFlags.Instance,
            new[] { typeof(byte[]), typeof(int) })!;
        return (Task<BitmapData?>)method.Invoke(converter, new object[] { pdf, page })!;
    }

    [Fact]
    public async Task TheChosenPageIsRenderedAtOnePixelPerPointInRgbaOnWhite()
    {
        var page = (await GetPagesData(MakePdf(), 1))!.Value;

        Assert.Equal((200, 100), (page.Width, page.Height));
        Assert.Equal(200 * 100 * 4, page.Pixels.Length);
        // Row 50 from the top is PDF y = 50: red at x = 100, white at x = 10.
        var red = (50 * 200 + 100) * 4;
        Assert.Equal(new byte[] { 255, 0, 0, 255 }, page.Pixels[red..(red + 4)]);
        var white = (50 * 200 + 10) * 4;
        Assert.Equal(new byte[] { 255, 255, 255, 255 }, page.Pixels[white..(white + 4)]);
    }

    [Fact]
    public async Task BytesThatAreNoPdfGiveNoPage()
    {
        Assert.Null(await GetPagesData(Encoding.ASCII.GetBytes("not a pdf"), 0));
        lock (RecordingConsole.Instance.Lines)
        {
            Assert.Contains("info: PDF Load Failed", RecordingConsole.Instance.Lines);
        }
    }
}
