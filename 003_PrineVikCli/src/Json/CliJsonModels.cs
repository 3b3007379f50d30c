/*
 * Records for the JSON the CLI prints: an error envelope for failed runs, and the container info
 * report, whose counts split entries into source, compiled and resource entries.
 */
namespace PrineVik.Cli.Json;

/// <summary>Every failing <c>--json</c> invocation prints exactly this on stderr.</summary>
public sealed record ErrorEnvelope(int SchemaVersion, ErrorInfo Error);

public sealed record ErrorInfo(string Code, string Message, string? Hint = null);

public sealed record ContainerCounts(int Source, int Compiled, int Resource);

public sealed record InfoResult(
    int SchemaVersion,
    string Container,
    string Flavour,
    string FormatVersion,
    string CreatedUtc,
    string? Comment,
    bool Embedded,
    long ContainerStart,
    long FileSize,
    int EntryCount,
    ContainerCounts Counts);
