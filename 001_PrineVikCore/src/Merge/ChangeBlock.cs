using PrineVik.Core.Compare;

namespace PrineVik.Core.Merge;

/// <summary>A run of lines.</summary>
/// <param name="Start">Zero-based index of the first line.</param>
/// <param name="Length">Number of lines; zero for a position between two lines.</param>
public readonly record struct LineSpan(int Start, int Length)
{
    /// <summary>
    /// Exclusive end: Start 2, Length 3 gives End 5, covering lines 2, 3 and 4.
    /// </summary>
    public int End => Start + Length;
    /// <summary>
    /// A zero-length span names the line it sits before, as "before 4"; otherwise both ends are
    /// inclusive, as "2..4".
    /// </summary>
    public override string ToString() => Length == 0 ? $"before {Start}" : $"{Start}..{End - 1}";
}

/// <summary>
/// One place where the old version and the new version of a single node differ.
/// A node can have any number of these, and each can be merged on its own.
/// </summary>
/// <param name="Index">Zero-based block number, in source order.</param>
/// <param name="Status">How this block differs: new, changed or removed.</param>
/// <param name="Old">Lines of the old version covered by this block.</param>
/// <param name="New">Lines of the new version covered by this block.</param>
/// <param name="OldLines">Text of the old version for this block.</param>
/// <param name="NewLines">Text of the new version for this block.</param>
public sealed record ChangeBlock(
    int Index,
    ChangeStatus Status,
    LineSpan Old,
    LineSpan New,
    IReadOnlyList<string> OldLines,
    IReadOnlyList<string> NewLines);
