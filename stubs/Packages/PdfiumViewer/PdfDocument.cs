// Stand-in for the NuGet package "PdfiumViewer": PdfDocument.Load, PageCount and Render as LantaVia
// calls them. The page count is read with PDFsharp; rendering needs pdfium and GDI+ (Windows), so
// Render throws PlatformNotSupportedException here.
using PdfSharp.Pdf.IO;

namespace PdfiumViewer;

[Flags]
public enum PdfRenderFlags { None = 0, CorrectFromDpi = 1 }

public sealed class PdfDocument : IDisposable
{
    PdfDocument(int pageCount) => PageCount = pageCount;

    public int PageCount { get; }

    public static PdfDocument Load(Stream stream)
    {
        using var doc = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
        return new PdfDocument(doc.PageCount);
    }

    public System.Drawing.Image Render(int page, float dpiX, float dpiY, PdfRenderFlags flags)
    {
        if (page < 0 || page >= PageCount) throw new ArgumentOutOfRangeException(nameof(page));
        throw new PlatformNotSupportedException("Rendering a PDF page needs pdfium and GDI+, which are available on Windows only.");
    }

    public void Dispose() { }
}
