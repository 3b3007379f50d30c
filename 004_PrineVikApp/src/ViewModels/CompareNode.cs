using System.Collections.ObjectModel;
using PrineVik.App.Controls;
using PrineVik.App.Mvvm;
using PrineVik.Core.Compare;
using PrineVik.Core.Merge;

namespace PrineVik.App.ViewModels;

/// <summary>
/// One node of a file comparison's tree: the compared node, the merge item that stands for it when
/// there is one, and the state the tree view keeps (expanded, selected).
/// </summary>
public sealed class CompareNode : ObservableObject
{
    private readonly MergeItem? _item;
    private bool _isExpanded;
    private bool _isSelected;

    public CompareNode(NodeComparison comparison, MergeItem? item)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        Comparison = comparison;
        _item = item;
    }

    public NodeComparison Comparison { get; }

    public string Name => Comparison.Name;

    /// <summary>The node above this one; null for the root.</summary>
    public CompareNode? Parent { get; private set; }

    public ObservableCollection<CompareNode> Children { get; } = [];

    /// <summary>
    /// The merge state once the item has a merge item, otherwise the compared status.
    /// </summary>
    public MergeIcon Icon => _item is not null
        ? StatusIcon.ForMerge(_item.State)
        : StatusIcon.ForStatus(Comparison.Status);

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public void Add(CompareNode child)
    {
        ArgumentNullException.ThrowIfNull(child);
        child.Parent = this;
        Children.Add(child);
    }

    /// <summary>A merge has changed the item's state: the icon is read again.</summary>
    public void RefreshIcon() => Raise(nameof(Icon));

    public override string ToString() => Name;
}
