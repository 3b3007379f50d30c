/*
 * Immutable value records describing a comparison: each side's file metadata and hash, the options
 * applied, and the result counts.
 */
namespace PrineVik.Cli.Json;

/// <summary>
/// Entry is the only nullable field here, so a side may carry no entry value.
/// </summary>
public sealed record SideDto(
    string Path,
    string? Entry,
    string FileType,
    string Encoding,
    int Bytes,
    int Lines,
    string Sha256);

public sealed record CompareOptionsDto(
    bool IgnoreWhitespace,
    bool IgnoreCase,
    double ResyncThreshold,
    string InlineMode,
    bool SyncModifiedFunctionNames,
    int Context);

public sealed record CountsDto(int New, int Modified, int Deleted, int Unchanged);
