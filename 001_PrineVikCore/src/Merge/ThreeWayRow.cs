using PrineVik.Core.Diff;

namespace PrineVik.Core.Merge;

public sealed partial record ThreeWayRow(int? LeftIndex, DiffRow? Left, int? RightIndex, DiffRow? Right)
{
    public int? BaseLine => Left?.OldLine ?? Right?.OldLine;

    /// <summary>
    /// The base text comes from whichever side kept a base line, left first, matching BaseLine.
    /// </summary>
    public string BaseText => Left?.OldLine is not null ? Left.OldText : Right?.OldLine is not null ? Right.OldText : string.Empty;

    public LineChangeKind LeftKind => Left?.Kind ?? LineChangeKind.Unchanged;

    public LineChangeKind RightKind => Right?.Kind ?? LineChangeKind.Unchanged;

    public bool LeftChanged => LeftKind != LineChangeKind.Unchanged;

    public bool RightChanged => RightKind != LineChangeKind.Unchanged;

    public bool IsChanged => LeftChanged || RightChanged;

    /// <summary>What became of the base line: the kind of the side that changed it, left first; Unchanged when neither did.</summary>
    public LineChangeKind BaseKind => LeftChanged && Left!.OldLine is not null ? LeftKind : RightChanged && Right!.OldLine is not null ? RightKind : LineChangeKind.Unchanged;

    /// <summary>True when both sides changed the row and differ in kind, in whether they have a new line, or in the new text.</summary>
    public bool IsConflict => LeftChanged && RightChanged && (LeftKind != RightKind || Left!.NewLine.HasValue != Right!.NewLine.HasValue || !string.Equals(Left.NewText, Right.NewText, StringComparison.Ordinal));

    /// <summary>Ranges of the base line that the changed sides mark; when both sides changed it, both sets together, ordered by start and length.</summary>
    public IReadOnlyList<TextRange> BaseRanges
    {
        get
        {
            // A side that left the row unchanged or has no base line adds no ranges.
            var left = LeftChanged && Left!.OldLine.HasValue ? Left.OldRanges : Array.Empty<TextRange>();
            var right = RightChanged && Right!.OldLine.HasValue ? Right.OldRanges : Array.Empty<TextRange>();
            if (right.Count == 0)
            {
                return left;
            }

            if (left.Count == 0)
            {
                return right;
            }

            var kept = new List<TextRange>();
            // Overlapping or duplicate ranges from the two sides are kept as they are, not merged.
            kept.AddRange(left.Concat(right).OrderBy(r => r.Start).ThenBy(r => r.Length));
            return kept;
        }
    }

    public DiffRow? RowFor(ThreeWayColumn column)
    {
        // Any column not located on File1 reads the right row.
        return Locate(column).Item1 == MergeSide.File1 ? Left : Right;
    }
}
