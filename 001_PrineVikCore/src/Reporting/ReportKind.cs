/*
 * The kinds of report that can be produced, from comparisons to library verification.
 */
namespace PrineVik.Core.Reporting;

public enum ReportKind
{
    Comparison,
    ComparisonChanges,
    FullFile,
    FileChanges,
    CurrentScript,
    LibraryVerification,
}
