/*
 * Describes one merge decision for a node as a record, keeping both sides' change status, the
 * chosen source, any conflicts, the merged lines and optional base-anchor and per-side line data,
 * plus an exception type for merge failures.
 */
using PrineVik.Core.Compare;
using PrineVik.Core.Model;

namespace PrineVik.Core.Merge;

public sealed record MergeAction(
    string Key,
    string Name,
    NodeKind NodeKind,
    MergeActionKind Kind,
    ChangeStatus File1Status,
    ChangeStatus File2Status,
    MergeSide Source,
    IReadOnlyList<MergeConflict> Conflicts,
    IReadOnlyList<string> MergedLines,
    string Description)
{
    public string? ParentKey { get; init; }
    internal IReadOnlyList<MergedSourceChoice> SourceChoices { get; init; } = [];
    public HierarchyNode? BaseNode { get; init; }
    public int BaseAnchorLine { get; init; }
    public bool BaseAnchorAtOpener { get; init; }
    public IReadOnlyList<string> BaseLines { get; init; } = [];
    public IReadOnlyList<string> File1Lines { get; init; } = [];
    public IReadOnlyList<string> File2Lines { get; init; } = [];
    /// <summary>
    /// Both flags are derived from Kind alone, so at most one of them is true for any action.
    /// </summary>
    public bool IsConflict => Kind == MergeActionKind.Conflict;
    public bool IsAutoMergeable => Kind == MergeActionKind.AutoMergeable;

    public override string ToString() => $"{Kind} {Key}: {Description}";
}

public sealed class MergeException : Exception
{
    public MergeException(string message) : base(message) { }
    public MergeException(string message, Exception innerException) : base(message, innerException) { }
}
