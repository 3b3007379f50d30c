using System.Text.Json;
using PrineVik.Core.Compare;
using PrineVik.Core.Settings;

namespace PrineVik.Core.Reporting;

/// <summary>
/// Resolves report formats to their writers and saves rendered reports.
/// </summary>
public static class ReportWriters
{
    /// <summary>Resolves a format to its writer.</summary>
    /// <param name="format">The format to create a writer for.</param>
    /// <param name="colours">Colour settings, resolved for the formats that can colour; others ignore them.</param>
    /// <param name="tabSize">Columns a tab advances to.</param>
    public static IReportWriter Create(ReportFormat format, ColourSettings? colours = null, int tabSize = 3) => format switch
    {
        ReportFormat.Html     => new HtmlReportWriter(colours, tabSize),
        ReportFormat.Csv      => new CsvReportWriter(),
        ReportFormat.Json     => new JsonReportWriter(),
        ReportFormat.Rtf      => new RtfReportWriter(colours, tabSize),
        ReportFormat.Pdf      => new PdfReportWriter(colours, tabSize),
        ReportFormat.Markdown => new MarkdownReportWriter(),
        _                     => throw new ArgumentOutOfRangeException(nameof(format)),
    };

    /// <summary>Renders <paramref name="report"/> and writes it to <paramref name="path"/>.</summary>
    public static void Save(ReportDocument report, string path, ReportFormat format,
        ColourSettings? colours = null, int tabSize = 3)
    {
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(path);

        // A bare file name has no directory part, giving an empty string here; a root path gives
        // null, also treated as empty.
        string directory = Path.GetDirectoryName(path) ?? string.Empty;

        // Only a non-empty directory is created, so saving into the current directory skips this
        // call.
        if (directory.Length > 0)
        {
            Directory.CreateDirectory(directory);
        }

        // The whole report is rendered to bytes before the file is opened, so a rendering failure
        // leaves any existing file untouched.
        File.WriteAllBytes(path, Create(format, colours, tabSize).Write(report));
    }

    /// <summary>
    /// The format a file extension implies, or <see langword="null"/> when the extension is
    /// not a report format. This is the single place that mapping is decided.
    /// </summary>
    public static ReportFormat? FromExtension(string path)
    {
        ArgumentNullException.ThrowIfNull(path);

        // Matching is case-insensitive, so "REPORT.HTML" maps to Html; an extension-less path
        // yields an empty string and therefore null.
        return Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".html" or ".htm" => ReportFormat.Html,
            ".csv"            => ReportFormat.Csv,
            ".json"           => ReportFormat.Json,
            ".rtf"            => ReportFormat.Rtf,
            ".pdf"            => ReportFormat.Pdf,
            ".md" or ".markdown" => ReportFormat.Markdown,
            _                 => null,
        };
    }
}
