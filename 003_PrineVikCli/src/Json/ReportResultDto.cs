/*
 * Declares an immutable record holding a report result's metadata, counts and the report document.
 */
namespace PrineVik.Cli.Json;

/// <summary>
/// Output, Bytes and Sha256 are nullable and may be left unset.
/// </summary>
public sealed record ReportResultDto(
    int SchemaVersion,
    string Kind,
    string Old,
    string New,
    string ReportFormat,
    string? Output,
    long? Bytes,
    string? Sha256,
    int SectionCount,
    int RowCount,
    int DiffLineCount,
    PrineVik.Core.Reporting.ReportDocument Report);
