using System.Windows.Input;
using PrineVik.App.Controls;
using PrineVik.App.Mvvm;
using PrineVik.Core.Merge;

namespace PrineVik.App.ViewModels;

/// <summary>
/// One line of the three-way merge's list of changes: a changed item, where it stands in the
/// session, and the decisions that can be taken for it from the list.
/// </summary>
public sealed class MergeActionRow : ObservableObject
{
    private readonly ThreeWayMergeSession _session;

    /// <param name="decide">Takes one side for the whole item; the document's own decision.</param>
    /// <param name="canDecide">Whether a decision may be taken now.</param>
    public MergeActionRow(ThreeWayMergeSession session, MergeAction action, Action<string, MergeSide> decide, Func<bool> canDecide)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(action);
        ArgumentNullException.ThrowIfNull(decide);
        ArgumentNullException.ThrowIfNull(canDecide);
        _session = session;
        Action = action;
        TakeFile1Command = new RelayCommand(() => decide(Key, MergeSide.File1), canDecide);
        KeepBaseCommand = new RelayCommand(() => decide(Key, MergeSide.Base), canDecide);
        TakeFile2Command = new RelayCommand(() => decide(Key, MergeSide.File2), canDecide);
    }

    public MergeAction Action { get; }

    public string Key => Action.Key;

    public string Name => Action.Name;

    public string Description => Action.Description;

    /// <summary>A conflict no side, block choice or hand edit has settled yet.</summary>
    public bool IsUnresolvedConflict => Action.IsConflict
        && _session.UnresolvedConflicts.Any(conflict => string.Equals(conflict.Key, Key, StringComparison.OrdinalIgnoreCase));

    public MergeState State => _session.StateOf(Key);

    public MergeIcon Icon => StatusIcon.ForMerge(State);

    public ICommand TakeFile1Command { get; }

    public ICommand KeepBaseCommand { get; }

    public ICommand TakeFile2Command { get; }

    /// <summary>The session has moved on: everything the row shows is read again.</summary>
    public void Refresh()
    {
        Raise(nameof(IsUnresolvedConflict));
        Raise(nameof(State));
        Raise(nameof(Icon));
    }

    public override string ToString() => Name + ": " + Description;
}
