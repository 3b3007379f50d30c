/*
 * Why reading a report back failed, from malformed input to a withdrawn kind.
 */
namespace PrineVik.Core.Reporting;

public enum ReportReadFault
{
    Malformed,
    NotAReport,
    UnsupportedVersion,
    WithdrawnKind,
}
