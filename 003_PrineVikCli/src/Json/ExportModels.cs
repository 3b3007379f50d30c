namespace PrineVik.Cli.Json;

/*
 * Output DTOs for "prinevik --export ... --output json". Same conventions as the diff's
 * models: camelCase, integers stay integers, one document and nothing after it. Additive
 * changes land here and do not move SchemaVersion; it increments only on an incompatible change.
 */

/// <summary>The versioned export result. On success one entry per file written, in container order; on failure empty.</summary>
/// <param name="SchemaVersion">The shape version.</param>
/// <param name="Container">The container as detection resolved it.</param>
/// <param name="OutputDirectory">Where the files landed.</param>
/// <param name="FileCount">How many files were written. Zero on any failure.</param>
/// <param name="Files">The files written this run, in container order. Empty when the run failed.</param>
public sealed record ExportResult(
    int SchemaVersion,
    string Container,
    string OutputDirectory,
    int FileCount,
    IReadOnlyList<WrittenFileDto> Files);

/// <summary>One exported file, identified by entry and path together.</summary>
/// <param name="Entry">The entry name with its true case, as the container holds it.</param>
/// <param name="Path">Where this run wrote it.</param>
/// <param name="Bytes">The size on disk.</param>
/// <param name="Sha256">The hash of what was written.</param>
public sealed record WrittenFileDto(string Entry, string Path, int Bytes, string Sha256);
