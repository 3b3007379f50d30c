namespace PrineVik.Core.Merge;

/// <summary>Stable provenance codes for deterministic three-way merge findings.</summary>
/// <remarks>
/// Every code states a classification of what the work changed, never what the work makes of
/// it. Consequence belongs in the text the code carries rather than in the code, where it cannot
/// be revised.
/// </remarks>
public static class MergeWarningCodes
{
    /// <summary>A control the script's In field still names, whose element block the chosen result lacks.</summary>
    public const string MissingControl = "merge.missing-control";

    /// <summary>A declared non-event routine whose block the chosen result lacks.</summary>
    /// <remarks>
    /// A routine is claimed by a declaration line in the script and by nothing structural, so a
    /// declaration whose definition the sections do not extract is either missing or was never
    /// meant to have one here.
    /// </remarks>
    public const string MissingRoutine = "merge.missing-routine";

    /// <summary>A control block whose name the script's In field does not declare.</summary>
    public const string UndeclaredControl = "merge.undeclared-control";

    /// <summary>
    /// A result holding control blocks whose create script carries none for some of its controls.
    /// </summary>
    public const string MissingCreateScript = "merge.missing-create-script";

    /// <summary>
    /// A merged live script whose re-production the deterministic regenerator would alter.
    /// </summary>
    public const string RewrittenScript = "merge.rewritten-script";

    /// <summary>
    /// Codes for conflicts left unresolved and for conflict marker text found in a result.
    /// </summary>
    public const string UnresolvedConflict = "merge.unresolved-conflict";
    public const string ConflictMarkers = "merge.conflict-markers";

    /// <summary>Plain-text source parts deliberately omitted from a recognised merge result.</summary>
    /// <remarks>
    /// Surroundings are owned by whichever column changed them, not by descent: leaving a part
    /// out is what lets the other column's change survive.
    /// </remarks>
    public const string LeftOut = "merge.left-out";
}
