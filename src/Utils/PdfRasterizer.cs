using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;

namespace LantaVia.Utils;

/// <summary>
/// Turns every page of a PDF into an image page, so its text can no longer be copied, and fetches
/// the watermark images. Rendering goes through pdfium and GDI+, which only Windows has.
/// </summary>
public static class PdfRasterizer
{
    private static readonly HttpClient client = new();

    public static Task<byte[]> RasterizePdf(byte[] inputPdfBytes)
    {
        return Task.Run(() =>
        {
            using var pdfDoc = PdfiumViewer.PdfDocument.Load(new MemoryStream(inputPdfBytes));
            var originalDoc = PdfReader.Open(new MemoryStream(inputPdfBytes), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            var outputDoc = new PdfSharp.Pdf.PdfDocument();
            for (int i = 0; i < pdfDoc.PageCount; i++)
            {
                // Each page image is 300 DPI and fills a page of the original page's size.
                using var image = pdfDoc.Render(i, 300, 300, PdfiumViewer.PdfRenderFlags.CorrectFromDpi);
                using var ms = new MemoryStream();
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                var page = outputDoc.AddPage();
                page.Width = originalDoc.Pages[i].Width;
                page.Height = originalDoc.Pages[i].Height;
                using var gfx = XGraphics.FromPdfPage(page);
                gfx.DrawImage(XImage.FromStream(ms), 0, 0, page.Width.Point, page.Height.Point);
            }
            using var output = new MemoryStream();
            outputDoc.Save(output, false);
            return output.ToArray();
        });
    }

    public static Task<byte[]> imageDownloaderByte(string url) => client.GetByteArrayAsync(url);
}
