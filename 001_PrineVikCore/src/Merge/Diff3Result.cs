namespace PrineVik.Core.Merge;

/// <summary>
/// Record of a body adopted wholesale from one side because the other side
/// did not touch it. <paramref name="Target"/> is where the body sits in the
/// merged text; <paramref name="Chosen"/> is the same text in the side it
/// survived from, which is also its position in that side's own
/// reconstruction. The two differ exactly by the edits elsewhere in the
/// file.
/// </summary>
internal readonly record struct MergedSourceChoice(LineSpan Target, MergeSide Side, LineSpan Chosen);

/// <summary>
/// Outcome of a three-way merge; <see cref="SourceChoices"/> is internal
/// because the spans are the provenance channel's business.
/// </summary>
public sealed record Diff3Result(IReadOnlyList<string> Lines, IReadOnlyList<MergeConflict> Conflicts)
{
    /// <summary>
    /// Clean looks only at conflicts; adopted bodies in SourceChoices do not affect it.
    /// </summary>
    public bool Clean => Conflicts.Count == 0;

    /// <summary>
    /// This defaults to empty, so a result built without setting it never exposes null.
    /// </summary>
    internal IReadOnlyList<MergedSourceChoice> SourceChoices { get; init; }
        = Array.Empty<MergedSourceChoice>();
};
