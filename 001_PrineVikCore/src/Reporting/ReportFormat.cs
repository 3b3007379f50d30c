/*
 * The six report output formats that an IReportWriter can declare as its Format.
 */
namespace PrineVik.Core.Reporting;

public enum ReportFormat
{
    Html,
    Csv,
    Json,
    Rtf,
    Pdf,
    Markdown,
}
