using System.Globalization;
using System.Text;
using PrineVik.Core.Settings;
using PrineVik.Core.Theming;

namespace PrineVik.Core.Reporting;

/// <summary>
/// Writes a <see cref="ReportDocument"/> as an RTF document, with each coloured line
/// shown as a highlight behind its text in the report palette.
/// </summary>
/// <remarks>
/// <para>
/// The output opens in Word, WordPad and other readers with no conversion. A row's
/// highlight is <c>\highlight</c>n, ended by <c>\highlight0</c>.
/// </para>
/// <para>
/// In the dark variant (<see cref="ReportPalette.IsDark"/>) each line also carries the
/// page foreground as <c>\cf</c>, ended by <c>\cf0</c>.
/// </para>
/// </remarks>
public sealed class RtfReportWriter : ITextReportWriter
{
    private readonly ReportPalette _palette;
    private readonly int _tabSize;

    /// <param name="colours">Colour settings, resolved to the ints <c>\red</c> takes.</param>
    /// <param name="tabSize">Columns a tab advances to; tabs in code lines are expanded to this size.</param>
    /// <param name="dark">Render the dark page counterparts; each line then carries the page foreground as <c>\cf</c>.</param>
    public RtfReportWriter(ColourSettings? colours = null, int tabSize = 3, bool dark = false)
    {
        _tabSize = tabSize;
        _palette = new ReportPalette(colours, dark);
    }

    /// <inheritdoc/>
    public ReportFormat Format => ReportFormat.Rtf;

    /// <inheritdoc/>
    public string FileExtension => ".rtf";

    /// <inheritdoc/>
    public string MediaType => "application/rtf";

    /// <inheritdoc/>
    public byte[] Write(ReportDocument report) => Encoding.ASCII.GetBytes(WriteText(report));

    /// <inheritdoc/>
    public string WriteText(ReportDocument report)
    {
        ArgumentNullException.ThrowIfNull(report);

        List<ReportTextLine> lines = ReportTextLayout.Flatten(report, _palette, _tabSize);

        // RTF carries one fill on a run, so a row's shading is emitted with that
        // row. Colours go into the colour table once each.
        List<string> palette = [.. lines.Select(l => l.Colour).OfType<string>().Distinct(StringComparer.Ordinal)];

        // Dark: the foreground sits in the colour table after the highlight tints,
        // so the index a run's \cf refers to is established before any run uses it.
        int inkIndex = 0;

        if (_palette.IsDark)
        {
            // The ink may equal a highlight tint already in the table; reusing that entry keeps
            // each colour listed once.
            if (!palette.Contains(_palette.Ink, StringComparer.Ordinal))
            {
                palette.Add(_palette.Ink);
            }

            // Plus one because colour table entry 0 is the automatic colour, so palette position 2
            // is written as index 3.
            inkIndex = palette.IndexOf(_palette.Ink) + 1;
        }

        StringBuilder sb = new();

        sb.Append(@"{\rtf1\ansi\ansicpg1252\deff0").Append('\n');
        sb.Append(@"{\fonttbl{\f0\fswiss\fcharset0 Segoe UI;}{\f1\fmodern\fcharset0 Consolas;}}").Append('\n');

        // Entry 0 is the automatic colour an absent \cf or \highlight denotes; real
        // entries start at 1, so a 1-based index is the palette position plus one.
        sb.Append(@"{\colortbl ;");

        foreach (string colour in palette)
        {
            (byte r, byte g, byte b) = ReportPalette.Components(colour);

            sb.AppendFormat(CultureInfo.InvariantCulture,
                @"\red{0}\green{1}\blue{2};", r, g, b);
        }

        sb.Append('}').Append('\n');

        foreach (ReportTextLine line in lines)
        {
            AppendLine(sb, line, palette, inkIndex);
        }

        sb.Append('}').Append('\n');

        return sb.ToString();
    }

    private static void AppendLine(StringBuilder sb, ReportTextLine line, List<string> palette, int ink)
    {
        // \pard resets paragraph formatting for each line; the row's colour lands on
        // the text itself, after its size.
        sb.Append(@"\pard");

        switch (line.Style)
        {
            case ReportTextStyle.Title:
                sb.Append(@"\f0\fs32\b");
                break;
            case ReportTextStyle.Heading:
                sb.Append(@"\f0\fs24\b");
                break;
            case ReportTextStyle.Meta:
                sb.Append(@"\f0\fs18");
                break;
            case ReportTextStyle.TableHeader:
                sb.Append(@"\f1\fs16\b");
                break;
            default:
                sb.Append(@"\f1\fs16");
                break;
        }

        // An ink of 0 means the light variant, where no foreground is set and text keeps the
        // automatic colour.
        if (ink > 0)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, @"\cf{0}", ink);
        }

        // Every line colour was collected into the table, so IndexOf finds it and the result is at
        // least 1; no colour gives 0, meaning no highlight.
        int highlight = line.Colour is { } colour ? palette.IndexOf(colour) + 1 : 0;

        if (highlight > 0)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, @"\highlight{0}", highlight);
        }

        // The space ends the last control word, so text starting with a letter or digit is not
        // read as part of it.
        sb.Append(' ');
        Escape(sb, line.Text);

        if (highlight > 0)
        {
            sb.Append(@"\highlight0");
        }

        // \cf reverts to the automatic colour and \b ends the bold run, so neither
        // leaks past the line it was opened on.
        if (ink > 0)
        {
            sb.Append(@"\cf0");
        }

        // Only these three styles opened bold above, so only they close it.
        if (line.Style is ReportTextStyle.Title or ReportTextStyle.Heading or ReportTextStyle.TableHeader)
        {
            sb.Append(@"\b0");
        }

        sb.Append(@"\par").Append('\n');
    }

    /// <summary>Escapes a label into the RTF control words, keeping every other printable ASCII character as written.</summary>
    /// <remarks>
    /// Control characters other than tab become spaces: every line is its own
    /// <c>\par</c>, and <c>\par</c> inside an element would open a second paragraph
    /// with the same shading. Characters beyond ASCII are written as <c>\u</c>N<c>?</c>.
    /// </remarks>
    private static void Escape(StringBuilder sb, string text)
    {
        foreach (char character in text)
        {
            switch (character)
            {
                case '\\':
                    sb.Append(@"\\");
                    break;

                case '{':
                    sb.Append(@"\{");
                    break;

                case '}':
                    sb.Append(@"\}");
                    break;

                // A tab prints as RTF's own tab control word.
                case '\t':
                    sb.Append(@"\tab ");
                    break;

                case '\r':
                case '\n':
                    sb.Append(' ');
                    break;

                default:
                    // Remaining control characters become spaces so no raw control byte reaches
                    // the RTF stream.
                    if (character < ' ')
                    {
                        sb.Append(' ');
                    }
                    else if (character > (char)127)
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, @"\u{0}?", (short)character);
                    }
                    else
                    {
                        sb.Append(character);
                    }

                    break;
            }
        }
    }
}
