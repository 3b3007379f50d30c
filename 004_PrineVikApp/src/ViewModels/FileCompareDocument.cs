/*
 * Drives a side-by-side compare of two targets and a two-way merge of the result. CompareAsync
 * runs the comparison on a worker thread, and a generation counter keeps only the latest run. From
 * the result it builds a tree of CompareNode items, a flat list of changed nodes for navigation,
 * and a fresh TwoWayMergeSession. Selecting a node resets the block, caret and anchor state. Rows
 * for each node are diffed lazily and cached until the settings or a new comparison clear the
 * caches. Merge commands act on the selected item or on the block under the caret, and every
 * successful act ends in AfterMerge. Unsaved work is found by comparing each merge item's revision
 * with the revision captured at compare or save time.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using PrineVik.App.Commands;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Parsing;
using PrineVik.Core.Hosting;
using PrineVik.Core.Merge;
using PrineVik.Core.Pbl;
using PrineVik.Core.Settings;
using PrineVik.Core.Syntax;

namespace PrineVik.App.ViewModels;

/// <summary>A compare of an old and a new file, rendered side by side.</summary>
public sealed class FileCompareDocument : DocumentViewModel, IHasChangePosition
{
    /// <summary>
    /// The two inputs are fixed for the life of the document, and every Refresh compares these same
    /// targets again.
    /// </summary>
    private readonly CompareTarget _old;
    private readonly CompareTarget _new;
    private PrineVikSettings _settings;
    /// <summary>
    /// Null until the first compare finishes; several commands use this to decide whether they are
    /// enabled.
    /// </summary>
    private DocumentComparison? _comparison;
    /// <summary>
    /// Changed nodes in the order ChangedNodes yields them; it is matched by reference in IndexOf,
    /// so it must come from the current comparison.
    /// </summary>
    private IReadOnlyList<NodeComparison> _changed = [];
    private int _changedCursor;
    private CompareNode? _selected;
    private bool _onlyChangedItems;
    private bool _onlyChangedLines;
    private TwoWayMergeSession? _merge;
    private bool _showMergePane;
    /// <summary>
    /// Index of the change block under the caret; -1 makes merge commands act on the whole item.
    /// </summary>
    private int _block = -1;
    /// <summary>
    /// Raised at the start of each compare and on close; a compare whose captured value no longer
    /// matches drops its result.
    /// </summary>
    private long _comparisonGeneration;
    /// <summary>
    /// -1 until the view reports a caret row, which keeps WithinItemOrdinal at 0.
    /// </summary>
    private int _caretRow = -1;
    /// <summary>
    /// Cached anchors for CurrentRows; null forces a rescan, and it is cleared whenever the
    /// selection or the comparison changes.
    /// </summary>
    private IReadOnlyList<int>? _withinItemAnchors;
    /// <summary>
    /// True only while ShowMergedText writes the merged text, so that write is not taken for a user
    /// edit.
    /// </summary>
    private bool _showing;
    private bool _hasSignature;
    private IReadOnlyList<double>? _columnShares;
    /// <summary>
    /// Both caches use reference identity as the key, so two NodeComparison objects that compare
    /// equal still get separate entries.
    /// </summary>
    private readonly Dictionary<NodeComparison, IReadOnlyList<DiffRow>> _displayRows = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<NodeComparison, SourceProjection> _sourceProjections = new(ReferenceEqualityComparer.Instance);

    private string _oldSignature = string.Empty;
    private string _newSignature = string.Empty;
    private bool _showSignatures = true;
    private bool _showMinimap = true;
    private string _searchText = string.Empty;
    private string _mergedText = string.Empty;
    /// <summary>
    /// Revision of each merge item at the last compare or save; an item that is missing here, or
    /// whose revision differs, counts as unsaved.
    /// </summary>
    private readonly Dictionary<MergeItem, long> _savedRevisions = [];

    public ObservableCollection<CompareNode> Nodes { get; } = [];

    /// <summary>Supplied by the shell: the unsaved merge is about to be thrown away — confirm that.</summary>
    public Func<bool> ConfirmDiscard { get; set; } = () => false;

    /// <summary>Supplied by the shell: where the merge should be saved. Null when cancelled.</summary>
    public Func<string, string?> ChooseSavePath { get; set; } = _ => null;
    public ObservableCollection<string> MergeWarnings { get; } = [];
    public ObservableCollection<string> InputWarnings { get; } = [];

    /// <summary>
    /// Only sets up labels and command bindings; nothing is compared until CompareCommand runs.
    /// </summary>
    public FileCompareDocument(PrineVikSettings settings, CompareTarget old, CompareTarget @new)
    {
        ArgumentNullException.ThrowIfNull(settings); ArgumentNullException.ThrowIfNull(old); ArgumentNullException.ThrowIfNull(@new);

        _settings = settings;
        _old = old;
        _new = @new;
        _onlyChangedItems = settings.General.ShowOnlyChangedItemsOnOpen;
        Title = old.Name;
        OldLabel = Format(Strings.Compare_OldLabel, old);
        NewLabel = Format(Strings.Compare_NewLabel, @new);

        // Disabled while busy, and CompareAsync also returns early when busy, so compares do not
        // overlap.
        CompareCommand = new AsyncRelayCommand(CompareAsync, () => !IsBusy);

        Commands[PrineVikCommands.Refresh] = CompareCommand;
        Commands[PrineVikCommands.OnlyChangedItems] = new RelayCommand(() => OnlyChangedItems = !OnlyChangedItems);
        Commands[PrineVikCommands.OnlyChangedLines] = new RelayCommand(() => OnlyChangedLines = !OnlyChangedLines);
        Commands[PrineVikCommands.ToggleSignatures] = new RelayCommand(() => ShowSignatures = !ShowSignatures);
        Commands[PrineVikCommands.CopyUnifiedDiff] = new RelayCommand(CopyUnifiedDiff, () => _comparison is not null);
        Commands[PrineVikCommands.FirstChange] = new RelayCommand(() => Navigate(Navigation.First), CanNavigate);
        Commands[PrineVikCommands.PreviousChange] = new RelayCommand(() => Navigate(Navigation.Previous), CanNavigate);
        Commands[PrineVikCommands.NextChange] = new RelayCommand(() => Navigate(Navigation.Next), CanNavigate);
        Commands[PrineVikCommands.LastChange] = new RelayCommand(() => Navigate(Navigation.Last), CanNavigate);
        Commands[PrineVikCommands.ToggleMinimap] = new RelayCommand(() => ShowMinimap = !ShowMinimap);
        // Setting null still marks ColumnSharesKnown, so an explicit equal split differs from
        // shares that were never set.
        Commands[PrineVikCommands.EqualColumnWidths] = new RelayCommand(() => ColumnShares = null);

        Commands[PrineVikCommands.MergeTakeOld] = new RelayCommand(TakeOld, CanMerge);
        Commands[PrineVikCommands.MergeTakeNew] = new RelayCommand(TakeNew, CanMerge);
        Commands[PrineVikCommands.ToggleMergePane] = new RelayCommand(() => ShowMergePane = !ShowMergePane, () => _comparison is not null);
        Commands[ApplicationCommands.Undo] = new RelayCommand(Undo, () => CanUndo);
        Commands[ApplicationCommands.Redo] = new RelayCommand(Redo, () => CanRedo);
        // Save is enabled once a merge session exists, which happens after a successful compare.
        Commands[ApplicationCommands.Save] = new RelayCommand(Save, () => _merge is not null);

        // These three raise events for the view, which owns the row selection, caret and find
        // position; they are enabled once a comparison exists.
        Commands[ApplicationCommands.Copy] = new RelayCommand(() => CopyRequested?.Invoke(this, EventArgs.Empty), HasRows);
        Commands[PrineVikCommands.CompareCurrentLine] = new RelayCommand(() => CurrentLineRequested?.Invoke(this, EventArgs.Empty), HasRows);
        Commands[PrineVikCommands.FindNext] = new RelayCommand(() => FindNextRequested?.Invoke(this, EventArgs.Empty), HasRows);

        OfferZoom();
    }

    public override string IconKey => "Icon.Compare";

    public override string HelpTopic => "file-compare";

    public AsyncRelayCommand CompareCommand { get; }

    public string OldLabel { get; }

    public string NewLabel { get; }

    public DocumentComparison? Comparison => _comparison;

    /// <summary>What the view must do after moving to a change.</summary>
    public event EventHandler<Navigation>? NavigationRequested;

    public event EventHandler? RowsChanged;
    public event EventHandler? CopyRequested;
    public event EventHandler? CurrentLineRequested;
    public event EventHandler? FindNextRequested;

    public event EventHandler<DiffRow>? LineCompareRequested;

    public void SendToLineCompare(DiffRow row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // A row empty on both sides, such as a padding row, has nothing to compare, so no request
        // is raised.
        if (row.OldText.Length == 0 && row.NewText.Length == 0) { return; }
        LineCompareRequested?.Invoke(this, row);
    }

    public void SendCurrentLine(DiffRow? row)
    {
        // A null row means the view has no current line; the status bar says so instead of raising
        // a request.
        if (row is null)
        {
            StatusText = Strings.Compare_NoCurrentLine;
            return;
        }
        SendToLineCompare(row);
    }

    /// <summary>
    /// Empty when nothing is selected; otherwise the cached or freshly diffed rows of the selected
    /// node.
    /// </summary>
    public IReadOnlyList<DiffRow> CurrentRows => RowsFor(_selected?.Comparison);

    /// <summary>
    /// Rows are tokenized by the new side's tokenizer; before any comparison exists, plain text is
    /// used.
    /// </summary>
    public ITokenizer Tokenizer => _comparison?.New.Tokenizer ?? PlainTextTokenizer.Instance;

    /// <summary>The node whose rows are currently shown.</summary>
    public CompareNode? Selected
    {
        get => _selected;
        set
        {
            // SetProperty returns false for the same node, so selecting it again keeps the caret,
            // block and anchors.
            if (!SetProperty(ref _selected, value))
            {
                return;
            }

            var comparison = value?.Comparison;
            // Label fallback: the node's signature, else the side's name, else the "absent" text
            // when that side is missing. For an added item, Old is null, so the old label shows
            // the absent text.
            OldSignature = comparison is null ? string.Empty : Format(Strings.Compare_OldSignature, comparison.OldSignature ?? (comparison.Old is null ? Strings.Compare_SignatureAbsent : comparison.Old.Name));
            NewSignature = comparison is null ? string.Empty : Format(Strings.Compare_NewSignature, comparison.NewSignature ?? (comparison.New is null ? Strings.Compare_SignatureAbsent : comparison.New.Name));
            _hasSignature = comparison?.OldSignature is not null || comparison?.NewSignature is not null;
            Raise(nameof(SignaturesVisible));
            // The block, caret row and anchors belong to the previous node's rows and would point
            // into the wrong rows if kept.
            _block = -1;
            _caretRow = -1;
            _withinItemAnchors = null;
            // Push pending edits to their model, then refresh the pane for the new node.
            _merge?.EndEdits();
            ShowMergedText();

            RowsChanged?.Invoke(this, EventArgs.Empty); // so that every pane refreshes at once
            Raise(nameof(CurrentRows));
            Raise(nameof(ChangePosition));
            Raise(nameof(WithinItemOrdinal));
            Raise(nameof(WithinItemTotal));
            Raise(nameof(MergeTarget));
            Raise(nameof(CanEditMergedText));
            Raise(nameof(MergedTextIsReadOnly));
            // Merge, undo and redo availability depends on CurrentItem, so WPF must requery
            // CanExecute after the selection changes.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool OnlyChangedItems
    {
        get => _onlyChangedItems;
        set
        {
            if (!SetProperty(ref _onlyChangedItems, value))
            {
                return;
            }

            // Rebuilding the tree keeps the current selection if its key still appears in the new
            // tree, and falls back to the root otherwise.
            BuildTree();
        }
    }

    public bool OnlyChangedLines
    {
        get => _onlyChangedLines;
        set => SetProperty(ref _onlyChangedLines, value);
    }

    public bool ShowSignatures
    {
        get => _showSignatures;
        set
        {
            if (SetProperty(ref _showSignatures, value))
            {
                Raise(nameof(SignaturesVisible));
            }
        }
    }

    /// <summary>The signature bar appears only when it is enabled and the selected node carries one.</summary>
    public bool SignaturesVisible => _showSignatures && _hasSignature;

    public bool ShowMinimap
    {
        get => _showMinimap;
        set => SetProperty(ref _showMinimap, value);
    }

    /// <summary>The pane width shares; null for equal widths.</summary>
    public IReadOnlyList<double>? ColumnShares
    {
        get => _columnShares;
        set
        {
            ColumnSharesKnown = true; // even when `value` equals what is stored
            SetProperty(ref _columnShares, value);
        }
    }

    /// <summary>
    /// Whether the shares have been set at all, so that <i>split evenly</i> can be told apart from
    /// <i>never set</i>: both present as null.
    /// </summary>
    internal bool ColumnSharesKnown { get; private set; }

    public string SearchText
    {
        get => _searchText;
        set => SetProperty(ref _searchText, value ?? string.Empty);
    }

    public string OldSignature
    {
        get => _oldSignature;
        private set => SetProperty(ref _oldSignature, value);
    }

    public string NewSignature
    {
        get => _newSignature;
        private set => SetProperty(ref _newSignature, value);
    }


    /// <summary>The settings the comparison was run with.</summary>
    public PrineVikSettings Settings
    {
        get => _settings;
        set
        {
            ArgumentNullException.ThrowIfNull(value);
            // The same settings instance changes nothing, so the caches survive.
            if (!SetProperty(ref _settings, value)) { return; }

            // Rows already drawn ignored the change and must be redrawn with it.
            _displayRows.Clear();
            _sourceProjections.Clear();
            Raise(nameof(CurrentRows));
        }
    }

    /// <summary>
    /// A settings change that affects the comparison re-compares a compared (or comparing) document,
    /// unless it holds unsaved merge work: then the settings are only kept for the next Refresh,
    /// and the status bar says so.
    /// </summary>
    public override void ApplySettings(PrineVikSettings settings)
    {
        // Decided before Settings is replaced, because ChangesTheComparison compares the stored
        // settings with the incoming ones.
        var recompare = (Comparison is not null || CompareCommand.IsRunning)
            && ChangesTheComparison(_settings, settings);
        Settings = settings;

        if (!recompare) { return; }
        if (HasUnsavedChanges)
        {
            StatusText = Strings.Compare_OptionsNeedRefresh;
            return;
        }
        // The task is not awaited; CompareAsync reports its own outcome through StatusText.
        _ = CompareCommand.ExecuteOrQueueAsync();
    }

    /// <summary>How the kinds of the two inputs are detected; set by the shell.</summary>
    public DetectMode Detect { get; set; }

    /// <summary>
    /// With no unsaved work the answer is yes without asking; otherwise ConfirmDiscard decides, and
    /// it answers false until the shell supplies it.
    /// </summary>
    private bool Discardable() => !HasUnsavedChanges || ConfirmDiscard();

    /// <summary>Closing drops the result of any compare still running.</summary>
    public override bool RequestClose()
    {
        // An in-flight CompareAsync then sees a different generation and returns without touching
        // the document.
        _comparisonGeneration++;
        return base.RequestClose();
    }

    public async Task CompareAsync()
    {
        if (IsBusy) { return; }
        // A refresh would replace the merge session, so it stops here unless unsaved merge work
        // may be thrown away.
        if (!Discardable())
        {
            StatusText = Strings.Compare_RefreshKeptTheMerge;
            return;
        }

        // The generation captured here identifies this run when the worker finishes.
        var generation = ++_comparisonGeneration;
        IsBusy = true;
        Raise(nameof(CanEditMergedText));
        Raise(nameof(MergedTextIsReadOnly));
        StatusText = Strings.Compare_Comparing;

        // Options and inputs are read on the UI thread and copied to locals, so the worker uses a
        // fixed snapshot even if settings change during the run.
        var parseOptions = ParseOptions.FromSettings(_settings);
        var compareOptions = new CompareOptions
        {
            Diff = DiffOptions.FromSettings(_settings),
            SyncModifiedFunctionNames = _settings.PowerBuilder.SyncModifiedFunctionNames
        };
        var old = _old; var @new = _new; var detect = Detect;
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which the following updates to
            // observable collections need.
            var comparison = await Task.Run(() => FileSetComparer.CompareTargets(old, @new, parseOptions, compareOptions, detect)).ConfigureAwait(true);
            // A newer compare, or a close, has started since this one; its result is dropped.
            if (generation != _comparisonGeneration) { return; }

            _comparison = comparison;
            _displayRows.Clear();
            _sourceProjections.Clear();
            // Copied into a list so that indexing and Count refer to a fixed sequence.
            _changed = [.. comparison.ChangedNodes()];
            _merge = new TwoWayMergeSession(_comparison);
            // A fresh session starts with every revision captured, so a new compare has no unsaved
            // changes.
            CaptureSavedRevision();
            _withinItemAnchors = null;
            MergeWarnings.Clear();
            InputWarnings.Clear();
            BuildTree();
            Raise(nameof(ShowMergeTarget));

            var counts = _comparison.Counts;
            StatusText = _comparison.Identical
                ? Strings.Compare_Identical
                : Format(Strings.Compare_Counts, counts.New, counts.Modified, counts.Deleted, counts.Unchanged);

            foreach (var note in _comparison.Diagnostics)
            {
                // Each diagnostic is appended in parentheses after the counts or the identical
                // message.
                StatusText += $"  ({note})";
            }
            foreach (var diagnostic in _comparison.InputDiagnostics)
            {
                InputWarnings.Add(Format(Strings.Compare_InputWarning, SideLabel(diagnostic.Side), diagnostic.Message));
            }

            if (_changed.Count > 0)
            {
                // Selection is not moved directly; the view is asked to go to the first change.
                Navigate(Navigation.First);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or PblException)
        {
            if (generation != _comparisonGeneration) { return; }
            StatusText = Format(Strings.Compare_CompareFailed, exception.Message);
        }
        finally
        {
            // Runs for stale and failed runs too, so the document never stays busy.
            IsBusy = false;
            Raise(nameof(CanEditMergedText));
            Raise(nameof(MergedTextIsReadOnly));
        }
    }

    /// <summary>
    /// Any side value other than "old" is labelled as the new side.
    /// </summary>
    private static string SideLabel(string side) => side == "old" ? Strings.Compare_SideOld : Strings.Compare_SideNew;

    private void BuildTree()
    {
        // Clearing first leaves an empty tree when there is no comparison.
        Nodes.Clear();
        if (_comparison is null) { return; }

        var root = Build(_comparison.Root);
        // Only the root and its direct children are expanded; deeper nodes keep whatever state
        // CompareNode gives them.
        root.IsExpanded = true;
        foreach (var child in root.Children)
        {
            child.IsExpanded = true;
        }

        Nodes.Add(root);
        // Assigning Selected runs the full selection reset; a key that was filtered out or is gone
        // yields null, so the root is selected.
        Selected = Find(root, _selected?.Comparison.Key) ?? root;
    }

    /// <summary>
    /// Projects the node's old and new source lines, diffs them with the current tokenizer and
    /// settings, and caches the rows per node until a clear.
    /// </summary>
    private IReadOnlyList<DiffRow> RowsFor(NodeComparison? node)
    {
        if (node is null || _comparison is null) { return []; }
        if (_displayRows.TryGetValue(node, out var rows)) { return rows; }

        var projection = ProjectionFor(node);
        rows = LineDiffEngine.Diff(projection.OldLines, projection.NewLines, Tokenizer, DiffOptions.FromSettings(_settings)).Rows;
        _displayRows[node] = rows;
        return rows;
    }

    private SourceProjection ProjectionFor(NodeComparison node)
    {
        if (_sourceProjections.TryGetValue(node, out var projection))
        {
            return projection;
        }
        if (_comparison is null)
        {
            // This empty projection is not cached, so a later call after a comparison exists will
            // project properly.
            return new SourceProjection([], [], MapsToNodeDiff: false);
        }
        projection = SourceProjector.Project(_comparison, node);
        _sourceProjections[node] = projection;
        return projection;
    }

    private CompareNode Build(NodeComparison node)
    {
        // The merge item is looked up by the node's key; it is null before a merge session exists
        // or when no item has that key.
        var result = new CompareNode(node, _merge?.Find(node.Key));
        foreach (var child in node.Children)
        {
            // With nothing changed at all the filter is ignored, rather than leaving the tree empty.
            if (_onlyChangedItems && (_comparison?.Root.HasChanges ?? false) && !child.HasChanges) { continue; }
            result.Add(Build(child));
        }
        return result;
    }

    /// <summary>
    /// Depth-first search in tree order; the first node whose key matches wins, and a null key
    /// finds nothing.
    /// </summary>
    private static CompareNode? Find(CompareNode node, string? key)
    {
        if (key is null) { return null; }
        if (node.Comparison.Key == key) { return node; }
        foreach (var child in node.Children)
        {
            if (Find(child, key) is { } found) { return found; }
        }
        return null;
    }

    private bool CanNavigate() => _changed.Count > 0;

    /// <summary>
    /// The view decides how to move; this only checks that there is a change to go to.
    /// </summary>
    private void Navigate(Navigation direction)
    {
        if (_changed.Count == 0) { return; }
        NavigationRequested?.Invoke(this, direction);
    }

    /// <summary>Select the changed item before or after the current one.</summary>
    public void StepItem(Navigation direction)
    {
        if (_changed.Count == 0) { return; }

        // A selection that is not in the flat list, such as an unchanged parent, counts as -1, so
        // Next goes to the first change.
        var before = _selected is null ? -1 : IndexOf(_selected.Comparison);
        int index = direction switch
        {
            Navigation.First => 0,
            Navigation.Last => _changed.Count - 1,
            Navigation.Next => before + 1,
            _ => before - 1
        };
        // No wrapping: with 5 changes and the selection at index 4, Next gives 5 and nothing
        // happens; with no selection, Previous gives -2 and nothing happens.
        if (index < 0 || index >= _changed.Count) { return; }

        Select(_changed[index]);
    }

    public int ChangeOrdinal => CurrentItemOrdinal;          // flat list: the item counter necessarily
    public int ChangeTotal => ChangedItemCount;
    /// <summary>
    /// Empty when there are no changes, so the counter disappears.
    /// </summary>
    public string ChangePosition => ChangeTotal <= 0 ? string.Empty : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.Compare_ChangedItemOf, ChangeOrdinal, ChangeTotal);

    /// <summary>The rows where a new change starts: the first row after a run of unchanged rows, whichever the side.</summary>
    private IReadOnlyList<int> WithinItemAnchors
    {
        get
        {
            if (_withinItemAnchors is { } cached)
            {
                return cached;
            }

            var rows = CurrentRows;
            var anchors = new List<int>();
            var inChange = false;
            for (var row = 0; row < rows.Count; row++)
            {
                // Any kind other than Unchanged counts as changed. For rows U C C U C, the anchors
                // are 1 and 4.
                var changed = rows[row].Kind != LineChangeKind.Unchanged;
                if (changed && !inChange) { anchors.Add(row); }
                inChange = changed;
            }
            _withinItemAnchors = anchors;
            return anchors;
        }
    }

    /// <summary>The 1-based number of the change the caret is in or after, within the selected item.</summary>
    public int WithinItemOrdinal
    {
        get
        {
            var anchors = WithinItemAnchors;
            // Searches from the last anchor down. With anchors 1 and 4, caret row 3 gives 1, row 4
            // gives 2, and row 0 gives 0.
            for (var index = anchors.Count - 1; index >= 0; index--)
            {
                if (anchors[index] <= _caretRow)
                {
                    return index + 1;
                }
            }
            return 0;           // the caret is before the first change
        }
    }

    public int WithinItemTotal => WithinItemAnchors.Count;

    // ----- change navigation -------------------------------------------------

    public int CurrentItemOrdinal
    {
        get
        {
            if (_selected is null) { return 0; }
            var index = IndexOf(_selected.Comparison);
            // The selected item need not be in the flat list: fall back to the first changed node beneath it.
            if (index < 0)
            {
                // Nodes are matched by reference, so only the selected node and its own
                // descendants count.
                var chain = new HashSet<NodeComparison>(_selected.Comparison.DescendantsAndSelf(), ReferenceEqualityComparer.Instance);
                // With changed descendants at flat positions 3 and 5, FindIndex returns 2 and the
                // ordinal is 3; with none, -1 turns into 0.
                index = _changed.ToList().FindIndex(chain.Contains);
            }
            return index + 1;
        }
    }

    public int ChangedItemCount => _changed.Count;

    private int IndexOf(NodeComparison node)
    {
        for (var index = 0; index < _changed.Count; index++)
        {
            if (ReferenceEquals(_changed[index], node)) { return index; }
        }
        return -1;
    }

    private void Select(NodeComparison node)
    {
        foreach (var top in Nodes)
        {
            // Every top-level node is searched; if no node has the key, nothing is selected.
            if (Find(top, node.Key) is not { } target) { continue; }

            // Ancestors are expanded so the tree can show the target before it is marked selected.
            Expand(target);
            target.IsSelected = true;
            Selected = target;
            return;
        }
    }

    private static void Expand(CompareNode node)
    {
        for (var ancestor = node.Parent; ancestor is not null; ancestor = ancestor.Parent)
        {
            ancestor.IsExpanded = true;
        }
    }

    private bool HasRows() => _comparison is not null;

    // ----- find --------------------------------------------------------------

    /// <summary>The first row at or after <paramref name="fromRow"/> that holds the search text, wrapping at the end; -1 if none.</summary>
    public int FindNext(int fromRow)
    {
        // An empty search is refused with a status message rather than matching every row.
        if (_searchText.Length == 0) { StatusText = Strings.Compare_FindNothing; return -1; }

        var rows = CurrentRows;
        if (rows.Count == 0) { return NotFound(); }

        // Clamping lets fromRow equal the row count, which the modulo wraps to row 0. With 10 rows
        // and fromRow 8, rows 8, 9, 0 … 7 are checked; a negative fromRow starts at 0.
        var start = Math.Clamp(fromRow, 0, rows.Count);
        for (var offset = 0; offset < rows.Count; offset++)
        {
            var index = (start + offset) % rows.Count;
            var row = rows[index];
            if (Holds(row.OldText) || Holds(row.NewText))
            {
                StatusText = string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    Strings.Compare_FindMatch, _searchText,
                    row.NewLine ?? row.OldLine ?? index + 1);
                return index;
            }
        }

        return NotFound();
    }

    /// <summary>
    /// Ordinal, case-insensitive match on either side's text.
    /// </summary>
    private bool Holds(string text) => text.Contains(_searchText, StringComparison.OrdinalIgnoreCase);

    private int NotFound()
    {
        StatusText = string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.Compare_FindNoMatch, _searchText);
        return -1;
    }

    // ----- copy ---------------------------------------------------------------

    private void CopyUnifiedDiff()
    {
        if (_comparison is null) { return; }

        // Three lines of context; the inputs' ToString values serve as the file labels.
        var diff = UnifiedDiffWriter.Write(_comparison, _old.ToString(), _new.ToString(), 3, null);
        // An empty diff leaves the clipboard unchanged.
        if (diff.Length == 0) { StatusText = Strings.Compare_CopyNothing; return; }

        try
        {
            System.Windows.Clipboard.SetText(diff);
            StatusText = Strings.Compare_Copied;
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            StatusText = Strings.Compare_ClipboardBusy;
        }
    }

    // ----- merge (two-way) ---------------------------------------------------

    public TwoWayMergeSession? Merge => _merge;

    /// <summary>Supplied by the shell when the document is opened: save straight here, without asking.</summary>
    public string? SaveAsPath { get; set; }

    public override bool HasUnsavedChanges
    {
        get =>
            _merge is not null &&
            _merge.Items.Any(item => !_savedRevisions.TryGetValue(item, out var saved) || item.Revision != saved);
    }

    private void CaptureSavedRevision()
    {
        _savedRevisions.Clear();
        if (_merge is null) { return; }
        // Pending edits are pushed first, so the captured revisions include them.
        _merge.EndEdits();
        foreach (var item in _merge.Items)
        {
            _savedRevisions[item] = item.Revision;
        }
    }

    public bool ShowMergePane
    {
        get => _showMergePane;
        set => SetProperty(ref _showMergePane, value);
    }

    /// <summary>The item the merge commands act on: the one selected in the tree, when there is one.</summary>
    public MergeItem? CurrentItem
    {
        get
        {
            if (_merge is null || _selected is null) { return null; }
            // A semantic detail on either side has no merge item; merge commands are disabled for
            // it.
            if (_selected.Comparison.Old?.IsSemanticDetail == true || _selected.Comparison.New?.IsSemanticDetail == true)
            {
                return null; // a semantic detail is not a mergeable item
            }
            return _merge.Find(_selected.Comparison.Key);
        }
    }

    /// <summary>The change block a merge command acts on, or -1 when it acts on the whole item.</summary>
    public int CurrentBlock => _block;

    public string MergeTarget
    {
        get
        {
            var item = CurrentItem;
            if (item is null) { return Strings.Compare_MergeNothingSelected; }
            // The block number is shown 1-based: _block 0 in an item with 3 blocks shows block 1
            // of 3.
            return _block >= 0
                ? Format(Strings.Compare_MergeTargetBlock, item.Name, _block + 1, item.Blocks.Count)
                : Format(Strings.Compare_MergeTargetItem, item.Name);
        }
    }

    /// <summary>
    /// Whether the merged text may be typed: only for an item that owns its text.
    /// Gated on <see cref="IsBusy"/> too: a compare resets the tree and swaps <see cref="_merge"/>, and a
    /// late edit event from the box being emptied would land on the wrong item.
    /// </summary>
    public bool CanEditMergedText => CurrentItem is { OwnsText: true } && !IsBusy;

    public bool MergedTextIsReadOnly => !CanEditMergedText;

    public bool ShowMergeTarget => _merge is not null;

    /// <summary>The whole proposal, which the merged text box shows and edits.</summary>
    public string MergedText
    {
        get => _mergedText;
        set
        {
            // While busy, only writes made during ShowMergedText get through; writes from the view
            // are dropped.
            if (IsBusy && !_showing) { return; }            // see CanEditMergedText
            if (!SetProperty(ref _mergedText, value ?? string.Empty)) { return; }
            // Text written by ShowMergedText, or with no mergeable item selected, is only stored.
            if (_showing || CurrentItem is not { } item) { return; }
            if (!item.OwnsText)
            {
                StatusText = Format(Strings.Compare_MergeNotEditable, item.Name);
                // The box is reset to the session's text, reverting what was typed.
                ShowMergedText();
                return;
            }
            // CRLF is listed before LF and CR, so a Windows line break is split once, not twice.
            // AfterMerge runs only when Edit returns true.
            if (item.Edit(_mergedText.Split(["\r\n", "\n", "\r"], StringSplitOptions.None)))
            {
                AfterMerge(item, showText: false);  // do not bounce back what was just typed
            }
        }
    }

    /// <summary>The caret moved: the change it points at becomes what the merge commands act on.</summary>
    public void PointAt(int rowIndex)
    {
        _caretRow = rowIndex;
        Raise(nameof(WithinItemOrdinal));
        Raise(nameof(WithinItemTotal));

        // When the projection is not flagged as mapping to the node diff, the caret row does not
        // pick a block and the whole item is targeted.
        var block = _selected is not null && ProjectionFor(_selected.Comparison).MapsToNodeDiff
            ? CurrentItem?.BlockAtRow(rowIndex) ?? -1
            : -1;
        // Same block as before: the target text and command states are already correct.
        if (block == _block) { return; }

        _block = block;
        Raise(nameof(MergeTarget));
        Raise(nameof(CurrentBlock));
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>Put the old version back: the whole item, or the block.</summary>
    public void TakeOld()
    {
        if (IsBusy || CurrentItem is not { } item) { return; }

        var handEdit = item.IsHandEdited;                     // read before the act clears it
        var moved = _block >= 0
            ? (item.Blocks[_block].Status == ChangeStatus.New ? item.RemoveNewBlock(_block) : item.RestoreBlock(_block))
            : (item.EffectiveStatus == ChangeStatus.New ? item.RemoveNew(includeChildren: true) : item.Restore(includeChildren: true));
        Applied(item, moved, handEdit);
    }

    /// <summary>Put the new version back: the whole item, or the block.</summary>
    public void TakeNew()
    {
        if (IsBusy || CurrentItem is not { } item) { return; }

        var handEdit = item.IsHandEdited;
        // Reset acts on a single block, or on the whole item and its children.
        var moved = _block >= 0 ? item.ResetBlock(_block) : item.Reset(includeChildren: true);
        Applied(item, moved, handEdit);
    }

    private void Applied(MergeItem item, bool moved, bool replacing)
    {
        // A take that changed nothing only reports it; icons, text and warnings are left alone.
        if (!moved)
        {
            StatusText = Format(Strings.Compare_MergeNothingToChange, item.Name);
            return;
        }
        AfterMerge(item);
        // Runs after AfterMerge so this message replaces the generic status it sets.
        if (replacing && !item.IsHandEdited) // the take just replaced a hand edit: say so, or the edit is gone silently
        {
            StatusText = Format(Strings.Compare_MergeReplacedEdit, item.Name);
        }
    }

    public bool CanUndo => !IsBusy && CurrentItem?.CanUndo == true;
    public bool CanRedo => !IsBusy && CurrentItem?.CanRedo == true;

    public void Undo()
    {
        if (IsBusy || CurrentItem is not { } item || !item.Undo()) { return; }
        AfterMerge(item);
    }

    public void Redo()
    {
        if (IsBusy || CurrentItem is not { } item || !item.Redo()) { return; }
        AfterMerge(item);
    }

    private void AfterMerge(MergeItem item, bool showText = true)
    {
        // Any merge act opens the merge pane so the result is visible.
        ShowMergePane = true;
        RefreshIcons();
        // Typed edits pass false, so the box is not overwritten while the user is typing.
        if (showText) { ShowMergedText(); }
        RefreshWarnings();
        StatusText = Format(Describe(item), item.Name);
        Raise(nameof(MergeTarget));
        Raise(nameof(CanEditMergedText));
        Raise(nameof(MergedTextIsReadOnly));
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Every state not listed, including the default, is reported as taking the new version.
    /// </summary>
    private static string Describe(MergeItem item) => item.State switch
    {
        MergeState.DeletedRestored => Strings.Compare_MergeDeletedRestored,
        MergeState.NewRemoved => Strings.Compare_MergeNewRemoved,
        MergeState.ModifiedRestored => Strings.Compare_MergeModifiedRestored,
        MergeState.Mixed => item.IsHandEdited ? Strings.Compare_MergeEdited : Strings.Compare_MergePartlyMerged,
        _ => Strings.Compare_MergeTookNew,
    };

    private bool CanMerge()
    {
        if (IsBusy || CurrentItem is not { } item) { return false; }
        // A whole-item act needs a changed status; a block act needs only that the block index
        // exists.
        return _block < 0
            ? item.EffectiveStatus != ChangeStatus.Unchanged
            : item.Blocks.Count > _block;  // a block merge is available for a changed change, old or new
    }

    // ----- presentation of the merge pane ------------------------------------

    private void RefreshWarnings()
    {
        MergeWarnings.Clear();
        // Without a session the list stays empty.
        if (_merge is null) { return; }
        foreach (var warning in _merge.Warnings())
        {
            MergeWarnings.Add(warning.Message);
        }
    }

    /// <summary>Refreshes every node's icon after a merge.</summary>
    private void RefreshIcons()
    {
        // Icons are refreshed across the whole tree, not just on the acted item.
        void Refresh(CompareNode node)
        {
            node.RefreshIcon();
            foreach (var child in node.Children) { Refresh(child); }
        }
        foreach (var top in Nodes) { Refresh(top); }
    }

    private void ShowMergedText()
    {
        _showing = true;
        try
        {
            // The session's merged lines for the selected key are joined with the platform line
            // break; with no session or no selection, the box is emptied.
            var text = _merge is null || _selected is null
                ? string.Empty
                : string.Join(Environment.NewLine, _merge.MergedLines(_selected.Comparison.Key));
            // Writing the field through SetProperty bypasses the MergedText setter but still
            // raises its change notification.
            SetProperty(ref _mergedText, text, nameof(MergedText));
        }
        catch (MergeException)
        {
            // A MergeException empties the box instead of surfacing the exception.
            SetProperty(ref _mergedText, string.Empty, nameof(MergedText));
        }
        finally
        {
            _showing = false;
        }
    }

    public void Save()
    {
        if (_merge is null) { StatusText = Strings.Compare_MergeSaveNeedsCompare; return; }

        // SaveAsPath skips the prompt; otherwise the shell is asked, with the new side's name as
        // the suggestion.
        var path = SaveAsPath ?? ChooseSavePath(_new.Name);
        if (path is null) { StatusText = Strings.Compare_MergeSaveNoTarget; return; }

        var session = _merge;
        if (session is null) { return; }
        // Pending edits are pushed before saving and before revisions are recorded, so typed text
        // is both written and counted as saved.
        session.EndEdits();
        var result = session.Save();
        // Revisions are taken before the write but committed only after it succeeds; a failed
        // write leaves the document unsaved.
        var savedRevisions = session.Items.ToDictionary(item => item, item => item.Revision);

        try
        {
            OutputGuard.WriteAllBytesAtomic(path, result.ToBytes());
            // Revisions are recorded only if the document still holds the session that was saved.
            if (ReferenceEquals(_merge, session))
            {
                _savedRevisions.Clear();
                foreach (var (item, revision) in savedRevisions)
                {
                    _savedRevisions[item] = revision;
                }
            }
            MergeWarnings.Clear();
            // Warnings from the save result replace whatever the merge pane showed.
            foreach (var warning in result.Warnings) { MergeWarnings.Add(warning.Message); }
            StatusText = result.Warnings.Count > 0
                ? Format(Strings.Compare_MergeSavedWithWarnings, path, Strings.Counted(result.Warnings.Count, Strings.Count_Warnings_One, Strings.Count_Warnings))
                : Format(Strings.Compare_MergeSaved, path);
        }
        catch (UnsafeOutputException)
        {
            StatusText = Strings.Output_UnsafeDestination;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            StatusText = Format(Strings.Compare_MergeSaveFailed, exception.Message);
        }
    }

    /// <summary>
    /// All user-facing text is formatted with the current culture.
    /// </summary>
    private static string Format(string format, params object?[] arguments) =>
        string.Format(System.Globalization.CultureInfo.CurrentCulture, format, arguments);

    /// <summary>
    /// Directions that NavigationRequested and StepItem take; anything besides First, Last and Next
    /// steps back in StepItem.
    /// </summary>
    public enum Navigation { First, Previous, Next, Last }
}
