using System.Globalization;
using System.Text;
using PrineVik.Core.Diff;
using PrineVik.Core.Text;

namespace PrineVik.Core.Reporting;

/// <summary>Writes the tables and diff lines of a report as comma-separated values.</summary>
/// <remarks>
/// Every record starts with the heading of the section it comes from. Each table is led by a
/// header record of its columns; the diff lines share one header record, written before the
/// first of them, and a changed line is one record holding both its texts.
/// </remarks>
public sealed class CsvReportWriter : ITextReportWriter
{
    private static readonly string[] DiffColumns = ["Section", "Kind", "Old line", "New line", "Old text", "New text"];

    /// <inheritdoc/>
    public ReportFormat Format => ReportFormat.Csv;

    /// <inheritdoc/>
    public string FileExtension => ".csv";

    /// <inheritdoc/>
    public string MediaType => "text/csv";

    /// <inheritdoc/>
    public byte[] Write(ReportDocument report) => PbEncodings.Utf8NoBom.GetBytes(WriteText(report));

    /// <inheritdoc/>
    public string WriteText(ReportDocument report)
    {
        ArgumentNullException.ThrowIfNull(report);

        StringBuilder sb = new();
        bool diffHeader = false;

        foreach (ReportSection section in report.Sections)
        {
            if (section.Table is { } table)
            {
                Record(sb, ["Section", .. table.Columns]);

                foreach (ReportTableRow row in table.Rows)
                {
                    Record(sb, [section.Heading, .. row.Cells]);
                }
            }

            foreach (ReportDiffLine line in section.Blocks.SelectMany(b => b.Lines))
            {
                if (!diffHeader)
                {
                    Record(sb, DiffColumns);
                    diffHeader = true;
                }

                // An excluded unchanged line is named as such, as the other writers shade it apart.
                string kind = line.Kind is LineChangeKind.Unchanged && line.Excluded ? "Excluded" : line.Kind.ToString();

                Record(sb, [section.Heading, kind, Number(line.OldLine), Number(line.NewLine), line.OldText, line.NewText]);
            }
        }

        return sb.ToString();
    }

    private static void Record(StringBuilder sb, IReadOnlyList<string> fields)
    {
        for (int i = 0; i < fields.Count; i++)
        {
            if (i > 0)
            {
                sb.Append(',');
            }

            // Only a field holding a separator, a quote or a line break is quoted, with its quotes
            // doubled.
            string field = fields[i];
            sb.Append(field.AsSpan().IndexOfAny(",\"\r\n") >= 0 ? $"\"{field.Replace("\"", "\"\"")}\"" : field);
        }

        sb.Append('\n');
    }

    private static string Number(int? value) => value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
}
