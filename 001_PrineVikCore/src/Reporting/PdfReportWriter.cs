using System.Globalization;
using System.Text;
using PrineVik.Core.Settings;
using PrineVik.Core.Text;

namespace PrineVik.Core.Reporting;

/// <summary>
/// Produces the dependency-free report as a PDF 1.4 document.
/// </summary>
/// <remarks>
/// <para>
/// The document is one A4-portrait column of lines. A coloured row gets a full-width bar behind it.
/// Long lines are cut with an ellipsis, never wrapped, so alignment is kept.
/// </para>
/// <para>
/// When the Unicode font file is present, a subset of it is embedded and characters it has no glyph for
/// are written as <c>&lt;U+XXXX&gt;</c>. Otherwise the standard fonts with WinAnsiEncoding (Windows-1252)
/// are used and characters outside that encoding are written the same way. A single note line pointing at
/// the HTML report is added only when such characters actually occur.
/// </para>
/// </remarks>
public sealed class PdfReportWriter : IReportWriter
{
    private int _tabSize;
    private string? _fontPath;
    private readonly ReportPalette _palette;

    public PdfReportWriter(ColourSettings? colours = null, int tabSize = 3,
        string? fontPath = null)
    {
        _tabSize = tabSize;
        _fontPath = fontPath;
        _palette = new ReportPalette(colours, false);
    }

    public ReportFormat Format => ReportFormat.Pdf;
    public string FileExtension => ".pdf";
    public string MediaType => "application/pdf";

    public byte[] Write(ReportDocument report)
    {
        ArgumentNullException.ThrowIfNull(report);
        var lines = ReportTextLayout.Flatten(report, _palette, _tabSize);
        var fontPath = _fontPath ?? Path.Combine(AppContext.BaseDirectory, "fonts", "SarasaMonoSC-Regular.ttf");

        TrueTypeSubset? font = null;
        if (File.Exists(fontPath))
        {
            var bytes = File.ReadAllBytes(fontPath);
            // Fit against a font that also covers the ellipsis Fit may append.
            var metrics = new TrueTypeSubset(bytes, lines.Select(l => l.Text).Append("…"));
            // This is checked before Fit, so a character cut off by the ellipsis still triggers
            // the note line.
            var missing = lines.Any(l => l.Text.EnumerateRunes().Any(r => !metrics.HasGlyph(r)));
            lines = lines.Select(l => l with { Text = Fit(VisibleNotation(l.Text, metrics.HasGlyph), StyleOf(l.Style), metrics) })
                         .ToList();
            // The note is inserted after fitting and is not fitted itself.
            if (missing)
                lines.Insert(0, new ReportTextLine(ReportTextStyle.Meta,
                    "Some characters have no glyph in the PDF font; <U+XXXX> marks them. HTML shows them."));
            // The subset is rebuilt from the final text, because the notation, the ellipsis and
            // the note line add characters the measuring subset was not built for.
            font = new TrueTypeSubset(bytes, lines.Select(l => l.Text));
        }
        else
        {
            // Without the font file the standard fonts are used; characters outside Windows-1252 get the
            // <U+XXXX> notation.
            var any = lines.Any(l => VisibleFallback(l.Text) != l.Text);
            lines = lines.Select(l => l with { Text = Fit(VisibleFallback(l.Text), StyleOf(l.Style), null) }).ToList();
            if (any)
                lines.Insert(0, new ReportTextLine(ReportTextStyle.Meta,
                    "PDF lacks the Unicode font; <U+XXXX> marks characters shown in the HTML report."));
        }
        var pages = Paginate(lines, font);

        // The embedded font takes six objects (Type0, CIDFont, descriptor, font program,
        // CIDToGIDMap, ToUnicode), so with it pages start at object 10; the standard fonts take
        // four, so pages start at 8.
        var firstPageObject = FirstFontObject + (font == null ? FontCount : 6);
        // Each page is two objects, the page dictionary and its content stream. Example: three
        // pages with the embedded font give 9 + 6 = 15 objects.
        var totalObjects = firstPageObject - 1 + (pages.Count * 2);

        var buffer = new MemoryStream();
        var offsets = new List<long> { 0 }; // xref slot 0 is the mandatory free entry.
        void BeginObject(string body)
        {
            offsets.Add(buffer.Position);
            Append(buffer, $"{offsets.Count - 1} 0 obj\n{body}\nendobj\n");
        }
        // The embedded font objects are streams with binary content.
        void BeginBinaryObject(byte[] bytes, string extra = "")
        {
            offsets.Add(buffer.Position);
            Append(buffer, $"{offsets.Count - 1} 0 obj\n<< /Length {bytes.Length}{extra} >>\nstream\n");
            buffer.Write(bytes);
            Append(buffer, "\nendstream\nendobj\n");
        }
        string PageRef(int i) => $"{firstPageObject + (i * 2)} 0 R";

        Append(buffer, "%PDF-1.4\n");
        // A comment line of bytes above 127 marks the file as binary for tools that check the
        // header.
        buffer.Write([0x25, 0xE2, 0xE3, 0xCF, 0xD3, 0x0A]); // Binary marker comment.
        var kids = string.Join(' ', Enumerable.Range(0, pages.Count).Select(PageRef));
        BeginObject($"<< /Type /Catalog /Pages {PagesObject} 0 R >>");
        BeginObject($"<< /Type /Pages /Kids [{kids}] /Count {pages.Count} >>");
        BeginObject(Info(report, font != null));

        if (font == null)
            foreach (var baseFont in BaseFonts)
                BeginObject($"<< /Type /Font /Subtype /Type1 /BaseFont /{baseFont} /Encoding /WinAnsiEncoding >>");
        else
        {
            // One embedded subset of the TrueType font: a Type0 font over a CIDFontType2 font, its descriptor,
            // the font program, the CIDToGIDMap stream and the ToUnicode CMap.
            BeginObject("<< /Type /Font /Subtype /Type0 /BaseFont /PRINEVIK+SarasaMonoSC-Regular /Encoding /Identity-H /DescendantFonts [5 0 R] /ToUnicode 9 0 R >>");
            BeginObject("<< /Type /Font /Subtype /CIDFontType2 /BaseFont /PRINEVIK+SarasaMonoSC-Regular " +
                        "/CIDSystemInfo << /Registry (Adobe) /Ordering (Identity) /Supplement 0 >> " +
                        $"/FontDescriptor 6 0 R /CIDToGIDMap 8 0 R /W [{font.Widths}] >>");
            BeginObject(FormattableString.Invariant(
                $"<< /Type /FontDescriptor /FontName /PRINEVIK+SarasaMonoSC-Regular /Flags 5 /FontBBox [{font.Bounds}] /ItalicAngle 0 /Ascent {font.Ascent} /Descent {font.Descent} /CapHeight {font.Ascent} /StemV 80 /FontFile2 7 0 R >>"));
            BeginBinaryObject(font.FontBytes, $" /Length1 {font.FontBytes.Length}");
            BeginBinaryObject(font.CidToGid);
            BeginBinaryObject(Encoding.ASCII.GetBytes(font.ToUnicode));
        }

        for (int index = 0; index < pages.Count; index++)
        {
            BeginObject($"<< /Type /Page /Parent {PagesObject} 0 R " +
                        $"/MediaBox [0 0 {Num(PageWidth)} {Num(PageHeight)}] " +
                        $"/Resources << /Font << {(font == null ? FontResources() : "/F1 4 0 R")} >> >> /Contents {firstPageObject + (index * 2) + 1} 0 R >>");
            // The content stream holds only ASCII, so its character count is also the byte count
            // /Length needs.
            var length = Encoding.ASCII.GetByteCount(pages[index]);
            BeginObject($"<< /Length {length} >>\nstream\n{pages[index]}endstream");
        }

        var xrefOffset = buffer.Position;
        Append(buffer, $"xref\n0 {totalObjects + 1}\n");
        Append(buffer, "0000000000 65535 f \n");
        // Offsets are recorded in object order, so offsets[n] is the byte position of object n.
        // Each xref entry is exactly 20 bytes: ten digits, space, five digits, space, flag, space,
        // newline.
        for (int obj = 1; obj <= totalObjects; obj++)
            Append(buffer, offsets[obj].ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
        Append(buffer, $"trailer\n<< /Size {totalObjects + 1} /Root {CatalogObject} 0 R /Info {InfoObject} 0 R >>\n" +
                       $"startxref\n{xrefOffset}\n%%EOF\n");
        return buffer.ToArray();
    }

    /// <summary>
    /// The resource names F1 to F4 match the order of BaseFonts, which is written as objects 4 to
    /// 7.
    /// </summary>
    private static string FontResources() =>
        string.Join(' ', Enumerable.Range(0, 4).Select(i => $"/F{i + 1} {4 + i} 0 R"));

    /// <summary>
    /// With the embedded font the title is written as a UTF-16BE text string (FE FF then the big-endian code
    /// units); without it, as a Windows-1252 literal string with the <c>&lt;U+XXXX&gt;</c> notation.
    /// </summary>
    private static string Info(ReportDocument report, bool embedded)
    {
        var info = new StringBuilder("<< ");
        // FE FF is the byte-order mark that makes PDF read the text string as UTF-16BE.
        var title = embedded
            ?  "<FEFF" + Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes(report.Title)) + '>'
            : '(' + EscapeString(VisibleFallback(report.Title)) + ')';
        info.Append("/Title ").Append(title).Append(" /Producer (prinevik)");
        if (report.Metadata.Generated is { } generated)
            info.Append(" /CreationDate (D:").Append(generated.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture))
                .Append(generated.Offset < TimeSpan.Zero ? '-' : '+')
                .Append(generated.Offset.ToString(@"hh\'mm\'", CultureInfo.InvariantCulture)).Append(')');
        return info.Append(" >>").ToString();
    }

    private static List<string> Paginate(List<ReportTextLine> lines, TrueTypeSubset? font)
    {
        var pages = new List<string>();
        var content = new StringBuilder();
        var y = TopBaseline;
        foreach (var line in lines)
        {
            var style = StyleOf(line.Style);
            // A line that would sink below the bottom baseline starts a new page before it is
            // drawn. It never splits across pages.
            if (y - style.Leading < BottomBaseline)
            {
                pages.Add(content.ToString());
                content.Clear();
                y = TopBaseline;
            }
            Draw(content, line, style, y, font);
            y -= style.Leading;
        }
        // An empty report still yields one blank page, since /Kids may not be empty.
        if (content.Length > 0 || pages.Count == 0)
            pages.Add(content.ToString());
        return pages;
    }

    private static void Draw(StringBuilder page, ReportTextLine line, PdfStyle style, double baseline, TrueTypeSubset? font)
    {
        if (line.Colour is { } bar)
        {
            var (red, green, blue) = ReportPalette.Components(bar);
            // The bar begins 2 points below the baseline and is one leading tall, so adjacent
            // rows' bars touch without gaps.
            page.Append(CultureInfo.InvariantCulture, $"q {Num(red / 255d)} {Num(green / 255d)} {Num(blue / 255d)} rg {Num(Margin)} ")
                .Append(CultureInfo.InvariantCulture, $"{Num(baseline - 2d)} {Num(ContentWidth)} {Num(style.Leading)} re f Q\n");
        }
        var text = line.Text;
        if (text.Length == 0) return;
        var bold = line.Style is ReportTextStyle.Title or ReportTextStyle.Heading or ReportTextStyle.TableHeader;
        // The embedded font has no bold variant, so bold is drawn with fill-and-stroke rendering (mode 2).
        page.Append(CultureInfo.InvariantCulture, $"q BT /{(font == null ? style.Font : "F1")} {Num(style.Size)} Tf ")
            .Append(font != null && bold ? "2 Tr 0.2 w " : "0 Tr ")
            .Append(CultureInfo.InvariantCulture, $"{Num(Margin)} {Num(baseline)} Td ");
        if (font == null)
            page.Append('(').Append(EscapeString(text)).Append(')');
        else
            page.Append('<').Append(font.Encode(text)).Append('>');
        page.Append(" Tj ET Q\n");
    }

    private static string Fit(string text, PdfStyle style, TrueTypeSubset? font)
    {
        const string ellipsis = "…";
        if (font == null)
        {
            // The fixed-advance estimate: an 8 pt Courier line fits (511 / (8 × 0.6)) = 106
            // characters, so a longer one keeps 105 plus the ellipsis. Counting is by UTF-16 unit,
            // and every such character maps to one Windows-1252 byte after VisibleFallback.
            var fit = (int)(ContentWidth / (style.Size * style.Advance));
            return text.Length <= fit ? text : string.Concat(text.AsSpan(0, fit - 1), ellipsis);
        }
        var runes = text.EnumerateRunes().ToArray();
        var width = runes.Sum(font.AdvanceEm) * style.Size;
        if (width <= ContentWidth)
            return text;
        // The ellipsis width is reserved first, so the kept runes plus the ellipsis never exceed
        // ContentWidth.
        var budget = ContentWidth - font.AdvanceEm(new Rune('…')) * style.Size;
        var sb = new StringBuilder();
        foreach (var rune in runes)
        {
            budget -= font.AdvanceEm(rune) * style.Size;
            // Stopping at the first rune that overflows keeps a prefix. A later narrower rune is
            // never added.
            if (budget < 0) break;
            sb.Append(rune);
        }
        return sb.Append('…').ToString();
    }

    /// <summary>
    /// Writes every character that does not survive a round trip through Windows-1252 as <c>&lt;U+XXXX&gt;</c>.
    /// </summary>
    private static string VisibleFallback(string text) =>
        VisibleNotation(text, rune => PbEncodings.Windows1252.GetString(PbEncodings.Windows1252.GetBytes(rune.ToString())) == rune.ToString());

    /// <summary>
    /// Writes every character the predicate rejects as <c>&lt;U+XXXX&gt;</c>.
    /// </summary>
    private static string VisibleNotation(string text, Func<Rune, bool> representable)
    {
        var sb = new StringBuilder();
        foreach (var rune in text.EnumerateRunes())
        {
            if (representable(rune))
                sb.Append(rune);
            else
                sb.Append("<U+").Append(((uint)rune.Value).ToString("X4", CultureInfo.InvariantCulture)).Append('>');
        }
        return sb.ToString();
    }

    private static PdfStyle StyleOf(ReportTextStyle style) => style switch
    {
        ReportTextStyle.Title => new PdfStyle("F2", 16, 22, HelveticaAdvance),
        ReportTextStyle.Heading => new PdfStyle("F2", 11, 15, HelveticaAdvance),
        ReportTextStyle.Meta => new PdfStyle("F1", 9, 12, HelveticaAdvance),
        ReportTextStyle.TableHeader => new PdfStyle("F4", 8, 11, CourierAdvance),
        _ => new PdfStyle("F3", 8, 11, CourierAdvance),
    };

    private static void Append(Stream stream, string ascii) => stream.Write(Encoding.ASCII.GetBytes(ascii));

    private static string Num(double value) => Math.Round(value, 2).ToString("0.##", CultureInfo.InvariantCulture);

    private static string EscapeString(string text)
    {
        // Non-printable bytes become octal escapes; parentheses and backslashes are escaped.
        var bytes = PbEncodings.Windows1252.GetBytes(text);
        var sb = new StringBuilder(bytes.Length + 8);
        foreach (var b in bytes)
        {
            switch (b)
            {
                // Bytes outside printable ASCII, including tab and newline, are escaped. This
                // keeps the content stream pure ASCII for Append.
                case < 32 or > 126:
                    // Octal escapes are always three digits, so a digit following the escape
                    // cannot be read as part of it.
                    sb.Append('\\').Append(Convert.ToString(b, 8).PadLeft(3, '0'));
                    break;
                case (byte)'(' or (byte)')' or (byte)'\\':
                    sb.Append('\\').Append((char)b);
                    break;
                default:
                    sb.Append((char)b);
                    break;
            }
        }
        return sb.ToString();
    }

    private static readonly string[] BaseFonts = ["Helvetica", "Helvetica-Bold", "Courier", "Courier-Bold"];

    /// <summary>
    /// A4 in points. The 42 pt margin leaves a 511 pt content width, and the bottom baseline at 56
    /// pt leaves room for descenders.
    /// </summary>
    private const double PageWidth = 595, PageHeight = 842, Margin = 42, TopBaseline = PageHeight - Margin;
    private const double BottomBaseline = Margin + 14, ContentWidth = PageWidth - (Margin * 2);
    // Glyph advances of the standard fonts, as fractions of the font size.
    private const double CourierAdvance = 0.6, HelveticaAdvance = 0.52;

    private const int CatalogObject = 1, PagesObject = 2, InfoObject = 3, FirstFontObject = 4, FontCount = 4;

    private sealed record PdfStyle(string Font, double Size, double Leading, double Advance);
}
