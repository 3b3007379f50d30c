using PrineVik.Core.Pbl;
namespace PrineVik.Core.Compare;

/// <summary>
/// One row of the flat two-sided file summary.
/// </summary>
/// <param name="TypeLabel">Display type; "n/a" on the side that doesn't exist.</param>
/// <param name="OldSize">File size in bytes; 0 on the side that doesn't exist.</param>
public sealed record SummaryRow(
    string Name,
    ChangeStatus Status,
    string TypeLabel,
    CompareTarget Old,
    CompareTarget New,
    int OldSize,
    int NewSize,
    DateTimeOffset? OldModified,
    DateTimeOffset? NewModified)
{
    /// <summary>
    /// True when both sides exist and are source kinds, so the differ can open
    /// them; system entries and non-source sides report false.
    /// </summary>
    public bool CanDrillDown =>
        Old is not null && New is not null && IsSource(Old) && IsSource(New);

    /// <summary>
    /// A side that is not a library entry always counts as source, so only entry sides go through
    /// the classifier; this is what lets system entries and non-source kinds turn off drill-down
    /// while other targets stay openable. The null-forgiving Entry! relies on IsEntry being true
    /// only when Entry is set, so a target that reports IsEntry with no entry would fail here
    /// rather than count as non-source.
    /// </summary>
    private static bool IsSource(CompareTarget target) =>
        !target.IsEntry || PblEntryClassifier.IsSource(target.Entry!);

    /// <summary>The file was renamed, whether or not its content changed.</summary>
    public bool IsRenamedPair =>
        Status is ChangeStatus.RenamedUnchanged or ChangeStatus.RenamedModified;
}

/// <summary>
/// Result of comparing two file sets: the flat summary rows in file order,
/// the change tally, and the notes about what couldn't be matched cleanly.
/// </summary>
public sealed record FileSetComparison(
    IReadOnlyList<SummaryRow> Rows,
    ChangeCounts Counts,
    IReadOnlyList<FileSetNote> Notes)
{
    /// <summary>
    /// Rename pairs that could not be resolved on their own and were handed
    /// back for a decision. Empty unless set.
    /// </summary>
    public IReadOnlyList<RenamePairRequest> UnresolvedPairs { get; init; } = Array.Empty<RenamePairRequest>();

    /// <summary>No counted change at all.</summary>
    public bool Identical => Counts.Changed == 0;

    /// <summary>
    /// Rows the review surface wants: everything except plain "unchanged" and
    /// "renamed-unchanged".
    /// </summary>
    public IEnumerable<SummaryRow> Changed() => Rows.Where(r => r.Status is not (ChangeStatus.Unchanged or ChangeStatus.RenamedUnchanged));
}
