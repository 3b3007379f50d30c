namespace PrineVik.Core.Diff;

/// <summary>
/// One aligned row of a side-by-side diff: a line of either side, or both, with the changed runs
/// of a modified line.
/// </summary>
/// <param name="Kind">What happened to the line.</param>
/// <param name="OldLine">The 1-based line number in the old text, or null for an added line.</param>
/// <param name="NewLine">The 1-based line number in the new text, or null for a deleted line.</param>
public sealed record DiffRow(
    LineChangeKind Kind,
    int? OldLine,
    int? NewLine,
    string OldText,
    string NewText,
    IReadOnlyList<TextRange> OldRanges,
    IReadOnlyList<TextRange> NewRanges)
{
    /// <summary>The lines differ, but only in what the options ignore.</summary>
    public bool Excluded { get; init; }

    /// <summary>A line only the old text has.</summary>
    public static DiffRow Deleted(int oldLine, string text)
        => new(LineChangeKind.Deleted, oldLine, null, text, string.Empty, [], []);

    /// <summary>A line only the new text has.</summary>
    public static DiffRow Added(int newLine, string text)
        => new(LineChangeKind.Added, null, newLine, string.Empty, text, [], []);
}
