/*
 * Immutable record types that carry the results of listing a container's entries and of validating
 * libraries, shaped for JSON output.
 */
using System.Text.Json;

namespace PrineVik.Cli.Json;

public sealed record EntryDto(
    string Name,
    string Type,
    string Kind,
    int Size,
    int CommentLength,
    string MtimeUtc,
    string Comment);

public sealed record ListResult(
    int SchemaVersion,
    string Container,
    string Flavour,
    int EntryCount,
    IReadOnlyList<EntryDto> Entries);

/// <summary>
/// Offset and Entry are nullable, so a finding can point to neither a byte position nor a named
/// entry.
/// </summary>
public sealed record FindingDto(
    string Code,
    string Severity,
    string Message,
    long? Offset,
    string? Entry);

public sealed record ValidateInputDto(string Path, int LibraryCount);

/// <summary>
/// Holds per-status counts of validated libraries next to the total library count.
/// </summary>
public sealed record ValidateSummaryDto(
    int LibraryCount,
    int Valid,
    int Warnings,
    int Damaged,
    int Unreadable,
    int Missing,
    int Unverified);

public sealed record ValidateErrorDto(string Code, string Message);
