using System.Globalization;
using PrineVik.Core.Diff;

namespace PrineVik.Core.Reporting;

/// <summary>
/// The shared output of the plain layout pass: what a report document looks like once
/// flattened to text, independent of any one medium.
/// </summary>
/// <remarks>
/// Plain renderers flatten a <see cref="ReportDocument"/> to these lines and then
/// write them in the one format they produce; <see cref="RtfReportWriter"/> wraps
/// them in escapes. The document's style names flow straight through, so no
/// renderer re-derives which lines are headings and which are code.
/// </remarks>
internal sealed record ReportTextLine(ReportTextStyle Style, string Text, string? Colour = null);

/// <summary>
/// Lays a <see cref="ReportDocument"/> out as text lines, for the renderers whose
/// format is the layout itself. Colour selection still goes through
/// <see cref="ReportPalette"/>, so no renderer re-implements a tint.
/// </summary>
internal static class ReportTextLayout
{
    /// <summary>Flattens a document to the lines a renderer writes one per record.</summary>
    public static List<ReportTextLine> Flatten(ReportDocument report, ReportPalette palette, int tabSize)
    {
        List<ReportTextLine> lines =
        [
            new(ReportTextStyle.Title, report.Title, null),
        ];

        if (report.Metadata.OldLabel is { } oldLabel)
        {
            lines.Add(new(ReportTextStyle.Meta, $"Old: {oldLabel}", null));
        }

        if (report.Metadata.NewLabel is { } newLabel)
        {
            lines.Add(new(ReportTextStyle.Meta, $"New: {newLabel}", null));
        }

        if (report.Metadata.Generated is { } generated)
        {
            lines.Add(new(ReportTextStyle.Meta,
                $"Generated: {generated.ToString("u", CultureInfo.InvariantCulture)}", null));
        }

        foreach (ReportProperty property in report.Metadata.Properties)
        {
            lines.Add(new(ReportTextStyle.Meta, $"{property.Name}: {property.Value}", null));
        }

        foreach (ReportSection section in report.Sections)
        {
            // The empty Meta line separates sections with a blank line in every plain renderer.
            lines.Add(new(ReportTextStyle.Meta, string.Empty, null));

            string heading = section.Status is { } status
                ? $"{section.Heading}  [{ReportBuilder.StatusLabel(status)}]"
                : section.Heading;
            lines.Add(new(ReportTextStyle.Heading, heading, null));

            if (!string.IsNullOrEmpty(section.Subheading))
            {
                lines.Add(new(ReportTextStyle.Meta, section.Subheading, null));
            }

            if (section.Table is { } table)
            {
                AppendTable(lines, table, palette);
            }

            foreach (ReportDiffBlock block in section.Blocks)
            {
                AppendBlock(lines, block, palette, tabSize);
            }
        }

        if (report.Footer is { } footer)
        {
            lines.Add(new(ReportTextStyle.Meta, string.Empty, null));
            lines.Add(new(ReportTextStyle.Meta, footer.Lead, null));
            lines.Add(new(ReportTextStyle.Meta, $"{footer.Invitation} {footer.Url}", null));
        }

        return lines;
    }

    private static void AppendTable(List<ReportTextLine> lines, ReportTable table, ReportPalette palette)
    {
        // Column widths start at the header lengths and grow to the widest cell, so a header
        // longer than every value still fits.
        int[] widths = [.. table.Columns.Select(c => c.Length)];

        foreach (ReportTableRow row in table.Rows)
        {
            // Rows may have fewer or more cells than there are columns; extra cells do not widen
            // anything.
            for (int i = 0; i < widths.Length && i < row.Cells.Count; i++)
            {
                widths[i] = Math.Max(widths[i], row.Cells[i].Length);
            }
        }

        // Every column but the last is padded to its widest cell, so the columns line up.
        lines.Add(new(ReportTextStyle.TableHeader, Join(table.Columns, widths), null));

        foreach (ReportTableRow row in table.Rows)
        {
            lines.Add(new(ReportTextStyle.TableCell, Join(row.Cells, widths),
                row.Status is { } status ? palette.ForStatus(status) : null));
        }
    }

    private static string Join(IReadOnlyList<string> cells, int[] widths)
    {
        System.Text.StringBuilder sb = new();

        for (int i = 0; i < cells.Count; i++)
        {
            if (i > 0)
            {
                sb.Append("  ");
            }

            // The last cell is never padded, so lines carry no trailing spaces; a row with more
            // cells than widths would index past the widths array.
            sb.Append(i == cells.Count - 1 ? cells[i] : cells[i].PadRight(widths[i]));
        }

        return sb.ToString();
    }

    private static void AppendBlock(List<ReportTextLine> lines, ReportDiffBlock block,
        ReportPalette palette, int tabSize)
    {
        if (!string.IsNullOrEmpty(block.Caption))
        {
            lines.Add(new(ReportTextStyle.Meta, block.Caption, null));
        }

        foreach (ReportDiffLine line in block.Lines)
        {
            switch (line.Kind)
            {
                case LineChangeKind.Added:
                    lines.Add(Code(null, line.NewLine, '+', line.NewText, palette.New, tabSize));
                    break;

                case LineChangeKind.Deleted:
                    lines.Add(Code(line.OldLine, null, '-', line.OldText, palette.Deleted, tabSize));
                    break;

                case LineChangeKind.Modified:
                    // A changed line is shown as the pair it replaced, not one blurred line.
                    lines.Add(Code(line.OldLine, null, '-', line.OldText, palette.Modified, tabSize));
                    lines.Add(Code(null, line.NewLine, '+', line.NewText, palette.Modified, tabSize));
                    break;

                // The guard means only unchanged lines flagged excluded reach here; other
                // unchanged lines fall to the default.
                case LineChangeKind.Unchanged when line.Excluded:
                    // An excluded line is shown and coloured on both sides.
                    lines.Add(Code(line.OldLine, null, ' ', line.OldText, palette.Excluded, tabSize));
                    lines.Add(Code(null, line.NewLine, ' ', line.NewText, palette.Excluded, tabSize));
                    break;

                default:
                    // Anything else carries no colour.
                    lines.Add(Code(line.OldLine, line.NewLine, ' ', line.OldText, null, tabSize));
                    break;
            }
        }
    }

    private static ReportTextLine Code(int? oldLine, int? newLine, char marker, string text,
        string? colour, int tabSize)
        => new(ReportTextStyle.Code,
            $"{Number(oldLine)} {Number(newLine)} {marker} {Text.TabExpansion.Of(text, tabSize).Text}",
            colour);

    private static string Number(int? value)
        => value?.ToString(CultureInfo.InvariantCulture).PadLeft(5) ?? "     ";
}
