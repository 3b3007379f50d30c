using PrineVik.Core.Diff;
using PrineVik.Core.Model;

namespace PrineVik.Core.Compare;

/// <summary>One node of a compared tree: the node on each side, its status and its line diff.</summary>
/// <param name="Old">Null when the node exists only on the new side.</param>
/// <param name="New">Null when the node was deleted.</param>
public sealed class NodeComparison(
    string Key,
    string Name,
    NodeKind Kind,
    ChangeStatus Status,
    HierarchyNode? Old,
    HierarchyNode? New,
    LineDiffResult Diff,
    IReadOnlyList<NodeComparison> Children)
{
    public string Key { get; } = Key;
    public string Name { get; } = Name;
    public NodeKind Kind { get; } = Kind;
    public ChangeStatus Status { get; } = Status;
    public HierarchyNode? Old { get; } = Old;
    public HierarchyNode? New { get; } = New;
    public LineDiffResult Diff { get; } = Diff;
    public IReadOnlyList<NodeComparison> Children { get; } = Children;

    /// <summary>The status merges work from.</summary>
    public ChangeStatus EffectiveStatus => Status;

    public string? OldSignature => Old?.Signature;
    public string? NewSignature => New?.Signature;

    /// <summary>This node or any node beneath it differs.</summary>
    public bool HasChanges => Status != ChangeStatus.Unchanged || Children.Any(c => c.HasChanges);

    public IEnumerable<NodeComparison> DescendantsAndSelf()
    {
        yield return this;
        foreach (var child in Children)
            foreach (var node in child.DescendantsAndSelf())
                yield return node;
    }
}
