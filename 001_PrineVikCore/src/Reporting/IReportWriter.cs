namespace PrineVik.Core.Reporting;

/// <summary>One standalone report representation.</summary>
/// <remarks>
/// Writers are deliberately thin: the Core report document is the only model they serialise.
/// HTML, CSV, JSON, RTF, PDF and Markdown therefore cannot grow independent comparison or syntax
/// semantics.
/// </remarks>
public interface IReportWriter
{
    /// <summary>
    /// The extension and media type describe the bytes Write returns for this format.
    /// </summary>
    ReportFormat Format { get; }
    string FileExtension { get; }
    string MediaType { get; }
    byte[] Write(ReportDocument report);
}

/// <summary>A writer whose canonical bytes are UTF-8 text.</summary>
public interface ITextReportWriter : IReportWriter
{
    /// <summary>
    /// Text form of the same report; Write is expected to encode it as UTF-8.
    /// </summary>
    string WriteText(ReportDocument report);
}
