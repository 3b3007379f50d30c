/*
 * Renders a ReportDocument as one HTML page string, and Write turns that string into UTF-8 bytes
 * without a byte order mark. WriteText appends everything to a single StringBuilder in a fixed
 * order: the title, then the metadata lines, then each section's heading, subheading, table and
 * diff blocks, then the footer. The helpers Meta, AppendTable, AppendBlock and Code each write one
 * piece, and all document text passes through Escape first. The only state is the palette and tab
 * size, both set once in the constructor, so one instance can write many reports.
 */
using System.Globalization;
using System.Text;
using PrineVik.Core.Diff;
using PrineVik.Core.Settings;
using PrineVik.Core.Text;

namespace PrineVik.Core.Reporting;

/// <summary>
/// Writes a <see cref="ReportDocument"/> as one self-contained HTML page: its stylesheet sits in
/// the head, and nothing is loaded from elsewhere.
/// </summary>
/// <remarks>
/// Table rows and diff lines are shaded with the same <see cref="ReportPalette"/> tints the RTF
/// and PDF reports use. Each diff line also carries its change kind as its class, so the kind
/// does not rest on colour alone.
/// </remarks>
public sealed class HtmlReportWriter : ITextReportWriter
{
    /// <summary>
    /// Copied verbatim into the head. Code relies on the classes here: code keeps spaces with pre,
    /// n right-aligns the grey line numbers and u underlines text. The trailing blank line makes
    /// the content end in a newline, so the closing style tag starts on its own line.
    /// </summary>
    private const string Style =
        """
        body { font-family: "Segoe UI", Arial, sans-serif; font-size: 10pt; }
        h1 { font-size: 16pt; }
        h2 { font-size: 11pt; margin-top: 1.5em; }
        p.meta { margin: 0; }
        table { border-collapse: collapse; font-family: Consolas, "Courier New", monospace; font-size: 8pt; }
        th, td { text-align: left; padding: 1px 12px 1px 2px; }
        table.code td { white-space: pre; padding-right: 6px; }
        td.n { text-align: right; color: #808080; }
        td.u { text-decoration: underline; }
        footer { margin-top: 2em; }

        """;

    private readonly ReportPalette _palette;
    /// <summary>
    /// Passed to TabExpansion.Of for every code line; the default is 3.
    /// </summary>
    private readonly int _tabSize;

    /// <param name="colours">Colour settings the row shades are resolved from.</param>
    /// <param name="tabSize">Columns a tab advances to; tabs in code lines are expanded to this size.</param>
    public HtmlReportWriter(ColourSettings? colours = null, int tabSize = 3)
    {
        _tabSize = tabSize;
        _palette = new ReportPalette(colours);
    }

    /// <inheritdoc/>
    public ReportFormat Format => ReportFormat.Html;

    /// <inheritdoc/>
    public string FileExtension => ".html";

    /// <inheritdoc/>
    public string MediaType => "text/html";

    /// <inheritdoc/>
    public byte[] Write(ReportDocument report) => PbEncodings.Utf8NoBom.GetBytes(WriteText(report));

    /// <inheritdoc/>
    public string WriteText(ReportDocument report)
    {
        // Checked before anything is built, so a null report throws instead of producing a partial
        // page.
        ArgumentNullException.ThrowIfNull(report);

        StringBuilder sb = new();
        // The title is escaped twice: once for the browser's title bar here, and once for the
        // visible h1 heading below.
        sb.Append("<!DOCTYPE html>\n<html lang=\"en\">\n<head>\n<meta charset=\"utf-8\">\n<title>");
        Escape(sb, report.Title);
        sb.Append("</title>\n<style>\n").Append(Style).Append("</style>\n</head>\n<body>\n<h1>");
        Escape(sb, report.Title);
        sb.Append("</h1>\n");

        if (report.Metadata.OldLabel is { } oldLabel)
        {
            Meta(sb, "Old", oldLabel);
        }

        if (report.Metadata.NewLabel is { } newLabel)
        {
            Meta(sb, "New", newLabel);
        }

        if (report.Metadata.Generated is { } generated)
        {
            // The invariant "u" pattern gives a sortable date, time and trailing Z that does not
            // depend on the current culture.
            Meta(sb, "Generated", generated.ToString("u", CultureInfo.InvariantCulture));
        }

        foreach (ReportProperty property in report.Metadata.Properties)
        {
            Meta(sb, property.Name, property.Value);
        }

        foreach (ReportSection section in report.Sections)
        {
            sb.Append("<h2>");
            Escape(sb, section.Heading);

            if (section.Status is { } status)
            {
                // A section with a status shows its label in square brackets after the heading
                // text.
                sb.Append(" [").Append(ReportBuilder.StatusLabel(status)).Append(']');
            }

            sb.Append("</h2>\n");

            // A null or empty subheading writes no paragraph at all.
            if (!string.IsNullOrEmpty(section.Subheading))
            {
                sb.Append("<p class=\"meta\">");
                Escape(sb, section.Subheading);
                sb.Append("</p>\n");
            }

            if (section.Table is { } table)
            {
                AppendTable(sb, table);
            }

            foreach (ReportDiffBlock block in section.Blocks)
            {
                AppendBlock(sb, block);
            }
        }

        if (report.Footer is { } footer)
        {
            sb.Append("<footer>\n<p>");
            Escape(sb, footer.Lead);
            sb.Append("</p>\n<p>");
            Escape(sb, footer.Invitation);
            // The URL is escaped both as the href value and as the link text; escaping the double
            // quote keeps it from closing the attribute early.
            sb.Append(" <a href=\"");
            Escape(sb, footer.Url);
            sb.Append("\">");
            Escape(sb, footer.Url);
            sb.Append("</a></p>\n</footer>\n");
        }

        sb.Append("</body>\n</html>\n");

        return sb.ToString();
    }

    private static void Meta(StringBuilder sb, string name, string value)
    {
        sb.Append("<p class=\"meta\">");
        Escape(sb, name);
        sb.Append(": ");
        Escape(sb, value);
        sb.Append("</p>\n");
    }

    private void AppendTable(StringBuilder sb, ReportTable table)
    {
        // Cells are written exactly as given, so a row whose cell count differs from the column
        // count is not padded.
        sb.Append("<table>\n<tr>");

        foreach (string column in table.Columns)
        {
            sb.Append("<th>");
            Escape(sb, column);
            sb.Append("</th>");
        }

        sb.Append("</tr>\n");

        foreach (ReportTableRow row in table.Rows)
        {
            sb.Append("<tr");
            // A row without a status gets no style attribute and takes the page background.
            Shade(sb, row.Status is { } status ? _palette.ForStatus(status) : null);
            sb.Append('>');

            foreach (string cell in row.Cells)
            {
                sb.Append("<td>");
                Escape(sb, cell);
                sb.Append("</td>");
            }

            sb.Append("</tr>\n");
        }

        sb.Append("</table>\n");
    }

    private void AppendBlock(StringBuilder sb, ReportDiffBlock block)
    {
        if (!string.IsNullOrEmpty(block.Caption))
        {
            sb.Append("<p class=\"meta\">");
            Escape(sb, block.Caption);
            sb.Append("</p>\n");
        }

        sb.Append("<table class=\"code\">\n");

        // The rows follow ReportTextLayout: a modified line is shown as the pair it replaced, and
        // an excluded line is shown and shaded on both sides.
        foreach (ReportDiffLine line in block.Lines)
        {
            // Each case decides the row count and which line numbers appear. A modified line gives
            // an old row with only its old number and '-', then a new row with only its new number
            // and '+'. A deleted line shows only its old number.
            switch (line.Kind)
            {
                case LineChangeKind.Added:
                    Code(sb, "added", null, line.NewLine, '+', line.NewText, _palette.New);
                    break;

                case LineChangeKind.Deleted:
                    Code(sb, "deleted", line.OldLine, null, '-', line.OldText, _palette.Deleted);
                    break;

                case LineChangeKind.Modified:
                    Code(sb, "modified", line.OldLine, null, '-', line.OldText, _palette.Modified);
                    Code(sb, "modified", null, line.NewLine, '+', line.NewText, _palette.Modified);
                    break;

                // An unchanged line that is not excluded, like any other kind, falls through to
                // the single default row that carries both numbers.
                case LineChangeKind.Unchanged when line.Excluded:
                    Code(sb, "excluded", line.OldLine, null, ' ', line.OldText, _palette.Excluded);
                    Code(sb, "excluded", null, line.NewLine, ' ', line.NewText, _palette.Excluded);
                    break;

                default:
                    Code(sb, "unchanged", line.OldLine, line.NewLine, ' ', line.OldText, null);
                    break;
            }
        }

        sb.Append("</table>\n");
    }

    private void Code(StringBuilder sb, string kind, int? oldLine, int? newLine, char marker,
        string text, string? colour)
    {
        sb.Append("<tr class=\"").Append(kind).Append('"');
        Shade(sb, colour);
        // Each row has four cells: old number, new number, marker and text. The text cell gets the
        // underline class only on modified rows, and only when the palette asks for it.
        sb.Append("><td class=\"n\">").Append(Number(oldLine))
          .Append("</td><td class=\"n\">").Append(Number(newLine))
          .Append("</td><td>").Append(marker)
          .Append(kind == "modified" && _palette.UnderlineModifications ? "</td><td class=\"u\">" : "</td><td>");
        // Tabs are expanded before escaping, so columns are counted on the raw text; the pre style
        // then keeps the spaces.
        Escape(sb, TabExpansion.Of(text, _tabSize).Text);
        sb.Append("</td></tr>\n");
    }

    private static void Shade(StringBuilder sb, string? colour)
    {
        if (colour is not null)
        {
            // Writes an inline background; a null colour leaves the row unstyled.
            sb.Append(" style=\"background:").Append(colour).Append('"');
        }
    }

    /// <summary>
    /// A missing number becomes an empty cell, for example the new-number cell of a deleted line.
    /// </summary>
    private static string Number(int? value) => value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>Escapes the characters HTML gives a meaning, in text and in quoted attributes alike.</summary>
    private static void Escape(StringBuilder sb, string text)
    {
        // Each character is checked on its own; for example a<b & "c" becomes a&lt;b &amp;
        // &quot;c&quot;.
        foreach (char character in text)
        {
            switch (character)
            {
                case '&':
                    sb.Append("&amp;");
                    break;
                case '<':
                    sb.Append("&lt;");
                    break;
                case '>':
                    sb.Append("&gt;");
                    break;
                case '"':
                    sb.Append("&quot;");
                    break;
                default:
                    sb.Append(character);
                    break;
            }
        }
    }
}
