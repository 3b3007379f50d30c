namespace PrineVik.Cli.Json;

/// <summary>JSON representation of a <see cref="PrineVik.Core.Merge.MergeWarning"/>.</summary>
/// <param name="Code">Warning code (e.g. <c>UNSUPPORTED_KIND</c>).</param>
/// <param name="NodeKey">QualifiedPath of the affected node, or null for file-level warnings.</param>
/// <param name="Message">Human-readable description.</param>
public sealed record MergeWarningDto(string Code, string? NodeKey, string Message);

/// <summary>
/// JSON representation of a <see cref="PrineVik.Core.Merge.MergeResult"/>.
/// </summary>
/// <param name="SchemaVersion">Version of the JSON schema.</param>
/// <param name="File1">Path to File1 as given on the command line.</param>
/// <param name="Base">Path to Base as given on the command line.</param>
/// <param name="File2">Path to File2 as given on the command line.</param>
/// <param name="Output">Path to the output file as given on the command line.</param>
/// <param name="Clean">True when there are no conflicts and no warnings.</param>
/// <param name="Written">True when the output file was actually written.</param>
/// <param name="AutoMerged">Count of auto-resolved node lifecycle events.</param>
/// <param name="Actions">Auto-merge lifecycle events.</param>
/// <param name="Conflicts">Unresolved conflicts.</param>
/// <param name="Warnings">Warnings from the merge operation (e.g. partial-pair resolution).</param>
public sealed record MergeResultDto(
    int SchemaVersion,
    string File1,
    string Base,
    string File2,
    string Output,
    bool Clean,
    bool Written,
    int AutoMerged,
    IReadOnlyList<MergeActionDto> Actions,
    IReadOnlyList<ConflictDto> Conflicts,
    IReadOnlyList<MergeWarningDto> Warnings,
    IReadOnlyList<string> Diagnostics,
    IReadOnlyList<InputDiagnosticDto> InputDiagnostics);
