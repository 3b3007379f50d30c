/*
 * Immutable records that hold comparison output for JSON: a tree of nodes, each with change counts
 * and hunks of rows carrying text ranges, and separate diagnostics tagged by side.
 */
namespace PrineVik.Cli.Json;

public sealed record InputDiagnosticDto(string Side, string Code, string Message);

public sealed record RangeDto(int Start, int Length);

public sealed record RowDto(
    string Kind,
    int? OldLine,
    int? NewLine,
    string? OldText,
    string? NewText,
    IReadOnlyList<RangeDto> OldRanges,
    IReadOnlyList<RangeDto> NewRanges);

public sealed record HunkDto(
    int OldStart,
    int OldLength,
    int NewStart,
    int NewLength,
    IReadOnlyList<RowDto> Rows);

/// <summary>
/// Children uses this same record type, so nodes nest to any depth and form a tree.
/// </summary>
public sealed record CompareNodeDto(
    string Key,
    string Name,
    string Kind,
    string Status,
    bool HasChanges,
    string OldSignature,
    string NewSignature,
    int Added,
    int Deleted,
    int Modified,
    IReadOnlyList<HunkDto> Hunks,
    IReadOnlyList<CompareNodeDto> Children);
