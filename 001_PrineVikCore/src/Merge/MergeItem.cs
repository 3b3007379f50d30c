using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Model;
using PrineVik.Core.Text;

namespace PrineVik.Core.Merge;

/// <summary>
/// One node of the comparison while the user is deciding what to merge.
/// It keeps both versions of its own text and of every block inside it, so any block can be
/// restored, removed or reset on its own without losing the other.
/// </summary>
public sealed class MergeItem
{
    /// <summary>
    /// Identity, texts and diff of this item come from the comparison and never change; only the
    /// choice in the history moves.
    /// </summary>
    private readonly NodeComparison _node;
    private readonly UndoBuffer<ItemState> _history;
    private readonly OperationCounter _operations;
    private readonly List<MergeItem> _children = new();
    private bool _typing;
    /// <summary>
    /// Counts this item's own changes only, so revisions order this item's steps but are not
    /// comparable between items.
    /// </summary>
    private long _lastRevision;

    internal MergeItem(NodeComparison node, OperationCounter operations)
    {
        _node = node;
        _operations = operations;
        // Block order must match the order of changed runs in the diff rows, because Merge pairs
        // the nth run with the nth block.
        Blocks = ChangeBlocks.Of(node);
        // Blocks start at the new text and the item starts out untouched.
        _history = new UndoBuffer<ItemState>(
            new ItemState(new bool[Blocks.Count], null, 0));
    }

    internal NodeComparison Node => _node;
    public string Key => _node.Key;
    public string Name => _node.Name;
    public NodeKind Kind => _node.Kind;
    public ChangeStatus Status => _node.Status;

    /// <summary>The status the merge works from.</summary>
    public ChangeStatus EffectiveStatus => _node.EffectiveStatus;

    /// <summary>True when this item has text to decide about, as opposed to only the items inside it.</summary>
    public bool OwnsText => Blocks.Count > 0 || _node.New?.Lines.Count > 0 || _node.Old?.Lines.Count > 0;

    /// <summary>True once the text has been typed over; a typed version is never overwritten.</summary>
    public bool IsHandEdited => _history.Current.Edited != null;

    /// <summary>True while this item has never been changed, at any level.</summary>
    public bool IsUntouched => !IsHandEdited && !System.Array.Exists(_history.Current.TakeOld, x => x);

    /// <summary>
    /// Moves every time this item's own choice changes, so a list can be ordered by how recently
    /// each item was changed. Zero while the item is untouched.
    /// </summary>
    public long Revision => IsUntouched ? 0 : _history.Current.Revision;
    public IReadOnlyList<string> SourceLines
        => _node.New?.Lines ?? _node.Old?.Lines ?? Array.Empty<string>();
    public string OldSignature => _node.OldSignature;
    public string NewSignature => _node.NewSignature;
    public IReadOnlyList<ChangeBlock> Blocks { get; }
    public IReadOnlyList<MergeItem> Children => _children;

    public IEnumerable<MergeItem> DescendantsAndSelf()
    {
        yield return this;
        foreach (var child in _children)
            foreach (var node in child.DescendantsAndSelf())
                yield return node;
    }

    public MergeState State
    {
        get
        {
            var current = _history.Current;
            if (current.Edited != null)
                return MergeState.Edited;

            bool anyOld, allOld;
            if (Blocks.Count > 0)
            {
                anyOld = System.Array.Exists(current.TakeOld, x => x);
                allOld = System.Array.TrueForAll(current.TakeOld, x => x);
            }
            else
            {
                // An item with no blocks of its own reports on the items below it that do have
                // blocks; untouched ones count as taking the new text.
                var below = DescendantsAndSelf().Skip(1).Where(i => i.Blocks.Count > 0).ToList();
                if (below.Count == 0)
                    return MergeState.Unchanged;
                anyOld = below.Exists(i => !i.IsUntouched);
                // A hand-edited child counts as touched for "any" but never as fully old, so
                // typing below always yields Mixed or the new-side state, never NewRemoved,
                // DeletedRestored or ModifiedRestored.
                allOld = below.TrueForAll(i => !i.IsHandEdited && System.Array.TrueForAll(i._history.Current.TakeOld, x => x));
            }

            return EffectiveStatus switch
            {
                ChangeStatus.New => allOld ? MergeState.NewRemoved : anyOld ? MergeState.Mixed : MergeState.New,
                ChangeStatus.Deleted => allOld ? MergeState.DeletedRestored : anyOld ? MergeState.Mixed : MergeState.Deleted,
                ChangeStatus.Modified => allOld ? MergeState.ModifiedRestored : anyOld ? MergeState.Mixed : MergeState.Modified,
                _ => MergeState.Unchanged
            };
        }
    }

    /// <summary>What this item produces when the merged package is written out.</summary>
    public IReadOnlyList<string> MergedLines => Merge(_history.Current);

    /// <summary>True when this item contributes anything to the merged package.</summary>
    public bool IsIncluded => MergedLines.Count > 0;

    /// <summary>Puts the old version of this item back, and of the items inside it unless told otherwise.</summary>
    public bool Restore(bool includeChildren = true)
    {
        // Checks the item's own status only; children are moved by Cascade whatever their status.
        if (EffectiveStatus is not (ChangeStatus.Deleted or ChangeStatus.Modified))
            throw new MergeException($"'{Key}' is {EffectiveStatus}; only a deleted or modified item can be restored.");
        return Cascade(includeChildren, true);
    }

    /// <summary>Keeps this new item out of the merged package, and the items inside it unless told otherwise.</summary>
    public bool RemoveNew(bool includeChildren = true)
    {
        if (EffectiveStatus != ChangeStatus.New)
            throw new MergeException($"'{Key}' is {EffectiveStatus}; only a new item can be removed.");
        return Cascade(includeChildren, true);
    }

    /// <summary>Starts this item, and everything inside it, over from the comparison.</summary>
    public bool Reset(bool includeChildren = true) => Cascade(includeChildren, false);

    /// <summary>Types over the item's own text.</summary>
    public bool Edit(IEnumerable<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        if (!OwnsText)
            throw new MergeException($"'{Key}' has no text of its own; its content is the items below it.");

        var edited = lines.ToArray();
        var current = _history.Current;
        // Typing the same text again adds no undo step and reports no change.
        if (current.Edited != null && current.Edited.SequenceEqual(edited, StringComparer.Ordinal))
            return false;

        // Typing one letter at a time must be undoable as a whole, not letter by letter.
        if (_typing && current.Edited != null)
        {
            // Replacing the top entry keeps the operation number of the first keystroke, so the
            // whole run still undoes with the parent as one command.
            _history.Replace(current with { Edited = edited, Revision = ++_lastRevision });
            return true;
        }

        // Typing keeps the block choices underneath, so undoing the edit brings back the blocks as
        // they were.
        _history.Push(new ItemState(current.TakeOld, edited, _operations.Next(), ++_lastRevision));
        _typing = true;
        return true;
    }

    /// <summary>Ends the current run of typing so that the next change is its own undo step.</summary>
    public void EndEdit() => _typing = false;

    /// <summary>Puts one block's version of the old text back into the merged package.</summary>
    public bool RestoreBlock(int index)
    {
        if (Block(index).Status == ChangeStatus.New)
            throw new MergeException($"Block {index} of '{Key}' is new; use RemoveNewBlock.");
        return TakeBlock(index, true);
    }

    /// <summary>Keeps a new block out of the merged package.</summary>
    public bool RemoveNewBlock(int index)
    {
        var block = Block(index);
        if (block.Status != ChangeStatus.New)
            throw new MergeException($"Block {index} of '{Key}' is {block.Status}; use RestoreBlock.");
        return TakeBlock(index, true);
    }

    /// <summary>Sets one block back to the new text, whatever it was before.</summary>
    public bool ResetBlock(int index)
    {
        // Called only for its range check.
        Block(index);
        return TakeBlock(index, false);
    }

    /// <summary>The block a line of the written text belongs to, so an editor can offer its commands.</summary>
    public int BlockAtRow(int rowIndex) => ChangeBlocks.At(_node, rowIndex);

    public MergeVersion BlockVersion(int index)
    {
        Block(index);
        return _history.Current.TakeOld[index] ? MergeVersion.Old : MergeVersion.New;
    }

    public MergeState BlockState(int index)
    {
        var block = Block(index);
        var takeOld = _history.Current.TakeOld[index];
        return block.Status switch
        {
            ChangeStatus.New => takeOld ? MergeState.NewRemoved : MergeState.New,
            ChangeStatus.Deleted => takeOld ? MergeState.DeletedRestored : MergeState.Deleted,
            _ => takeOld ? MergeState.ModifiedRestored : MergeState.Modified
        };
    }

    public bool CanUndo => _history.CanUndo;
    public bool CanRedo => _history.CanRedo;
    public int HistoryDepth => _history.Depth;

    /// <summary>Undoes the most recent change, including one made to one of this item's children.</summary>
    public bool Undo()
    {
        if (!_history.CanUndo)
            return false;
        // The operation is read before undoing, since afterwards Current is the earlier state.
        var operation = _history.Current.Operation;
        _typing = false;
        _history.Undo();
        // One user command can touch the item and some of its children. Undo those touched by the
        // same command so that the whole command disappears together; each still has its own undo.
        foreach (var child in DescendantsAndSelf().Skip(1))
        {
            // Only a child whose top entry carries the same operation is undone; a child changed
            // later on its own is left alone, and the parent still undoes.
            if (child._history.CanUndo && child._history.Current.Operation == operation)
            {
                child._typing = false;
                child._history.Undo();
            }
        }
        return true;
    }

    /// <summary>Repeats the change that was undone.</summary>
    public bool Redo()
    {
        if (!_history.CanRedo)
            return false;
        // Redo mirrors Undo, matching children by the operation of the step about to be redone.
        var operation = _history.Next.Operation;
        _typing = false;
        _history.Redo();
        foreach (var child in DescendantsAndSelf().Skip(1))
        {
            if (child._history.CanRedo && child._history.Next.Operation == operation)
            {
                child._typing = false;
                child._history.Redo();
            }
        }
        return true;
    }

    /// <summary>
    /// Line patches for the current result, if every line of it can be traced to source. Once text
    /// has been typed there is no such mapping.
    /// </summary>
    internal bool TrySourcePatches(IReadOnlyList<string> finalLines, SourceText? oldSource,
        out IReadOnlyList<MergedLinePatch> patches)
    {
        var state = _history.Current;
        var newNode = _node.New;
        // Typed text has no source lines, and a deleted item has no new node to patch; the result
        // given must also match this state.
        if (state.Edited != null || newNode == null
            || !finalLines.SequenceEqual(Merge(state), StringComparer.Ordinal))
        {
            patches = Array.Empty<MergedLinePatch>();
            return false;
        }

        if (MergeSourcePatches.TryCreateWhole(newNode, _node.Old, oldSource, finalLines, out patches))
            return true;

        // For physical text the patches pair each restored block's span in the new version with
        // its old span in the old source.
        if (MergeSourcePatches.IsPhysicalText(newNode))
            return MergeSourcePatches.TryCreateText(newNode,
                Blocks.Where(block => state.TakeOld[block.Index])
                    .Select(block => (block.New, _node.Old!, oldSource!, block.Old)), out patches);

        if (Kind is not (NodeKind.Function or NodeKind.Event or NodeKind.Graph or NodeKind.Control))
        {
            patches = Array.Empty<MergedLinePatch>();
            return false;
        }

        // Each restored block swaps its new span for the old lines; blocks left at the new text
        // need no patch.
        var sources = new List<(LineSpan At, IReadOnlyList<string> Lines)>();
        for (var index = 0; index < state.TakeOld.Length; index++)
            if (state.TakeOld[index])
                sources.Add((Blocks[index].New, Blocks[index].OldLines));
        return MergeSourcePatches.TryCreate(newNode, sources, out patches);
    }

    internal void Add(MergeItem child) => _children.Add(child);

    private ChangeBlock Block(int index)
    {
        if (index < 0 || index >= Blocks.Count)
            throw new ArgumentOutOfRangeException(nameof(index), $"'{Key}' has {Blocks.Count} change blocks.");
        return Blocks[index];
    }

    private bool Cascade(bool includeChildren, bool old)
    {
        var targets = new List<MergeItem> { this };
        if (includeChildren)
            targets.AddRange(DescendantsAndSelf().Skip(1)
                .Where(d => d.EffectiveStatus != ChangeStatus.Unchanged || (!old && d.IsHandEdited)));
        // Nothing is pushed when every target already stands at the wanted side with no typing, so
        // a repeated command leaves no empty undo step.
        if (targets.TrueForAll(p => p.StandsAt(old)))
            return false;

        // One operation number for all targets lets Undo on this item take the whole command back
        // together.
        var operation = _operations.Next();
        foreach (var target in targets)
            target.TakeEverything(old, operation);
        return true;
    }

    private bool StandsAt(bool old)
    {
        var current = _history.Current;
        return current.Edited == null
            && System.Array.TrueForAll(current.TakeOld, choice => choice == old);
    }

    private void TakeEverything(bool old, long operation)
    {
        var takeOld = new bool[Blocks.Count];
        System.Array.Fill(takeOld, old);
        _typing = false;
        // Pushing replaces any typed text, so Restore, RemoveNew or Reset also throws away a hand
        // edit.
        _history.Push(new ItemState(takeOld, null, operation, ++_lastRevision));
    }

    private bool TakeBlock(int index, bool old)
    {
        var current = _history.Current;
        // A block already at the wanted side is still pushed when text was typed, since the push
        // drops the typed text.
        if (current.Edited == null && current.TakeOld[index] == old)
            return false;

        var takeOld = current.TakeOld.ToArray();
        takeOld[index] = old;
        _typing = false;
        _history.Push(new ItemState(takeOld, null, _operations.Next(), ++_lastRevision));
        return true;
    }

    private IReadOnlyList<string> Merge(ItemState state)
    {
        if (state.Edited != null)
            return state.Edited;

        var sourceNew = _node.New?.Lines ?? Array.Empty<string>();
        var sourceOld = _node.Old?.Lines ?? Array.Empty<string>();
        // Without blocks both versions are equal; a deleted item with no blocks produces nothing.
        if (Blocks.Count == 0)
            return _node.New == null ? Array.Empty<string>() : sourceNew;

        var result = new List<string>();
        var block = 0;
        var changed = false;
        foreach (var row in _node.Diff.Rows)
        {
            if (row.Kind == LineChangeKind.Unchanged)
            {
                changed = false;
                // Rows carry a one-based line number into the new text when they have one;
                // otherwise the row text is used as is.
                result.Add(row.NewLine is int line ? sourceNew[line - 1] : row.NewText!);
                continue;
            }
            // Further changed rows of the same run belong to the block already written.
            if (changed)
                continue;

            // A block is written once, at its first changed line.
            changed = true;
            var takeOld = state.TakeOld[block];
            var span = takeOld ? Blocks[block].Old : Blocks[block].New;
            var source = takeOld ? sourceOld : sourceNew;
            // Spans are zero-based and End is exclusive, so a zero-length span writes nothing; a
            // removed new block of lines 3..4 writes no lines in their place.
            for (var i = span.Start; i < span.End; i++)
                result.Add(source[i]);
            block++;
        }
        return result;
    }

    public override string ToString() => $"{Key} {Status} -> {State}";

    /// <summary>The whole choice of an item, so that one change can be undone as one step.</summary>
    private sealed record ItemState(bool[] TakeOld, IReadOnlyList<string>? Edited, long Operation, long Revision = 0);
}
