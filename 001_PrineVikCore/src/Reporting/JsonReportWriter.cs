using PrineVik.Core.Text;

namespace PrineVik.Core.Reporting;

/// <summary>Writes a report as the JSON prinevik itself reads back.</summary>
public sealed class JsonReportWriter : ITextReportWriter {
    /// <inheritdoc />
    public ReportFormat Format => ReportFormat.Json;

    /// <inheritdoc />
    public string FileExtension => ".json";

    /// <inheritdoc />
    public string MediaType => "application/json";

    /// <inheritdoc />
    public byte[] Write(ReportDocument report) => PbEncodings.Utf8NoBom.GetBytes(WriteText(report));

    /// <inheritdoc />
    /// <remarks>
    /// Line endings are normalised to LF, and the text ends in a final newline.
    /// </remarks>
    public string WriteText(ReportDocument report)
        => ReportJson.Serialize(report).ReplaceLineEndings("\n") + "\n";
}
