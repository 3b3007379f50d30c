using System.Text.Json;

namespace PrineVik.Cli.Json;

/*
 * Output DTOs for "prinevik validate --output json". camelCase on the wire, integers stay
 * integers, one document and nothing after it. Additive changes land in this layer first;
 * SchemaVersion moves only when the shape changes incompatibly.
 */

/// <summary>
/// The versioned validate report. <see cref="Valid"/> and the summary counts derive from
/// the same findings, so a consumer that gates on <c>valid</c> and one that counts errors
/// can never disagree.
/// </summary>
/// <param name="SchemaVersion">The shape version. Increments only on an incompatible change; additions are free.</param>
/// <param name="Inputs">The inputs as submitted.</param>
/// <param name="Valid">True when nothing found bars a diff from running.</param>
/// <param name="Summary">The counts.</param>
/// <param name="Libraries">Every library reached, in list order.</param>
/// <param name="Notes">Detection observations that travel beside rather than inside a library.</param>
public sealed record ValidateResult(
    int SchemaVersion,
    IReadOnlyList<ValidateInputDto> Inputs,
    bool Valid,
    ValidateSummaryDto Summary,
    IReadOnlyList<ValidateLibraryDto> Libraries,
    IReadOnlyList<ValidateNoteDto> Notes);

/// <summary>One library's outcome: where it was found, what it holds, and whatever detection recorded about it.</summary>
/// <param name="Container">The library as named.</param>
/// <param name="State">The library's state as detection read it.</param>
/// <param name="Flavour">The read posture, never a label for "good".</param>
/// <param name="ListedBy">What detection read the listing from; null when no listing was found.</param>
/// <param name="ErrorCount">Error-folded findings.</param>
/// <param name="WarningCount">Warning-folded findings.</param>
/// <param name="Findings">Every finding raised for this library.</param>
/// <param name="Error">Non-null when this library could not be read at all.</param>
public sealed record ValidateLibraryDto(
    string Container,
    string State,
    string Flavour,
    string? ListedBy,
    int ErrorCount,
    int WarningCount,
    IReadOnlyList<FindingDto> Findings,
    ValidateErrorDto? Error);

/// <summary>
/// A detection observation traveling beside the libraries: it has no member or library to
/// fold onto. In text mode these surface on stderr; the report keeps them as data.
/// </summary>
/// <param name="Kind">The kind of observation.</param>
/// <param name="Path">The entry the note concerns, as read.</param>
/// <param name="Detail">What the note is about.</param>
/// <param name="Message">Detection's message, delivered verbatim.</param>
public sealed record ValidateNoteDto(string Kind, string Path, string Detail, string Message);
