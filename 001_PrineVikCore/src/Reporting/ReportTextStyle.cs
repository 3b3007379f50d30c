/*
 * Internal text styles used in report layout: title, heading, metadata, table cells and code.
 */
namespace PrineVik.Core.Reporting;

internal enum ReportTextStyle
{
    Title,
    Heading,
    Meta,
    TableHeader,
    TableCell,
    Code,
}
