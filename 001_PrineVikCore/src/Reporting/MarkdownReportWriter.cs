using System.Globalization;
using System.Text;
using PrineVik.Core.Diff;
using PrineVik.Core.Text;

namespace PrineVik.Core.Reporting;

/// <summary>
/// Writes a report as Markdown: headings, the metadata as a list, pipe tables, and each diff block
/// as a fenced <c>diff</c> block whose first column marks the line's kind.
/// </summary>
public sealed class MarkdownReportWriter : ITextReportWriter
{
    /// <inheritdoc/>
    public ReportFormat Format => ReportFormat.Markdown;

    /// <inheritdoc/>
    public string FileExtension => ".md";

    /// <inheritdoc/>
    public string MediaType => "text/markdown";

    /// <inheritdoc/>
    public byte[] Write(ReportDocument report) => PbEncodings.Utf8NoBom.GetBytes(WriteText(report));

    /// <inheritdoc/>
    public string WriteText(ReportDocument report)
    {
        ArgumentNullException.ThrowIfNull(report);

        StringBuilder sb = new();
        sb.Append("# ").Append(report.Title).Append("\n\n");

        List<string> meta = [];

        if (report.Metadata.OldLabel is { } oldLabel)
        {
            meta.Add($"Old: {oldLabel}");
        }

        if (report.Metadata.NewLabel is { } newLabel)
        {
            meta.Add($"New: {newLabel}");
        }

        if (report.Metadata.Generated is { } generated)
        {
            meta.Add($"Generated: {generated.ToString("u", CultureInfo.InvariantCulture)}");
        }

        meta.AddRange(report.Metadata.Properties.Select(p => $"{p.Name}: {p.Value}"));

        foreach (string item in meta)
        {
            sb.Append("- ").Append(item).Append('\n');
        }

        // Every block below ends in a blank line, so the next one starts a block of its own.
        if (meta.Count > 0)
        {
            sb.Append('\n');
        }

        foreach (ReportSection section in report.Sections)
        {
            sb.Append("## ").Append(section.Heading);

            if (section.Status is { } status)
            {
                sb.Append("  [").Append(ReportBuilder.StatusLabel(status)).Append(']');
            }

            sb.Append("\n\n");

            if (!string.IsNullOrEmpty(section.Subheading))
            {
                sb.Append(section.Subheading).Append("\n\n");
            }

            if (section.Table is { } table)
            {
                Row(sb, table.Columns);
                Row(sb, [.. table.Columns.Select(_ => "---")]);

                foreach (ReportTableRow row in table.Rows)
                {
                    Row(sb, row.Cells);
                }

                sb.Append('\n');
            }

            foreach (ReportDiffBlock block in section.Blocks)
            {
                AppendBlock(sb, block);
            }
        }

        if (report.Footer is { } footer)
        {
            sb.Append("---\n\n").Append(footer.Lead).Append("\n\n")
              .Append(footer.Invitation).Append(' ').Append(footer.Url).Append('\n');
        }

        return sb.ToString();
    }

    /// <summary>One table row; a <c>|</c> inside a cell is escaped so it does not split the cell.</summary>
    private static void Row(StringBuilder sb, IReadOnlyList<string> cells)
    {
        sb.Append('|');

        foreach (string cell in cells)
        {
            sb.Append(' ').Append(cell.Replace("|", "\\|")).Append(" |");
        }

        sb.Append('\n');
    }

    private static void AppendBlock(StringBuilder sb, ReportDiffBlock block)
    {
        if (!string.IsNullOrEmpty(block.Caption))
        {
            sb.Append(block.Caption).Append("\n\n");
        }

        sb.Append("```diff\n");

        // The lines follow ReportTextLayout: a modified line is shown as the pair it replaced, and
        // an excluded line on both sides.
        foreach (ReportDiffLine line in block.Lines)
        {
            switch (line.Kind)
            {
                case LineChangeKind.Added:
                    sb.Append('+').Append(line.NewText).Append('\n');
                    break;

                case LineChangeKind.Deleted:
                    sb.Append('-').Append(line.OldText).Append('\n');
                    break;

                case LineChangeKind.Modified:
                    sb.Append('-').Append(line.OldText).Append('\n');
                    sb.Append('+').Append(line.NewText).Append('\n');
                    break;

                case LineChangeKind.Unchanged when line.Excluded:
                    sb.Append(' ').Append(line.OldText).Append('\n');
                    sb.Append(' ').Append(line.NewText).Append('\n');
                    break;

                default:
                    sb.Append(' ').Append(line.OldText).Append('\n');
                    break;
            }
        }

        sb.Append("```\n\n");
    }
}
