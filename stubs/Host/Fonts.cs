// Part of the stand-in for the Windows host (src/WinUI): Windows gives PDFsharp its fonts (Arial for the
// study-material watermarks); here a font resolver, set as PDFsharp documents (GlobalFontSettings.FontResolver),
// gives DejaVu Sans from the fonts-dejavu-core package (.ci/run installs it where missing) for every family.
using PdfSharp.Fonts;

namespace LantaVia.Host;

public sealed class HostFontResolver : IFontResolver
{
    const string Dir = "/usr/share/fonts/truetype/dejavu";

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic) =>
        new((bold, italic) switch
        {
            (true, true) => "DejaVuSans-BoldOblique",
            (true, false) => "DejaVuSans-Bold",
            (false, true) => "DejaVuSans-Oblique",
            _ => "DejaVuSans",
        });

    public byte[]? GetFont(string faceName) => File.ReadAllBytes(Path.Combine(Dir, faceName + ".ttf"));
}
