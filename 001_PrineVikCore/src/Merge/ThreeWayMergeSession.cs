using PrineVik.Core.Compare;
using PrineVik.Core.Model;
using PrineVik.Core.Parsing;
using PrineVik.Core.Text;

namespace PrineVik.Core.Merge;

/// <summary>
/// A merge brought to the point where the person is still deciding about it.
/// </summary>
/// <remarks>
/// <para>
/// A session holds every decision about the three-way merge together --
/// which of the base version, the first version and the second version each
/// element takes, what has been assembled by hand, which differences have
/// been agreed as they stand -- and it keeps one undo and redo <i>per
/// element</i>, so that undoing a change to one element does not take any
/// other element back with it.  Nothing here writes a merged file: the
/// finished text comes from <see cref="Save"/>, which is where the
/// consistency rules are applied.
/// </para>
/// <para>
/// The classification of each element -- what changed, on which side, and
/// what is a conflict -- is read from <see cref="Comparison"/>.
/// </para>
/// </remarks>
public sealed class ThreeWayMergeSession
{
    /// <summary>
    /// What one element's history says about it at a point in time.
    /// </summary>
    private sealed record ActionState(
        bool Applied,
        MergeSide Resolution,
        IReadOnlyList<string>? Edited,
        IReadOnlyList<BlockChoice>? Blocks = null)
    {
        public static ActionState Initial { get; } = new(
            Applied: false, Resolution: MergeSide.None, Edited: null);
    }

    private readonly string _objectName;
    private readonly Dictionary<string, MergeAction> _byKey =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, UndoBuffer<ActionState>> _history =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<(string Key, MergeSide Side), IReadOnlyList<ChangeBlock>> _blocks = [];
    private readonly Dictionary<(string Key, MergeSide Side), NodeComparison?> _nodes = [];
    private readonly Dictionary<string, List<MergeAction>> _children =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly List<(MergeAction Action, string Context)> _controls = [];

    public ThreeWayMergeSession(ThreeWayComparison comparison)
    {
        ArgumentNullException.ThrowIfNull(comparison);

        Comparison = comparison;
        _objectName = NameOfObject(comparison);

        foreach (var action in comparison.Actions)
        {
            _byKey[action.Key] = action;
            _history[action.Key] = new UndoBuffer<ActionState>(ActionState.Initial);

            if (action.ParentKey is { } parent)
            {
                Children(parent).Add(action);
            }
        }

        IndexControls();
    }

    /// <summary>The comparison being merged.</summary>
    public ThreeWayComparison Comparison { get; }

    /// <summary>Every element that differs from the base, in document order.</summary>
    public IReadOnlyList<MergeAction> Actions => Comparison.Actions;

    /// <summary>
    /// The differences still waiting for a decision, in document order.
    /// </summary>
    /// <remarks>
    /// A difference leaves the list once it has been applied or settled; a
    /// conflict only once it has been settled.
    /// </remarks>
    public IEnumerable<MergeAction> Pending =>
        Comparison.Changed.Where(action => (!State(action.Key).Applied || action.IsConflict) && !Settled(action));

    /// <summary>
    /// The conflicts with no side taken for them yet.
    /// </summary>
    public IEnumerable<MergeAction> UnresolvedConflicts =>
        Comparison.Conflicts.Where(action => !Settled(action));

    /// <summary>
    /// Whether <paramref name="action"/> has had its disagreement taken care
    /// of, whichever way.
    /// </summary>
    /// <remarks>
    /// A hand edit or a side taken settles it; a piece-by-piece merge does so
    /// only where the chosen pieces cover every conflicting region of the
    /// base.
    /// </remarks>
    private bool Settled(MergeAction action)
    {
        var state = State(action.Key);
        // A hand edit or a whole side ends the dispute without looking at pieces.
        if (state.Edited is not null || state.Resolution != MergeSide.None)
        {
            return true;
        }

        if (state.Blocks is not { Count: > 0 } blocks)
        {
            return false;
        }

        // Each chosen piece is measured by the base lines it replaces, not by its own lines, so
        // pieces from both sides can be compared on one axis.  Sorting is the order Covered relies
        // on.
        var spans = blocks
            .Select(choice => BlocksOf(action.Key, choice.Side)[choice.Index].Old)
            .OrderBy(span => span.Start)
            .ToArray();

        // Every conflicting base region must be covered.  A conflict with no regions at all is
        // settled by any non-empty choice.
        return action.Conflicts.All(conflict => Covered(conflict.Base, spans));
    }

    /// <summary>
    /// Sweeps the spans in start order, pushing the covered edge forward, and fails at the first
    /// gap.  For example, region [3,7) with spans [2,5) and [5,8) goes 3 to 5 to 8 and is covered;
    /// with [2,4) and [5,8) the second span starts at 5, past the edge at 4, and the region is not
    /// covered.
    /// </summary>
    private static bool Covered(LineSpan region, IReadOnlyList<LineSpan> spans)
    {
        // An empty region is an insertion point between two base lines.  An empty span covers it
        // only at the same point; a non-empty span covers it when the point falls inside the span.
        // For example, point 4 is covered by [4,4) or by [2,5), but not by [4,4) shifted to [5,5).
        if (region.Length == 0)
        {
            return spans.Any(
                span => span.Length == 0
                    ? span.Start == region.Start
                    : span.Start <= region.Start && region.Start < span.End);
        }

        // The edge starts at the region's own start, so spans that end before it change nothing.
        // The caller must pass the spans sorted by start, or an early gap check would fail
        // wrongly.
        var covered = region.Start;
        foreach (var span in spans)
        {
            if (span.Start > covered)
            {
                return false;
            }

            covered = Math.Max(covered, span.End);
            // Reaching the region's end early is enough; later spans cannot uncover anything.
            if (covered >= region.End)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Whether any disagreement still has no side taken for it.
    /// </summary>
    public bool HasUnresolvedConflicts => UnresolvedConflicts.Any();

    /// <summary>The element with <paramref name="key"/>.</summary>
    public MergeAction this[string key] => Find(key) ?? throw new MergeException($"No merge action with key '{key}'.");

    /// <summary>The element with <paramref name="key"/>, or <see langword="null"/>.</summary>
    public MergeAction? Find(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        return _byKey.GetValueOrDefault(key);
    }

    /// <summary>
    /// Applies every change both versions made by themselves, in one go.
    /// </summary>
    /// <remarks>
    /// An element that is already being applied is left as it stands rather
    /// than recorded again, because a second identical entry on the undo
    /// list would make one step back say "undone" while the element stayed
    /// applied.
    /// </remarks>
    /// <returns>The number of elements that are being applied as a result.</returns>
    public int AutoMerge()
    {
        var applied = 0;

        foreach (var action in Comparison.AutoMergeable)
        {
            // Pushing an unchanged state would add an undo step that changes nothing visible.
            if (State(action.Key).Applied)
            {
                continue;
            }

            // Built on the current state so a side or pieces already chosen are kept alongside the
            // applied flag.
            Push(action.Key, State(action.Key) with { Applied = true });
            applied++;
        }

        return applied;
    }

    /// <summary>
    /// Applies <paramref name="key"/>'s merged side, overriding any hand edit.
    /// </summary>
    public void Apply(string key)
    {
        _ = this[key];
        // The previous state is kept, with the flag set and any hand edit cleared.
        Push(key, State(key) with { Applied = true, Edited = null });
    }

    /// <summary>
    /// Takes <paramref name="side"/>'s version of <paramref name="key"/> as a
    /// whole, setting aside any hand edit or chosen pieces.
    /// </summary>
    /// <exception cref="MergeException">
    /// <paramref name="side"/> is not a version the merge could take from.
    /// </exception>
    public void Take(string key, MergeSide side)
    {
        _ = this[key];
        if (side is not (MergeSide.Base or MergeSide.File1 or MergeSide.File2))
        {
            throw new MergeException($"'{side}' is not a version a merge can be taken from.");
        }

        // A new state, so earlier pieces or a hand edit are dropped, and a single undo brings them
        // back.
        Push(key, new ActionState(Applied: true, Resolution: side, Edited: null));
    }

    /// <summary>
    /// Replaces <paramref name="key"/>'s merged side with <paramref name="lines"/>.
    /// </summary>
    public void Edit(string key, IEnumerable<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        _ = this[key];
        // The lines are copied, so later changes to the caller's sequence do not alter the
        // decision.
        Push(key, new ActionState(Applied: true, Resolution: MergeSide.None,
            Edited: [.. lines]));
    }

    /// <summary>Whether <paramref name="key"/> has had its merged side replaced by hand.</summary>
    public bool IsHandEdited(string key)
    {
        _ = this[key];
        return State(key).Edited is not null;
    }

    /// <summary>The version taken whole for <paramref name="key"/>, if any.</summary>
    public MergeSide ResolutionOf(string key)
    {
        _ = this[key];
        return State(key).Resolution;
    }

    /// <summary>
    /// Takes <paramref name="key"/> back to its base version, undoing any
    /// choice already made.
    /// </summary>
    public void Reset(string key)
    {
        _ = this[key];
        // Pushed rather than cleared, so a reset can itself be undone.
        Push(key, ActionState.Initial);
    }

    /// <summary>
    /// The lines the merged file would hold for <paramref name="key"/> right
    /// now.
    /// </summary>
    /// <remarks>
    /// This includes anything forced onto it by the controls the merged
    /// object contains, since it is the script the merged file will hold, not
    /// the one either version wrote.
    /// </remarks>
    public IReadOnlyList<string> MergedLines(string key)
    {
        _ = this[key];
        // The whole set is composed because control synchronisation and left-out containers can
        // change this element's lines.  Any warnings are thrown away here.
        return Compose([], out _)[key];
    }

    /// <summary>
    /// What <paramref name="key"/> has been decided to become, before any
    /// of the corrections that need the whole set of children to make them.
    /// </summary>
    private IReadOnlyList<string> Decided(string key)
    {
        var action = this[key];
        var state = State(key);

        // Precedence is hand edit, then chosen pieces, then a whole side, then the automatic merge
        // when applied; anything else keeps the base.  Take and Edit clear the other fields, so
        // normally only one of them is set.
        if (state.Edited is not null)
        {
            return state.Edited;
        }

        if (state.Blocks is { Count: > 0 } chosen)
        {
            return Compose(key, action, chosen);
        }

        return state.Resolution switch
        {
            MergeSide.File1 => action.File1Lines,
            MergeSide.File2 => action.File2Lines,
            MergeSide.Base => action.BaseLines,
            _ when state.Applied => action.MergedLines,
            _ => action.BaseLines,
        };
    }

    /// <summary>
    /// The element's base text with the chosen pieces substituted, each where
    /// its own file put it.
    /// </summary>
    /// <remarks>
    /// Substitutions are applied from the bottom of the text upwards, so that
    /// replacing one piece does not move the lines another one names.  Base
    /// text that no chosen piece covers stays as it is.
    /// </remarks>
    private IReadOnlyList<string> Compose(string key, MergeAction action, IReadOnlyList<BlockChoice> chosen)
    {
        // Pieces are placed on a copy of the base lines; the action's own lists are never changed.
        var output = action.BaseLines.ToList();

        // Bottom first: replacing base lines 7 to 8 before lines 2 to 3 keeps line 2 where the
        // earlier piece expects it, even when that piece adds or removes lines.
        foreach (var choice in chosen.OrderByDescending(c => BlocksOf(key, c.Side)[c.Index].Old.Start))
        {
            var block = BlocksOf(key, choice.Side)[choice.Index];
            // Clamped so a block whose base span reaches past the element's base lines replaces
            // only what exists instead of throwing; beyond the end it appends.
            var start = Math.Clamp(block.Old.Start, 0, output.Count);
            // With start clamped to Count, length becomes 0 and the piece is a pure insertion.
            var length = Math.Clamp(block.Old.Length, 0, output.Count - start);

            output.RemoveRange(start, length);
            output.InsertRange(start, block.NewLines);
        }

        return output;
    }

    /// <summary>
    /// Copies the merged text onto the selected source view's own syntax and
    /// layout when that view is safe to transfer.
    /// </summary>
    private bool TrySourcePatches(MergeAction action, IReadOnlyList<string> finalLines,
        out IReadOnlyList<MergedLinePatch> patches)
    {
        var state = State(action.Key);
        // Patching only applies when the final lines are exactly the decided ones.  Lines
        // rewritten by synchronisation or hand edits go in as plain text.
        if (action.BaseNode is not { } baseNode || state.Edited is not null ||
            !finalLines.SequenceEqual(Decided(action.Key), StringComparer.Ordinal))
        {
            patches = [];
            return false;
        }

        // A version whose whole node matches the final lines is copied as it is; File1 is tried
        // before File2.
        if (MergeSourcePatches.TryCreateWhole(baseNode,
                NodeOf(action.Key, MergeSide.File1)?.New, Comparison.File1.Source,
                finalLines, out patches) ||
            MergeSourcePatches.TryCreateWhole(baseNode,
                NodeOf(action.Key, MergeSide.File2)?.New, Comparison.File2.Source,
                finalLines, out patches))
        {
            return true;
        }

        if (MergeSourcePatches.IsPhysicalText(baseNode))
        {
            // The pieces come from the chosen blocks, else every block of a side taken whole, else
            // the automatic merge's own choices.  A side of Base, or nothing applied, yields no
            // pieces.
            IEnumerable<MergedSourceChoice> typedChoices = state.Blocks is { Count: > 0 } blocks
                ? blocks.Select(choice => ChoiceOf(choice.Side, choice.Index))
                : state.Resolution is MergeSide.File1 or MergeSide.File2
                    ? ChoicesOf(state.Resolution)
                    : (state.Resolution == MergeSide.None && state.Applied && action.IsAutoMergeable)
                        ? (action.Source == MergeSide.Both
                            ? action.SourceChoices
                            : ChoicesOf(action.Source))
                        : [];
            return MergeSourcePatches.TryCreateText(baseNode, typedChoices.Select(choice =>
            {
                var selectedNode = NodeOf(action.Key, choice.Side)?.New;
                return (choice.Target, selectedNode,
                    choice.Side == MergeSide.File1
                        ? Comparison.File1.Source
                        : Comparison.File2.Source, choice.Chosen);
            }), out patches);
        }

        if (action.NodeKind is
            NodeKind.CommandStatement or NodeKind.FunctionDeclaration or
            NodeKind.TestEdit or NodeKind.AttributeContainer)
        {
            var choices = new List<(LineSpan Target, IReadOnlyList<string> Lines)>();
            if (state.Blocks is { Count: > 0 } selectedPieces)
            {
                foreach (var choice in selectedPieces)
                {
                    var block = BlocksOf(action.Key, choice.Side)[choice.Index];
                    choices.Add((block.Old, block.NewLines));
                }
            }
            else if (state.Resolution == MergeSide.None && state.Applied &&
                     action.IsAutoMergeable && action.Source == MergeSide.Both &&
                     action.SourceChoices.Count > 0)
            {
                foreach (var choice in action.SourceChoices)
                {
                    var selectedNode = NodeOf(action.Key, choice.Side)?.New;
                    // Without the selected version's node there are no lines to take from, so the
                    // whole patch attempt gives up.
                    if (selectedNode is null)
                    {
                        patches = [];
                        return false;
                    }

                    // Chosen is a span of the selected version's lines; Skip and Take pick exactly
                    // those lines.
                    choices.Add((choice.Target,
                        selectedNode.Lines.Skip(choice.Chosen.Start).Take(choice.Chosen.Length).ToList()));
                }
            }
            else
            {
                patches = [];
                return false;
            }

            return MergeSourcePatches.TryCreate(baseNode, choices, out patches);
        }

        patches = [];
        return false;

        MergedSourceChoice ChoiceOf(MergeSide side, int index)
        {
            var block = BlocksOf(action.Key, side)[index];
            return new MergedSourceChoice(block.Old, side, block.New);
        }

        IEnumerable<MergedSourceChoice> ChoicesOf(MergeSide side) =>
            BlocksOf(action.Key, side).Select(block => ChoiceOf(side, block.Index));
    }

    /// <summary>
    /// The current state of <paramref name="key"/>.
    /// </summary>
    public MergeState StateOf(string key)
    {
        var action = this[key];
        var state = State(key);

        // Any recorded decision, including a reset followed by an apply, reports as Edited before
        // what the comparison says.
        if (state.Edited is not null || state.Applied)
        {
            return MergeState.Edited;
        }

        if (action.Kind == MergeActionKind.Unchanged)
        {
            return MergeState.Unchanged;
        }

        // Added on either side outranks a deletion on the other.
        if (action.File1Status == ChangeStatus.New || action.File2Status == ChangeStatus.New)
        {
            return MergeState.New;
        }

        // Only a deletion by both versions counts as Deleted; a deletion by one side falls through
        // to Modified.
        if (action.File1Status == ChangeStatus.Deleted && action.File2Status == ChangeStatus.Deleted)
        {
            return MergeState.Deleted;
        }

        return MergeState.Modified;
    }

    /// <summary>Whether <paramref name="key"/>'s last decision can be undone.</summary>
    public bool CanUndo(string key) => Buffer(key).CanUndo;

    /// <summary>Whether <paramref name="key"/>'s last undone decision can be redone.</summary>
    public bool CanRedo(string key) => Buffer(key).CanRedo;

    /// <summary>Undoes <paramref name="key"/>'s last decision.</summary>
    public bool Undo(string key) => Buffer(key).Undo();

    /// <summary>Redoes <paramref name="key"/>'s last undone decision.</summary>
    public bool Redo(string key) => Buffer(key).Redo();

    /// <summary>How many states have been pushed for <paramref name="key"/> in all.</summary>
    public int HistoryDepth(string key) => Buffer(key).Depth;

    /// <summary>
    /// The merged file as things stand.
    /// </summary>
    /// <remarks>
    /// <para>
    /// What <see cref="MergeResult.Text"/> holds is the Base text with each
    /// decided element's lines in it, written back onto the source where the
    /// source spans allow it.
    /// </para>
    /// <para>
    /// The scripts the merged object's controls need are synchronised with
    /// those controls as well.  What was done, and anywhere a hand edit was
    /// overridden to do it, is reported.
    /// </para>
    /// </remarks>
    /// <param name="forcePartial">
    /// Write the file anyway when a conflict is left unresolved; the file will
    /// not import until the conflict is resolved.
    /// </param>
    public MergeResult Save(bool forcePartial = false)
    {
        // Taken before Compose, because Compose only reads the decisions and does not settle
        // anything.
        var unresolved = UnresolvedConflicts.ToList();
        var warnings = new List<MergeWarning>();

        var lines = Compose(warnings, out var leftOut);

        // Inserted at the front so unresolved conflicts lead the report, ahead of what Compose
        // produced.
        warnings.InsertRange(0, unresolved.Select(action =>
        {
            // An unresolved conflict inside a container that is not in the
            // merged file is left out with it rather than kept as the base.
            var wasLeftOut = leftOut.TryGetValue(action.Key, out var container);
            return new MergeWarning("merge.unresolved-conflict", action.Key, wasLeftOut
                ? $"'{action.Name}' is still in conflict, and '{container!.Name}', which contains it, is not " +
                  $"in the merged file; it was left out."
                : $"'{action.Name}' is still in conflict; the base version was kept.");
        }));

        if (unresolved.Count > 0 && !forcePartial)
        {
            // No text when a conflict remains and no partial save was asked for; the warnings and
            // conflicts still go back to the caller.
            return new MergeResult(null, false, warnings, unresolved);
        }

        var text = Write(lines);

        // Markers can come from the inputs themselves, so the written text is scanned even when
        // every conflict was settled.
        var stillConflicted = ConflictMarkers.Detect(SourceText.FromString(text, PbTextEncoding.Utf8)) is not null;
        if (stillConflicted)
        {
            warnings.Add(new MergeWarning("merge.conflict-markers", string.Empty,
                "The merged file carries conflict markers one of the three files already had; it will not " +
                "import until they are removed."));
            if (!forcePartial)
            {
                return new MergeResult(null, false, warnings, unresolved);
            }
        }

        // A left-out element also makes the result not clean, though it still writes.
        var clean = unresolved.Count == 0 && !stillConflicted &&
                    !warnings.Any(warning => warning.Code == "merge.left-out");

        return new MergeResult(text, clean, warnings, unresolved)
        {
            SourceEncoding = Comparison.Base.Source.Encoding,
            SourceHasByteOrderMark = Comparison.Base.Source.HasByteOrderMark,
            KeepSourceEncoding = !FileTypeDetector.IsPowerBuilderObject(Comparison.Base.FileType),
        };
    }

    /// <summary>
    /// Writes the Base's envelope with <paramref name="lines"/> as its
    /// content.
    /// </summary>
    private string Write(Dictionary<string, IReadOnlyList<string>> lines)
    {
        var document = Comparison.Base;

        // The order of these checks matters: XML goes first, then files whose spans no longer line
        // up; only exact spans are written fragment by fragment.
        if (document.Root.XmlSpan is not null)
        {
            // XML is written from the merged hierarchy.
            return MergedSourceWriter.WriteXml(
                document,
                Emit(lines),
                [Comparison.File1, Comparison.File2]);
        }

        if (!document.SourceSpansAreExact)
        {
            // The source spans no longer line up with the text that was read,
            // so the merged content goes in whole.
            return DocumentWriter.Write(Emit(lines), document.Source.NewLine, blankLineBetweenNodes: true);
        }

        var fragments = new List<MergedFragment>();

        // Where one version reordered the table's columns and the merged
        // lines are that version's throughout, the table is copied from it
        // as one fragment.
        var copiedTable = CopiedTable(lines);

        foreach (var action in Actions)
        {
            var content = lines[action.Key];

            // Every element the copied table owns is skipped, and only the owner adds the single
            // fragment, so the table is not written twice.
            if (copiedTable is var (owned, owner, fragment) && owned.Contains(action.Key))
            {
                if (string.Equals(action.Key, owner, StringComparison.OrdinalIgnoreCase))
                {
                    fragments.Add(fragment);
                }

                continue;
            }

            // An element the Base never had is inserted at its anchor, in
            // the order the version that has it gave it.
            if (action.BaseNode is null)
            {
                var other = NodeOf(action.Key, MergeSide.File1)?.New
                            ?? NodeOf(action.Key, MergeSide.File2)?.New;
                // Ordered by the source line in whichever version has it, so several elements
                // inserted at one anchor keep that version's order.
                fragments.Add(MergedFragment.Inserted(action.BaseAnchorLine, content) with
                {
                    SourceOrder = other?.SourceStartLine ?? 0,
                    AtOpener = action.BaseAnchorAtOpener,
                    // The blank lines around it come from the version it was
                    // taken from.
                    BlankLines = MergeSourcePatches.BlankLinesAround(
                        other,
                        NodeOf(action.Key, MergeSide.File1)?.New is not null
                            ? Comparison.File1.Source
                            : Comparison.File2.Source)
                });
                continue;
            }

            // An element not derived from the source text has no borders of
            // its own and stays as it was.
            if (action.BaseNode.SourceStartLine < 1)
            {
                fragments.Add(MergedFragment.Derived());
                continue;
            }

            // Ordinal comparison, so a change in case alone still counts as a replacement.
            var replaced = !content.SequenceEqual(action.BaseNode.Lines, StringComparer.Ordinal);
            // Patching is tried only for replaced content; unchanged content goes in as located
            // lines.
            if (replaced && TrySourcePatches(action, content, out var patches))
            {
                fragments.Add(MergedFragment.LocatedWithPatches(
                    action.BaseNode.SourceStartLine,
                    action.BaseNode.SourceEndLine,
                    content,
                    patches));
                continue;
            }

            fragments.Add(MergedFragment.Located(
                    action.BaseNode.SourceStartLine,
                    action.BaseNode.SourceEndLine,
                    content,
                    changed: replaced) with
                {
                    Original = action.BaseNode.Lines
                });
        }

        return MergedSourceWriter.Write(document.Source, fragments);
    }

    /// <summary>
    /// The composed copy of a parent table when one edited version reordered
    /// its columns and the merged lines are that version's throughout.
    /// </summary>
    private (HashSet<string> Keys, string OwnerKey, MergedFragment Fragment)? CopiedTable(
        Dictionary<string, IReadOnlyList<string>> lines)
    {
        if (TableColumnOrder.Table(Comparison.Base.Root) is not { } base0)
        {
            return null;
        }

        var bo = TableColumnOrder.Columns(base0);
        var keys = TableColumnOrder.Keys([base0,
            TableColumnOrder.Table(Comparison.File1.Root),
            TableColumnOrder.Table(Comparison.File2.Root)]);

        foreach (var (side, node, document) in new[]
        {
            (MergeSide.File1, TableColumnOrder.Table(Comparison.File1.Root), Comparison.File1),
            (MergeSide.File2, TableColumnOrder.Table(Comparison.File2.Root), Comparison.File2),
        })
        {
            // The table is copied only when that version reordered the columns and every table
            // element's merged lines equal that version's exactly.  Any other decision in the
            // table falls back to element-by-element writing.
            if (node is not null &&
                TableColumnOrder.Reordered(bo, TableColumnOrder.Columns(node)) &&
                Actions.Where(action => keys.Contains(action.Key)).All(action =>
                    lines[action.Key].SequenceEqual(
                        side == MergeSide.File1 ? action.File1Lines : action.File2Lines,
                        StringComparer.Ordinal)))
            {
                // The owner's composed lines become the content, patched onto the reordering
                // version's source region.
                var composed = lines[base0.Key];
                return (keys, base0.Key, MergedFragment.LocatedWithPatches(
                    base0.SourceStartLine, base0.SourceEndLine, composed,
                    MergeSourcePatches.CreateRegion(
                        base0, node, document.Source, composed)));
            }
        }

        return null;
    }

    /// <summary>
    /// The merged local object: the Base's element containers, each holding
    /// its merged element's content.
    /// </summary>
    public HierarchyNode MergedHierarchy() => Emit(Compose([], out _));

    private HierarchyNode Emit(Dictionary<string, IReadOnlyList<string>> lines)
    {
        var built = new Dictionary<string, HierarchyNode>(StringComparer.OrdinalIgnoreCase);
        HierarchyNode? root = null;

        foreach (var action in Actions)
        {
            // A new node is built for each action, in document order, so a parent is always built
            // before its children.
            var node = new HierarchyNode(action.NodeKind, action.Name, action.Key)
            {
                // The document element keeps its XML span so the merged local
                // object still serializes as XML rather than as script text.
                XmlSpan = action.NodeKind == NodeKind.Root
                    ? Comparison.Base.Root.XmlSpan
                    : null,
            };
            node.AddLines(lines[action.Key]);

            if (action.ParentKey is null)
            {
                // The first node without a parent is the root; later parentless ones are dropped.
                root ??= node;
            }
            else if (built.TryGetValue(action.ParentKey, out var parent))
            {
                parent.Add(node);
            }

            built[action.Key] = node;
        }

        // With no actions at all, an empty root named after the base stands in its place.
        return root ?? new HierarchyNode(NodeKind.Root, Comparison.Base.Root.Name, "root");
    }

    /// <summary>
    /// What every element's content should be, once the structural consistency
    /// rules have been applied.
    /// </summary>
    /// <remarks>
    /// Decides every element on its own first, records each kept element
    /// whose container is not in the merged file, synchronises the create
    /// and destroy scripts with the controls, and finally empties the
    /// elements that were left out.
    /// </remarks>
    private Dictionary<string, IReadOnlyList<string>> Compose(
        List<MergeWarning> warnings, out Dictionary<string, MergeAction> leftOut)
    {
        var lines = new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);

        foreach (var action in Actions)
        {
            // Decided per element first, with no cross-element rules, so the later steps all start
            // from the same plain decisions.
            lines[action.Key] = Decided(action.Key);
        }

        // A kept element inside a container that the merged file drops is
        // left out with it.
        leftOut = new Dictionary<string, MergeAction>(StringComparer.OrdinalIgnoreCase);
        foreach (var action in Actions)
        {
            // Only elements that still have lines are recorded; one already empty is not reported.
            if (RemovedContainer(action) is { } container && lines[action.Key].Count > 0)
            {
                leftOut[action.Key] = container;

                // An unresolved conflict is reported as such by Save, so it
                // is not reported twice.
                if (!action.IsConflict || Settled(action))
                {
                    warnings.Add(new MergeWarning("merge.left-out", action.Key,
                        $"'{action.Name}' was kept, but '{container.Name}', which contains it, is not in the " +
                        $"merged file; it was left out. Keep '{container.Name}' as well, or leave " +
                        $"'{action.Name}' out."));
                }
            }
        }

        // Grouping preserves document order, so the reports too.
        foreach (var group in _controls.GroupBy(
            entry => entry.Context, StringComparer.OrdinalIgnoreCase))
        {
            // Each owner's create and destroy scripts are brought into line with its own controls
            // only.
            Synchronise(group.Key, [.. group.Select(entry => entry.Action)], lines, warnings);
        }

        // Done last so that nothing above reads an emptied element's content
        // as if it were the container's.
        foreach (var action in Actions)
        {
            // Runs after synchronisation so that Describe still sees the properties lines of
            // controls inside a removed container.
            if (RemovedContainer(action) is not null)
            {
                lines[action.Key] = [];
            }
        }

        return lines;
    }

    /// <summary>
    /// The nearest container of <paramref name="action"/> that the merged
    /// file will not include: a <see cref="NodeKind.Control"/> whose
    /// properties were decided empty, or a <see cref="NodeKind.Element"/>
    /// decided empty.
    /// </summary>
    private MergeAction? RemovedContainer(MergeAction action)
    {
        // Walks up the ancestors nearest first and returns the first removed one.  An unknown
        // parent key stops the walk.
        for (var c = action.ParentKey is null ? null : Find(action.ParentKey); c is not null;
             c = c.ParentKey is null ? null : Find(c.ParentKey))
        {
            // A control is removed when its properties were decided empty, even when the control's
            // own lines are not.
            if (c.NodeKind == NodeKind.Control &&
                Properties(c) is { } properties && Decided(properties.Key).Count == 0)
            {
                return c;
            }

            if (c.NodeKind == NodeKind.Element && Decided(c.Key).Count == 0)
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// Brings the create and destroy scripts of <paramref name="owner"/> into
    /// agreement with the lines chosen for its controls.
    /// </summary>
    private void Synchronise(
        string owner,
        IReadOnlyList<MergeAction> controls,
        Dictionary<string, IReadOnlyList<string>> lines,
        List<MergeWarning> warnings)
    {
        var create = Find("script:" + owner + ".create");
        var destroy = Find("script:" + owner + ".destroy");

        var described = controls.Select(c => Describe(c, lines)).ToList();
        var menu = Comparison.Base.FileType == PbFileType.Menu;

        // A declared control whose instantiation in the merged create script
        // no longer agrees with the base nor with whether it is merged in is
        // taken as drifted.
        var edited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (create is not null)
        {
            foreach (var dropped in described)
            {
                // Asks whether each create script instantiates the control: first the base script,
                // then the merged one.
                var savedWith = PowerScriptControlSync.CreateAgrees(
                    create.BaseLines, dropped.Name, true, false, menu);
                var mergedWith = PowerScriptControlSync.CreateAgrees(
                    lines[create.Key], dropped.Name, true, false, menu);

                // Drifted means the merged script disagrees with the base and also with whether
                // the control's properties are kept.  Only declared controls can drift.
                if (dropped.Declares && mergedWith != savedWith && mergedWith != dropped.InMerged)
                {
                    edited.Add(dropped.Name);
                }
            }
        }

        // Nothing is rewritten unless a control was added, removed or drifted; problems are still
        // reported.
        if (create is null || (!ControlConsistency.AnyMoved(described) && edited.Count == 0))
        {
            Report(owner, controls, described, create, lines, warnings, edited);
            return;
        }

        var before = lines[create.Key];
        var result = ControlConsistency.Apply(
            described,
            before,
            destroy is null ? null : lines[destroy.Key],
            SourceLines(create),
            menu);

        lines[create.Key] = result.Create;
        // A destroy script is rewritten only when both exist and the sync produced one.
        if (destroy is not null && result.Destroy is not null)
        {
            lines[destroy.Key] = result.Destroy;
        }

        // A rewritten hand edit is reported.
        if (IsHandEdited(create.Key) &&
            !before.SequenceEqual(lines[create.Key], StringComparer.Ordinal))
        {
            warnings.Add(new MergeWarning("merge.rewritten-script", create.Key,
                $"'{create.Name}' was edited by hand, and the controls the merged object contains have been " +
                $"put back into it: what is saved is not exactly what was typed."));
        }

        Report(owner, controls, described, create, lines, warnings, edited);
    }

    private ControlConsistency.Control Describe(MergeAction control, Dictionary<string, IReadOnlyList<string>> lines)
    {
        var properties = Properties(control);
        // InSource means the base, whose text is written, had a properties element; Declares means
        // the control has one in some version.
        return new ControlConsistency.Control(
            ControlConsistency.NameFromKey(control.Key),
            InSource: properties?.BaseNode is not null,
            InMerged: properties is not null && lines[properties.Key].Count > 0,
            Declares: properties is not null);
    }

    private MergeAction? Properties(MergeAction control) =>
        Children(control.Key).Find(child => child.NodeKind == NodeKind.TypeDefinition);

    /// <summary>
    /// Warnings for controls whose presence changed or drifted and which no
    /// script line could make agree.
    /// </summary>
    /// <remarks>
    /// Reports a missing create script, and a merged-in control that is not
    /// declared where it has to be.
    /// </remarks>
    private void Report(
        string owner,
        IReadOnlyList<MergeAction> controls,
        IReadOnlyList<ControlConsistency.Control> described,
        MergeAction? create,
        Dictionary<string, IReadOnlyList<string>> lines,
        List<MergeWarning> warnings,
        IReadOnlySet<string> drifted)
    {
        for (var i = 0; i < controls.Count; i++)
        {
            var d = described[i];
            // Controls present on both sides, or absent on both sides, with no drift, need no
            // report.
            if (d.InSource == d.InMerged && !drifted.Contains(d.Name))
            {
                continue;
            }

            if (create is null)
            {
                warnings.Add(new MergeWarning("merge.missing-create-script", controls[i].Key,
                    $"'{owner}' has no create script, so '{d.Name}' could not be instantiated " +
                    $"automatically."));
            }
            else if (d.InMerged)
            {
                // Instantiating it needs a line in whatever declares its type.
                CheckDeclaration(controls[i], owner, d.Name, lines, warnings);
            }
        }
    }

    private void CheckDeclaration(
        MergeAction control,
        string owner,
        string name,
        Dictionary<string, IReadOnlyList<string>> lines,
        List<MergeWarning> warnings)
    {
        // A control on the object itself is declared in the type definition; a control nested in
        // another is declared in that owner's properties.
        var typeDefinition = string.Equals(owner, _objectName, StringComparison.OrdinalIgnoreCase)
            ? Find("typedefinition")
            : Find("properties:" + owner);

        // Either place counts, so a forward declaration alone is enough.
        if (Mentions(typeDefinition, name, lines) || Mentions(Find("forwarddeclarations"), name, lines))
        {
            return;
        }

        warnings.Add(new MergeWarning("merge.undeclared-control", control.Key,
            $"Control '{name}' is merged in but is not declared in '{owner}' or in the forward block; " +
            $"merge those blocks as well before importing."));
    }

    private static bool Mentions(MergeAction? action, string name, Dictionary<string, IReadOnlyList<string>> lines) =>
        action is not null && ControlConsistency.Identifiers(lines[action.Key]).Contains(name);

    /// <summary>
    /// The script lines an element spent its content on.
    /// </summary>
    /// <remarks>
    /// The Base's where it has the element; otherwise the version that
    /// added it.
    /// </remarks>
    private static IReadOnlyList<string> SourceLines(MergeAction action) =>
        action.BaseLines.Count > 0 ? action.BaseLines
        : action.File1Lines.Count > 0 ? action.File1Lines
        : action.File2Lines;

    private List<MergeAction> Children(string key) =>
        _children.TryGetValue(key, out var children) ? children : _children[key] = [];

    private void IndexControls()
    {
        // Maps each key to the name of its nearest enclosing control, or the object name when
        // there is none.  This relies on parents appearing before their children in Actions.
        var nearest = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var action in Actions)
        {
            var context = _objectName;
            if (action.ParentKey is not null)
            {
                context = nearest.GetValueOrDefault(action.ParentKey, _objectName);
            }

            // A control starts a new context for its descendants, but it is itself listed under
            // the context it sits in.
            nearest[action.Key] = action.NodeKind == NodeKind.Control
                ? ControlConsistency.NameFromKey(action.Key)
                : context;

            if (action.NodeKind == NodeKind.Control)
            {
                _controls.Add((action, context));
            }
        }
    }

    private static string NameOfObject(ThreeWayComparison comparison) =>
        FileNameOf(comparison.Base.ObjectName ?? comparison.File1.ObjectName ?? comparison.File2.ObjectName);

    private static string FileNameOf(string? path) =>
        path is null ? string.Empty : System.IO.Path.GetFileNameWithoutExtension(path);

    private UndoBuffer<ActionState> Buffer(string key)
    {
        _ = this[key];
        return _history[key];
    }

    private ActionState State(string key) => _history[key].Current;

    private void Push(string key, ActionState state) => _history[key].Push(state);

    /// <summary>
    /// The change blocks of <paramref name="key"/>'s version on
    /// <paramref name="side"/>, in document order.
    /// </summary>
    /// <remarks>
    /// The single source of every index <see cref="TakeBlock"/> accepts and
    /// every piece the merged lines are composed from.
    /// </remarks>
    public IReadOnlyList<ChangeBlock> BlocksOf(string key, MergeSide side)
    {
        _ = this[key];

        if (_blocks.TryGetValue((key, side), out var cached))
        {
            return cached;
        }

        var node = NodeOf(key, side);
        // Cached per key and side, so the block indexes stored in choices keep meaning the same
        // blocks for the session's lifetime.
        return _blocks[(key, side)] = node is null ? [] : ChangeBlocks.Of(node);
    }

    /// <summary>The node of <paramref name="key"/>'s version on <paramref name="side"/>.</summary>
    private NodeComparison? NodeOf(string key, MergeSide side)
    {
        if (_nodes.TryGetValue((key, side), out var found))
        {
            return found;
        }

        // Only File1 and File2 have a compare tree; any other side throws.  A null result is
        // cached too, so a missing node is not searched for again.
        var tree = side switch
        {
            MergeSide.File1 => Comparison.LeftCompare.Root,
            MergeSide.File2 => Comparison.RightCompare.Root,
            _ => throw new MergeException($"'{side}' has no compare against the Base."),
        };

        return _nodes[(key, side)] = tree.DescendantsAndSelf().FirstOrDefault(
            node => string.Equals(node.Old?.Key ?? node.Key, key, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(node.Key, key, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The change block of <paramref name="key"/>'s version on
    /// <paramref name="side"/> that the line <paramref name="rowIndex"/>
    /// falls within, or <c>-1</c> when there is no such version.
    /// </summary>
    public int BlockAtRow(string key, MergeSide side, int rowIndex)
    {
        _ = this[key];
        var node = NodeOf(key, side);
        return node is null ? -1 : ChangeBlocks.At(node, rowIndex);
    }

    /// <summary>
    /// Takes the version <paramref name="side"/> gave its
    /// <paramref name="index"/>th change block of <paramref name="key"/>'s
    /// lines, leaving every other part where the Base had it.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A choice made earlier for a piece that overlaps this one is replaced
    /// by it; choices for other parts of the same element stay.
    /// </para>
    /// <para>
    /// The first piece taken for a conflict also takes, from both versions,
    /// every piece that lies outside the conflicting regions, so that the
    /// changes neither version disputes are kept.
    /// </para>
    /// </remarks>
    public void TakeBlock(string key, MergeSide side, int index)
    {
        _ = this[key];
        if (side is not (MergeSide.File1 or MergeSide.File2))
        {
            throw new MergeException($"'{side}' is not a side a change block can be taken from.");
        }

        var blocks = BlocksOf(key, side);
        // The unsigned cast rejects negative indexes and indexes past the end in one test.
        if ((uint)index >= blocks.Count)
        {
            throw new MergeException(
                $"'{key}' has {blocks.Count} change blocks on the {side} side; there is no block {index}.");
        }

        var span = blocks[index].Old;
        var chosen = (State(key).Blocks ?? []).ToList();

        var action = this[key];

        // Only while nothing has been chosen for a conflict yet: the
        // undisputed pieces of both versions are taken first.
        if (chosen.Count == 0 && action.IsConflict)
        {
            // In document order, so an earlier piece wins over a later one
            // that overlaps it.
            foreach (var other in new[] { MergeSide.File1, MergeSide.File2 })
            {
                foreach (var block in BlocksOf(key, other))
                {
                    // A piece is added when it touches no conflict and no piece already taken;
                    // File1 is scanned before File2, so File1 wins where undisputed pieces
                    // overlap.
                    if (!action.Conflicts.Any(conflict => Overlaps(conflict.Base, block.Old)) &&
                        !chosen.Exists(choice => Overlaps(BlocksOf(key, choice.Side)[choice.Index].Old, block.Old)))
                    {
                        chosen.Add(new BlockChoice(other, block.Index));
                    }
                }
            }
        }

        // Everything already chosen that covers the same part of the text is
        // replaced by this one.
        chosen.RemoveAll(choice => Overlaps(BlocksOf(key, choice.Side)[choice.Index].Old, span));
        chosen.Add(new BlockChoice(side, index));

        // Clears any whole side and hand edit, so Decided composes from the pieces.
        Push(key, new ActionState(Applied: true, Resolution: MergeSide.None, Edited: null, Blocks: chosen));
    }

    /// <summary>
    /// The pieces of <paramref name="key"/> chosen so far and not since undone.
    /// </summary>
    public IReadOnlyList<BlockChoice> ChosenBlocks(string key)
    {
        _ = this[key];
        return State(key).Blocks ?? [];
    }

    /// <summary>
    /// Whether two spans of the Base's lines cover a line in common, treating
    /// an empty one as the point between its two neighbours.
    /// </summary>
    private static bool Overlaps(LineSpan first, LineSpan second) =>
        (first.Length == 0 && second.Length == 0) ? first.Start == second.Start :
        first.Length == 0 ? second.Start <= first.Start && first.Start < second.End :
        second.Length == 0 ? first.Start <= second.Start && second.Start < first.End :
        first.Start < second.End && second.Start < first.End;
}
