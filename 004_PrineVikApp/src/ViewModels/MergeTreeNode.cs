using System.Collections.ObjectModel;
using PrineVik.App.Mvvm;
using PrineVik.Core.Merge;

namespace PrineVik.App.ViewModels;

/// <summary>
/// One node of the three-way merge tree: a merge action, the nodes beneath it, and the state the
/// tree view keeps (expanded, selected).
/// </summary>
public sealed class MergeTreeNode : ObservableObject
{
    private bool _isExpanded;
    private bool _isSelected;

    public MergeTreeNode(MergeAction action)
    {
        ArgumentNullException.ThrowIfNull(action);
        Action = action;
    }

    public MergeAction Action { get; }

    public string Key => Action.Key;

    public string Name => Action.Name;

    /// <summary>The node above this one; null for the root.</summary>
    public MergeTreeNode? Parent { get; private set; }

    public ObservableCollection<MergeTreeNode> Children { get; } = [];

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

    public void Add(MergeTreeNode child)
    {
        ArgumentNullException.ThrowIfNull(child);
        child.Parent = this;
        Children.Add(child);
    }

    /// <summary>This node or the first node beneath it with the key, compared ignoring case; null
    /// when there is none.</summary>
    public MergeTreeNode? Find(string key)
    {
        if (string.Equals(Key, key, StringComparison.OrdinalIgnoreCase))
            return this;
        foreach (var child in Children)
            if (child.Find(key) is { } found)
                return found;
        return null;
    }

    /// <summary>Expands every node above this one, so the tree shows it.</summary>
    public void Reveal()
    {
        for (var ancestor = Parent; ancestor is not null; ancestor = ancestor.Parent)
            ancestor.IsExpanded = true;
    }

    public override string ToString() => Name;
}
