/*
 * Drives a three-way merge view of an ancestor and two descendants. CompareAsync parses the three
 * inputs off the UI thread and builds a ThreeWayMergeSession, then fills the changed-item list
 * (Actions and _changed) and the node tree (Nodes) from it. Show(key) is the hub that every
 * selection passes through: it rebuilds both side diffs from cached source projections, aligns
 * them into Rows, resets the stop and block state and raises the bound properties. Step walks
 * change stops inside the shown item and crosses into the neighbouring changed item at either end.
 * Take, Decide, Undo, Redo and edits to MergedText change the session and end in MarkUnsaved. Save
 * writes the session's result, and a generation counter drops compare results that finish after a
 * close.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using PrineVik.App.Commands;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Hosting;
using PrineVik.Core.Merge;
using PrineVik.Core.Parsing;
using PrineVik.Core.Pbl;
using PrineVik.Core.Settings;
using PrineVik.Core.Syntax;

namespace PrineVik.App.ViewModels;

/// <summary>The three-file merge document: ancestor against two descendants.</summary>
public sealed class ThreeWayMergeDocument : DocumentViewModel, IHasChangePosition
{
    /// <summary>
    /// Directions for Step and StepAction. Both switches treat Previous as their default branch, so
    /// any value other than First, Last and Next behaves as Previous.
    /// </summary>
    public enum Navigation
    {
        First,
        Previous,
        Next,
        Last
    }

    /// <summary>
    /// Diff and parse options are read from these settings at each compare and each line diff, so
    /// replacing them through Settings empties the per-node caches.
    /// </summary>
    private PrineVikSettings _settings;

    public PrineVikSettings Settings
    {
        get => _settings;
        set
        {
            ArgumentNullException.ThrowIfNull(value);
            if (!SetProperty(ref _settings, value))
                return;
            // Both caches were built under the old options, so they are dropped and the next Show
            // rebuilds what it needs. The rows already shown are not recomputed by this setter.
            _displayRows.Clear();
            _sourceProjections.Clear();
            Raise(nameof(Settings));
        }
    }

    /// <summary>
    /// Null until a compare succeeds, and null again after a compare fails; most can-execute checks
    /// and property getters test it first.
    /// </summary>
    private ThreeWayMergeSession? _session;
    private MergeActionRow? _selected;
    /// <summary>
    /// The tree node that Highlight last marked selected, kept so that mark can be cleared when
    /// another node is highlighted. BuildTree forgets it.
    /// </summary>
    private MergeTreeNode? _highlighted;
    /// <summary>
    /// Key of the item Show last displayed. Every lookup by key in this class compares it
    /// case-insensitively.
    /// </summary>
    private string? _currentKey;
    /// <summary>
    /// Whether each pane's rows line up with the session's node diff, as reported by the source
    /// projection. PointAt asks the session for a block only when the pointed pane's flag is set.
    /// </summary>
    private bool _leftMapsToNodeDiff;
    private bool _rightMapsToNodeDiff;
    /// <summary>
    /// One row per changed action, in the session's order. StepAction, IndexOf and the ordinal
    /// figures count over this list, and Actions mirrors it for binding.
    /// </summary>
    private readonly List<MergeActionRow> _changed = new();
    private bool _onlyChangedItems;
    private bool _onlyChangedLines;
    /// <summary>
    /// Built on demand by Stops and set back to null whenever the shown item or its rows change.
    /// </summary>
    private IReadOnlyList<ChangeStop>? _stops;
    /// <summary>
    /// The pane that _block was found in; None whenever _block is -1.
    /// </summary>
    private MergeSide _blockSide;
    private IReadOnlyList<bool>? _mergedLineStates;
    /// <summary>
    /// Set only by the constructor, when remembered paths were loaded and at least one was
    /// non-empty.
    /// </summary>
    private bool _restored;
    /// <summary>
    /// Zero-based indexes into Stops and into the shown item's blocks; -1 means none has been
    /// reached or chosen.
    /// </summary>
    private int _stop = -1;
    private int _block = -1;

    /// <summary>
    /// Receives the number of unresolved conflicts and returns whether to save anyway. The default
    /// declines, so a save with conflicts is abandoned unless the shell supplies its own prompt.
    /// </summary>
    public Func<int, bool> ConfirmPartialSave { get; set; } = _ => false;

    /// <summary>
    /// Receives the suggested file name and returns the chosen path or null. The default null makes
    /// Save stop with a no-target status.
    /// </summary>
    public Func<string, string?> ChooseSavePath { get; set; } = _ => null;

    /// <summary>
    /// Guards a compare that would throw away unsaved merge work. The default false keeps the work
    /// and cancels the compare.
    /// </summary>
    public Func<bool> ConfirmDiscard { get; set; } = () => false;
    /// <summary>
    /// True only while SetMergedText writes, so the MergedText setter can tell a programmatic
    /// update from a user edit.
    /// </summary>
    private bool _showing;
    /// <summary>
    /// Increased by each compare started and by each close request. A compare whose captured value
    /// no longer matches discards its result.
    /// </summary>
    private long _comparisonGeneration;
    private bool _unsaved;
    /// <summary>
    /// Counts merge changes, so Save can tell whether anything changed while it was writing.
    /// </summary>
    private long _mergeRevision;

    public ObservableCollection<MergeTreeNode> Nodes { get; } = new();

    public ObservableCollection<MergeActionRow> Actions { get; } = new();

    public ObservableCollection<string> InputWarnings { get; } = new();

    private string _file1Path = string.Empty;
    private string _basePath = string.Empty;
    private string _file2Path = string.Empty;
    private IReadOnlyList<DiffRow> _leftRows = Array.Empty<DiffRow>();
    private IReadOnlyList<DiffRow> _rightRows = Array.Empty<DiffRow>();
    private IReadOnlyList<ThreeWayRow> _rows = Array.Empty<ThreeWayRow>();
    private bool _hasSignature;
    /// <summary>
    /// Both caches key on NodeComparison by reference, so nodes from a new comparison never match
    /// entries from an old one; CompareAsync clears them anyway.
    /// </summary>
    private readonly Dictionary<NodeComparison, IReadOnlyList<DiffRow>> _displayRows = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<NodeComparison, SourceProjection> _sourceProjections = new(ReferenceEqualityComparer.Instance);
    private string _mergedText = string.Empty;

    /// <summary>
    /// Explicit paths win over remembered ones. The last-compare file is read only when all three
    /// arguments are null and the settings ask for it; among explicit arguments, a null one becomes
    /// an empty path.
    /// </summary>
    public ThreeWayMergeDocument(
        PrineVikSettings settings,
        string? file1 = null,
        string? baseFile = null,
        string? file2 = null,
        string? lastPathsFile = null)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;
        _onlyChangedItems = settings.General.ShowOnlyChangedItemsOnOpen;
        // A null or empty lastPathsFile keeps the default location in the profile folder.
        if (lastPathsFile is { Length: > 0 })
            LastPathsFile = lastPathsFile;

        Title = Strings.ThreeWay_Title;
        StatusText = Strings.ThreeWay_ChooseFiles;
        // Only the ancestor path is required; either descendant path may be empty when the command
        // runs.
        CompareCommand = new AsyncRelayCommand(CompareAsync, () => !IsBusy && BasePath.Length > 0);

        if (file1 is null && baseFile is null && file2 is null)
        {
            if (settings.General.LoadLastThreeWayCompare)
                _restored = LoadLastPaths();
            if (_restored)
            {
                // A remembered path whose container file no longer exists is named in the status,
                // but the paths are still kept.
                var missing = MissingPath();
                if (missing is not null)
                    StatusText = Format(Strings.ThreeWay_RememberedMissing, Path.GetFileName(missing));
            }
        }
        else
        {
            _file1Path = file1 ?? string.Empty;
            _basePath = baseFile ?? string.Empty;
            _file2Path = file2 ?? string.Empty;
        }

        // Refresh reuses the compare command, so a refresh passes through the same busy guard and
        // unsaved-work confirmation.
        Commands[PrineVikCommands.Refresh] = CompareCommand;
        Commands[PrineVikCommands.AutoMerge] = new RelayCommand(AutoMerge, () => !IsBusy && _session is not null);
        // The three take commands share CanTake and differ only in the side they pass; KeepBase
        // takes the ancestor's version.
        Commands[PrineVikCommands.TakeFromLeft] = new RelayCommand(() => Take(MergeSide.File1), CanTake);
        Commands[PrineVikCommands.TakeFromRight] = new RelayCommand(() => Take(MergeSide.File2), CanTake);
        Commands[PrineVikCommands.KeepBase] = new RelayCommand(() => Take(MergeSide.Base), CanTake);
        Commands[ApplicationCommands.Undo] = new RelayCommand(Undo, () => CanUndo);
        Commands[ApplicationCommands.Redo] = new RelayCommand(Redo, () => CanRedo);
        Commands[ApplicationCommands.Save] = new RelayCommand(Save, () => _session is not null);
        Commands[PrineVikCommands.OnlyChangedItems] =
            new RelayCommand(() => OnlyChangedItems = !OnlyChangedItems, () => _session is not null);
        Commands[PrineVikCommands.OnlyChangedLines] =
            new RelayCommand(() => OnlyChangedLines = !OnlyChangedLines);
        Commands[PrineVikCommands.ToggleSignatures] = new RelayCommand(() => ShowSignatures = !ShowSignatures);
        Commands[PrineVikCommands.FirstChange] = new RelayCommand(() => Step(Navigation.First), CanNavigate);
        Commands[PrineVikCommands.PreviousChange] = new RelayCommand(() => Step(Navigation.Previous), CanNavigate);
        Commands[PrineVikCommands.NextChange] = new RelayCommand(() => Step(Navigation.Next), CanNavigate);
        Commands[PrineVikCommands.LastChange] = new RelayCommand(() => Step(Navigation.Last), CanNavigate);
        Commands[PrineVikCommands.ToggleMinimap] = new RelayCommand(() => ShowMinimap = !ShowMinimap);
        // Setting the shares to null still marks them as decided, so equal widths are remembered
        // as a choice.
        Commands[PrineVikCommands.EqualColumnWidths] = new RelayCommand(() => ColumnShares = null);
        // Copy and Compare Current Line only raise events; the view listening to them does the
        // actual work.
        Commands[ApplicationCommands.Copy] = new RelayCommand(() => CopyRequested?.Invoke(this, EventArgs.Empty),
            () => _session is not null);
        Commands[PrineVikCommands.CompareCurrentLine] = new RelayCommand(
            () => CurrentLineRequested?.Invoke(this, EventArgs.Empty),
            () => _session is not null);

        OfferZoom();
    }

    public event EventHandler? RowsChanged;

    public event EventHandler? CopyRequested;

    public event EventHandler? CurrentLineRequested;

    public event EventHandler<DiffRow>? LineCompareRequested;

    public event EventHandler<ChangeStop>? MoveToRequested;

    public override string IconKey => "Icon.ThreeWayCompare";

    public override string HelpTopic => "three-way-compare";

    public AsyncRelayCommand CompareCommand { get; }

    /// <summary>When set, where Save writes without asking.</summary>
    public string? SaveAsPath { get; set; }

    public override bool HasUnsavedChanges => _unsaved;

    /// <summary>
    /// Each merge change bumps the revision as well as setting the flag. A Save that is writing can
    /// then see a later change and leave the flag set.
    /// </summary>
    private void MarkUnsaved()
    {
        _unsaved = true;
        _mergeRevision++;
    }

    /// <summary>The shell's Detect override, when one is in force.</summary>
    public DetectMode Detect { get; set; }

    public string File1Path => _file1Path;
    public string BasePath => _basePath;
    public string File2Path => _file2Path;
    public string File1Label => Format(Strings.ThreeWay_HeaderFile1, _file1Path);
    public string BaseLabel => Format(Strings.ThreeWay_HeaderBase, BasePath);
    public string File2Label => Format(Strings.ThreeWay_HeaderFile2, _file2Path);

    /// <summary>The three-file signatures over the navigated node: each file's signature of
    /// that node, and the ancestor's. Empty when neither comparison holds the node; a missing
    /// signature falls back to the node's name.</summary>
    public string File1Signature { get; private set; } = string.Empty;
    public string BaseSignature { get; private set; } = string.Empty;
    public string File2Signature { get; private set; } = string.Empty;

    public ThreeWayMergeSession? Session => _session;
    public IReadOnlyList<DiffRow> LeftRows => _leftRows;
    public IReadOnlyList<DiffRow> RightRows => _rightRows;
    public IReadOnlyList<ThreeWayRow> Rows => _rows;

    /// <summary>The row in <see cref="Rows"/> holding <paramref name="sideRow"/> of
    /// <paramref name="side"/>.</summary>
    public int RowIndexOf(MergeSide side, int sideRow)
    {
        for (var i = 0; i < _rows.Count; i++)
        {
            var row = side == MergeSide.File1 ? _rows[i].LeftIndex : _rows[i].RightIndex;
            if (row == sideRow)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Falls back to the plain-text tokenizer before any compare has produced a session.
    /// </summary>
    public ITokenizer Tokenizer => _session?.Comparison.Base.Tokenizer ?? PlainTextTokenizer.Instance;

    public MergeActionRow? Selected
    {
        get => _selected;
        // Selecting a row in the list shows its item, while setting null keeps the item already
        // shown. SyncSelection writes the field directly, so showing an item does not loop back
        // through this setter.
        set
        {
            if (!SetProperty(ref _selected, value))
                return;
            if (value is not null)
                Show(value.Key);
        }
    }

    /// <summary>The merged result of the shown item, one line per row. An edit here is kept as a
    /// hand edit of that item.</summary>
    public string MergedText
    {
        get => _mergedText;
        set
        {
            // While a compare runs, writes from the view are dropped so the text cannot change
            // under the comparison. SetMergedText still gets through because _showing is set.
            if (IsBusy && !_showing)
                return;
            if (!SetProperty(ref _mergedText, value ?? string.Empty))
                return;
            // Only a user edit reaches the session. A programmatic set, a missing session or no
            // shown item stops here, after the text itself has been stored.
            if (_showing || _session is null || _currentKey is null)
                return;
            // A container's text is assembled from its children, so it cannot be stored as one
            // item's edit.
            if (IsContainer(_currentKey))
                return;
            // The text is split on any line break and stored as the item's hand edit. After that
            // the list row, the line states and the command states are refreshed.
            _session.Edit(_currentKey, Lines(_mergedText));
            MarkUnsaved();
            RefreshRow(_currentKey);
            InvalidateMergedLineStates();
            Raise(nameof(MergedLineStates));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>Whether the tree drops the rows that agree on both sides.</summary>
    public bool OnlyChangedItems
    {
        get => _onlyChangedItems;
        set
        {
            if (!SetProperty(ref _onlyChangedItems, value))
                return;
            // The tree is rebuilt from scratch on each change; BuildTree then highlights the shown
            // item again.
            BuildTree();
        }
    }

    /// <summary>Whether the three sides show the changed lines alone, closing each unbroken run of
    /// agreement behind a marker. Shared by the three.</summary>
    public bool OnlyChangedLines
    {
        get => _onlyChangedLines;
        // Only stores the flag; the panes read it and collapse the unchanged runs themselves.
        set => SetProperty(ref _onlyChangedLines, value);
    }

    /// <summary>Whether the signatures band is wanted. The band is hidden either way when no file
    /// has a signature for the navigated node (the common case).</summary>
    public bool ShowSignatures
    {
        get => _showSignatures;
        set
        {
            if (SetProperty(ref _showSignatures, value))
                Raise(nameof(SignaturesVisible));
        }
    }
    private bool _showSignatures = true;

    /// <summary>Whether the band is drawn: asked for, and some file has a signature for the node.</summary>
    public bool SignaturesVisible => _showSignatures && _hasSignature;

    /// <summary>
    /// Looks the node up by key in both two-way comparisons. The File1 text comes from the left
    /// comparison's new side and the File2 text from the right's, while the ancestor prefers the
    /// left comparison's old side and falls back to the right's. Each missing signature falls back
    /// to the node name, then to the absent text, through ow. For example, a node found only on the
    /// right gives File1 the absent text, because both the left signature and the left name are
    /// null.
    /// </summary>
    private void ShowSignaturesOf(string? key)
    {
        var left = _session is null || key is null ? null : Find(_session.Comparison.LeftCompare.Root, key);
        var right = _session is null || key is null ? null : Find(_session.Comparison.RightCompare.Root, key);
        var inTree = left is not null || right is not null;
        File1Signature = inTree ? Format(Strings.ThreeWay_SignatureFile1, ow(left?.NewSignature, left?.New?.Name)) : string.Empty;
        BaseSignature = inTree
            ? Format(Strings.ThreeWay_SignatureBase, ow(left?.OldSignature ?? right?.OldSignature, left?.Old?.Name ?? right?.Old?.Name))
            : string.Empty;
        File2Signature = inTree ? Format(Strings.ThreeWay_SignatureFile2, ow(right?.NewSignature, right?.New?.Name)) : string.Empty;
        // Only real signatures count here. A name fallback never makes the band visible on its
        // own.
        _hasSignature = left?.OldSignature is not null || left?.NewSignature is not null
            || right?.OldSignature is not null || right?.NewSignature is not null;
        Raise(nameof(File1Signature));
        Raise(nameof(BaseSignature));
        Raise(nameof(File2Signature));
        Raise(nameof(SignaturesVisible));
    }

    /// <summary>Whether the overview strip is wanted.</summary>
    public bool ShowMinimap
    {
        get => _showMinimap;
        set => SetProperty(ref _showMinimap, value);
    }

    private bool _showMinimap = true;

    /// <summary>The three panes' widths as shares of their total, left to right and summing to one;
    /// the splitters rewrite them as they are dragged. <see langword="null"/> shows them at equal
    /// widths, as after Equal Column Widths.</summary>
    public IReadOnlyList<double>? ColumnShares
    {
        get => _columnShares;
        set
        {
            // Any assignment, null included, marks the shares as decided, even when SetProperty
            // finds the same reference and raises nothing.
            ColumnSharesKnown = true;
            SetProperty(ref _columnShares, value);
        }
    }

    private IReadOnlyList<double>? _columnShares;

    /// <summary>Whether <see cref="ColumnShares"/> has been decided at all, so an explicit equal
    /// widths is remembered rather than read as never having been chosen.</summary>
    internal bool ColumnSharesKnown { get; private set; }

    /// <summary>
    /// The old and new settings are compared before the Settings setter replaces the old ones. A
    /// refresh is considered only when a comparison exists or is running, and only when
    /// ChangesTheComparison reports a difference. With unsaved merge work the status only asks for
    /// a refresh; otherwise a compare is started through ExecuteOrQueueAsync. The merged line
    /// states are rebuilt in every case, because their diff options come from the settings.
    /// </summary>
    public override void ApplySettings(PrineVikSettings settings)
    {
        var refreshed = _session is not null || CompareCommand.IsRunning;
        var affected = refreshed && ChangesTheComparison(_settings, settings);
        Settings = settings;
        InvalidateMergedLineStates();
        Raise(nameof(MergedLineStates));
        if (!affected)
            return;
        if (_unsaved)
            StatusText = Strings.Compare_OptionsNeedRefresh;
        else
            _ = CompareCommand.ExecuteOrQueueAsync(null);
    }

    /// <summary>One-based position of the shown item among the changed items, zero before
    /// anything is chosen.</summary>
    public int CurrentItemOrdinal => _currentKey is null ? 0 : IndexOf(_currentKey) + 1;

    /// <summary>How many items hold a change.</summary>
    public int ChangedItemCount => _changed.Count;

    public int ChangeOrdinal => CurrentItemOrdinal;

    public int ChangeTotal => ChangedItemCount;

    /// <summary>
    /// Empty when nothing is changed, so no "0 of 0" is ever shown.
    /// </summary>
    public string ChangePosition => ChangeTotal <= 0
        ? string.Empty
        : string.Format(CultureInfo.CurrentCulture, Strings.Compare_ChangedItemOf, ChangeOrdinal, ChangeTotal);

    /// <summary>One-based position among the shown item's change stops, zero before any is
    /// reached.</summary>
    public int WithinItemOrdinal => _stop + 1;

    public int WithinItemTotal => Stops.Count;

    /// <summary>Every place a change starts in either side's pane, in ancestor order.</summary>
    public IReadOnlyList<ChangeStop> Stops => _stops ?? (_stops = BuildStops());

    /// <summary>
    /// A stop is the first row of each run of changed rows in a pane, so adjacent changed rows form
    /// a single stop. Both panes are collected and then sorted by Order. For example, left kinds
    /// Unchanged, Changed, Changed, Unchanged, Changed give stops at rows 1 and 4.
    /// </summary>
    private IReadOnlyList<ChangeStop> BuildStops()
    {
        var stops = new List<ChangeStop>();
        void Collect(IReadOnlyList<DiffRow> rows, MergeSide side)
        {
            var inChange = false;
            for (var i = 0; i < rows.Count; i++)
            {
                var changed = rows[i].Kind != LineChangeKind.Unchanged;
                if (changed && !inChange)
                    stops.Add(new ChangeStop(side, i, BaseLineAt(rows, i)));
                inChange = changed;
            }
        }

        Collect(_leftRows, MergeSide.File1);
        Collect(_rightRows, MergeSide.File2);
        var all = new List<ChangeStop>();
        all.AddRange(stops.OrderBy(Order));
        return all.AsReadOnly();
    }

    /// <summary>The last ancestor line at or before a row, for ordering stops by where they lie in
    /// the ancestor rather than by which pane they are drawn in.</summary>
    private static int BaseLineAt(IReadOnlyList<DiffRow> rows, int rowIndex)
    {
        // Scans from the first row, so the cost grows with rowIndex. Rows before any ancestor
        // line, such as an insertion at the very top, give 0. For example, OldLine values null, 3,
        // null at rows 0 to 2 give 3 for row 2 and 0 for row 0.
        var at = 0;
        for (var i = 0; i <= rowIndex && i < rows.Count; i++)
            if (rows[i].OldLine is { } line)
                at = line;
        return at;
    }

    /// <summary>
    /// Sort key: ancestor line first, then File1 before File2 at the same line, then the row within
    /// the pane. The tuple compares element by element, and PointAt relies on the same ordering.
    /// </summary>
    private static (int, int, int) Order(ChangeStop stop) =>
        (stop.BaseLine, stop.Side == MergeSide.File1 ? 0 : 1, stop.RowIndex);

    /// <summary>The pane and row last pointed at.</summary>
    public (MergeSide Side, int Row)? Pointed { get; private set; }

    public override bool RequestClose()
    {
        // Moving the generation on makes a compare still in flight discard its result once it
        // finishes.
        _comparisonGeneration++;
        return base.RequestClose();
    }

    /// <summary>
    /// Steps run in order: busy guard, base check, discard confirmation, a new generation, then
    /// parse and compare on a worker thread. Settings and Detect are read on the UI thread before
    /// Task.Run, so the worker only sees captured values.
    /// </summary>
    public async Task CompareAsync()
    {
        // A compare already running is not started a second time.
        if (IsBusy)
            return;
        if (BasePath.Length == 0)
        {
            StatusText = Strings.ThreeWay_NeedsBase;
            return;
        }

        // Declining leaves the previous session and its merge work in place untouched.
        if (_unsaved && !ConfirmDiscard())
        {
            StatusText = Strings.Compare_RefreshKeptTheMerge;
            return;
        }

        var generation = ++_comparisonGeneration;
        IsBusy = true;
        // IsBusy just changed, and the read-only state depends on it.
        Raise(nameof(IsMergedTextReadOnly));
        StatusText = Strings.ThreeWay_Comparing;

        var file1 = Target(File1Path);
        var file2Base = Target(BasePath);
        var file2 = Target(File2Path);
        var parse = ParseOptions.FromSettings(_settings);
        var detect = Detect;
        var options = new Core.Compare.CompareOptions
        {
            Diff = DiffOptions.FromSettings(_settings),
            SyncModifiedFunctionNames = _settings.PowerBuilder.SyncModifiedFunctionNames
        };
        try
        {
            // Parsing of all three inputs runs inside Task.Run as well. ConfigureAwait(true)
            // resumes on the captured context, so the collections and properties below are updated
            // there.
            var comparison = await Task.Run(() => ThreeWayComparer.Compare(
                file1.Parse(parse, detect), file2Base.Parse(parse, detect), file2.Parse(parse, detect),
                options)).ConfigureAwait(true);
            // A close request moved the generation on while the compare ran. The result is dropped
            // without touching any state, and finally still clears IsBusy.
            if (generation != _comparisonGeneration)
                return;

            // A fresh session starts clean: the unsaved flag, both per-node caches and the earlier
            // input warnings are all reset.
            _session = new ThreeWayMergeSession(comparison);
            _unsaved = false;
            _displayRows.Clear();
            _sourceProjections.Clear();
            InputWarnings.Clear();
            Title = comparison.Base.ObjectName ?? Path.GetFileName(BasePath);
            // The actions must exist before the tree and before navigation, because Step and
            // CanNavigate count _changed.
            BuildActions();
            Raise(nameof(IsComplete));
            Raise(nameof(Guidance));
            BuildTree();
            // Paths are remembered only after a successful compare.
            SaveLastPaths();

            Raise(nameof(Tokenizer));
            // The key is cleared first so that StepAction starts from -1. Otherwise an old key at
            // index 0 would make First read as already shown, and Show would not run for the new
            // session.
            _currentKey = null;
            _stops = null;
            // With changes, navigation lands on the first stop of the first changed item. With
            // none, the first action is shown, or nothing when the comparison has no actions.
            if (_changed.Count > 0)
                Step(Navigation.First);
            else
                Show(comparison.Actions.Count > 0 ? comparison.Actions[0].Key : null);
            var conflicts = comparison.Conflicts.Count();
            StatusText = conflicts > 0
                ? Format(Strings.ThreeWay_Summary,
                    Strings.Counted(_changed.Count, Strings.Count_Actions_One, Strings.Count_Actions),
                    Strings.Counted(conflicts, Strings.Count_Conflicts_One, Strings.Count_Conflicts))
                : Format(Strings.ThreeWay_SummaryClean,
                    Strings.Counted(_changed.Count, Strings.Count_Actions_One, Strings.Count_Actions));
            // Comparison diagnostics are appended to the status, and input diagnostics become
            // warnings labelled with the side they concern.
            foreach (var diagnostic in comparison.Diagnostics)
                StatusText += "  (" + diagnostic + ")";
            foreach (var diagnostic in comparison.InputDiagnostics)
                InputWarnings.Add(Format(Strings.Compare_InputWarning, SideLabel(diagnostic.Side), diagnostic.Message));
        }
        catch (Exception exception) when (exception is MergeException or IOException
            or UnauthorizedAccessException or PblException)
        {
            if (generation != _comparisonGeneration)
                return;
            // A failed compare leaves an empty document: no session, lists and tree cleared,
            // nothing shown. Only the listed exception types are handled this way; anything else
            // propagates after finally.
            _session = null;
            _changed.Clear();
            Actions.Clear();
            Nodes.Clear();
            InputWarnings.Clear();
            _unsaved = false;
            Show(null);
            StatusText = Format(Strings.ThreeWay_CompareFailed, exception.Message);
        }
        finally
        {
            // Runs on every path, including a result dropped for an old generation, so IsBusy
            // never stays set.
            IsBusy = false;
            Raise(nameof(IsMergedTextReadOnly));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>The localised name of one side of the three, as it is called in the input warnings.</summary>
    private static string SideLabel(string side) => side switch
    {
        "file1" => Strings.ThreeWay_LabelFile1,
        "base" => Strings.ThreeWay_LabelBase,
        _ => Strings.ThreeWay_LabelFile2
    };

    /// <summary>
    /// InputAddress splits the path into a container file and an optional entry inside it.
    /// </summary>
    private static CompareTarget Target(string path)
    {
        var address = InputAddress.Parse(path);
        return new CompareTarget(address.ContainerPath, address.EntryName);
    }

    private void BuildActions()
    {
        _changed.Clear();
        Actions.Clear();
        if (_session is null)
            return;
        foreach (var action in _session.Comparison.Changed)
        {
            // Each row gets Decide as its take callback and a can-execute that follows IsBusy.
            var row = new MergeActionRow(_session, action, Decide, () => !IsBusy);
            _changed.Add(row);
            Actions.Add(row);
        }
    }

    /// <summary>
    /// A leaf item shows its merged lines joined with the platform newline. The root container
    /// shows a forced partial save of the whole result with trailing CR and LF removed; a nested
    /// container shows its descendants' lines.
    /// </summary>
    private string ShownText(string key)
    {
        if (_session is null)
            return string.Empty;
        if (!IsContainer(key))
            return string.Join(Environment.NewLine, _session.MergedLines(key));

        // The root container shows the whole merged result; a nested one shows its child blocks only.
        return _session[key].ParentKey is null
            ? (_session.Save(forcePartial: true).Text ?? string.Empty).TrimEnd('\r', '\n')
            : ContainerChildOnlyText(key);
    }

    /// <summary>The merged lines of every descendant of a container, in order.</summary>
    private string ContainerChildOnlyText(string key)
    {
        // One forward pass collects the descendants: an action is included when its parent key is
        // already in the set, and its own key then joins the set. Grandchildren are found only
        // when each parent is listed before its children. The container's own lines are not
        // included.
        var childKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { key };
        var lines = new List<string>();
        foreach (var action in _session!.Actions)
        {
            if (action.ParentKey is null || !childKeys.Contains(action.ParentKey))
                continue;
            childKeys.Add(action.Key);
            lines.AddRange(_session.MergedLines(action.Key));
        }

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Each node attaches to an already-built parent found by key. An action whose parent is not in
    /// the map attaches to the first root instead, and the first such action becomes that root, so
    /// at most one node ever enters Nodes.
    /// </summary>
    private void BuildTree()
    {
        Nodes.Clear();
        _highlighted = null;
        if (_session is null)
            return;
        var byKey = new Dictionary<string, MergeTreeNode>(StringComparer.OrdinalIgnoreCase);
        MergeTreeNode? root = null;
        var changed = _onlyChangedItems ? Changed(_session.Actions) : null;
        foreach (var action in _session.Actions)
        {
            if (changed is not null && !changed.Contains(action.Key))
                continue;
            var node = new MergeTreeNode(action);
            // Watching each node's PropertyChanged lets a selection in the tree show its item.
            node.PropertyChanged += OnNodeChanged;
            byKey[action.Key] = node;
            if (action.ParentKey is not null && byKey.TryGetValue(action.ParentKey, out var parent))
                parent.Add(node);
            else if (root is null)
                root = node;
            else
                root.Add(node);
        }

        if (root is null)
            return;
        // The root and its first level open expanded; deeper levels keep their default state.
        root.IsExpanded = true;
        foreach (var child in root.Children)
            child.IsExpanded = true;
        Nodes.Add(root);

        // Selection cannot survive a rebuild of the tree, so present it again.
        if (_currentKey is not null)
            Highlight(_currentKey);
    }

    /// <summary>The keys worth a node once only the changed items are wanted: every root, every
    /// changed item and every ancestor of one. Null when no item is changed, which leaves the tree
    /// whole.</summary>
    private static HashSet<string>? Changed(IReadOnlyList<MergeAction> actions)
    {
        // Roots are always kept. For each changed action, the walk climbs parent links adding
        // keys, and stops when a key was already in the set (its ancestors came with it) or when a
        // parent key is not found. Duplicate keys keep the first action for the parent lookup. For
        // example, a changed C under B under root A adds C and B, then stops at A, which is
        // already kept.
        if (actions.All(action => action.Kind == MergeActionKind.Unchanged))
            return null;
        var byKey = new Dictionary<string, MergeAction>(StringComparer.OrdinalIgnoreCase);
        foreach (var action in actions)
            byKey.TryAdd(action.Key, action);
        var keep = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var action in actions)
        {
            if (action.ParentKey is null)
                keep.Add(action.Key);
            if (action.Kind == MergeActionKind.Unchanged)
                continue;
            // The loop's work happens in its condition and step; the body is empty on purpose.
            for (MergeAction? at = action; at is not null && keep.Add(at.Key);
                 at = at.ParentKey is not null && byKey.TryGetValue(at.ParentKey, out var parent) ? parent : null)
            {
            }
        }

        return keep;
    }

    private void OnNodeChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a node becoming selected matters. Re-selecting the shown item, including
        // Highlight's own selection of it, does not call Show again, which keeps Show from
        // re-entering itself.
        if (e.PropertyName != nameof(MergeTreeNode.IsSelected) || sender is not MergeTreeNode { IsSelected: true } node)
            return;
        if (string.Equals(node.Key, _currentKey, StringComparison.OrdinalIgnoreCase))
            return;
        Show(node.Key);
    }

    public void Show(string? key)
    {
        // All per-item state resets first: the stops, the stop and block indexes and the pointed
        // position, so nothing from the previous item carries over.
        _currentKey = key;
        _stops = null;
        _stop = -1;
        _block = -1;
        _blockSide = MergeSide.None;
        Pointed = null;
        if (_session is null || key is null)
        {
            _leftRows = Array.Empty<DiffRow>();
            _rightRows = Array.Empty<DiffRow>();
            _rows = Array.Empty<ThreeWayRow>();
            _leftMapsToNodeDiff = false;
            _rightMapsToNodeDiff = false;
            SetMergedText(string.Empty);
        }
        else
        {
            var comparison = _session.Comparison;
            // Each pane's rows come from the node found by key in that side's two-way comparison.
            // An item missing from one side leaves that pane empty, and the two panes are then
            // aligned into Rows.
            _leftRows = RowsFor(comparison.LeftCompare, Find(comparison.LeftCompare.Root, key), out _leftMapsToNodeDiff);
            _rightRows = RowsFor(comparison.RightCompare, Find(comparison.RightCompare.Root, key), out _rightMapsToNodeDiff);
            _rows = ThreeWayAlignment.Align(_leftRows, _rightRows);
            // SetMergedText is used so that loading the item's text does not count as a hand edit.
            SetMergedText(ShownText(key));
            var action = _session[key];
            StatusText = action.Name + ": " + action.Description;
        }

        InvalidateMergedLineStates();
        ShowSignaturesOf(_session is null ? null : key);
        Raise(nameof(LeftRows));
        Raise(nameof(RightRows));
        Raise(nameof(Rows));
        Raise(nameof(CurrentItemOrdinal));
        Raise(nameof(ChangePosition));
        Raise(nameof(WithinItemOrdinal));
        Raise(nameof(WithinItemTotal));
        Raise(nameof(MergeTarget));
        Raise(nameof(MergedLineStates));
        Raise(nameof(IsMergedTextReadOnly));
        // Selection is synced before RowsChanged fires, so listeners see the list and the tree
        // already pointing at the shown item.
        SyncSelection(key);
        RowsChanged?.Invoke(this, EventArgs.Empty);
        CommandManager.InvalidateRequerySuggested();
    }

    private static NodeComparison? Find(NodeComparison root, string key) =>
        root.DescendantsAndSelf().FirstOrDefault(n => string.Equals(n.Key, key, StringComparison.OrdinalIgnoreCase));

    /// <summary>A node is shown through its source projection; both the projection and its line
    /// diff are cached per node until the settings change.</summary>
    private IReadOnlyList<DiffRow> RowsFor(DocumentComparison comparison, NodeComparison? node, out bool mapsToNodeDiff)
    {
        if (node is null)
        {
            mapsToNodeDiff = false;
            return Array.Empty<DiffRow>();
        }

        // The projection is looked up or built first, so mapsToNodeDiff is set even when the rows
        // come from the cache. The line diff uses the current Tokenizer, which is the session base
        // document's tokenizer.
        if (!_sourceProjections.TryGetValue(node, out var projection))
        {
            projection = SourceProjector.Project(comparison, node);
            _sourceProjections[node] = projection;
        }

        mapsToNodeDiff = projection.MapsToNodeDiff;
        if (_displayRows.TryGetValue(node, out var rows))
            return rows;
        var diff = LineDiffEngine.Diff(projection.OldLines, projection.NewLines, Tokenizer,
            DiffOptions.FromSettings(_settings));
        rows = diff.Rows;
        _displayRows[node] = rows;
        return rows;
    }

    /// <summary>Sets the merged text without it counting as a hand edit.</summary>
    private void SetMergedText(string text)
    {
        // The flag is reset in finally, so an exception from a PropertyChanged handler cannot
        // leave later edits ignored for good.
        _showing = true;
        try
        {
            SetProperty(ref _mergedText, text, nameof(MergedText));
        }
        finally
        {
            _showing = false;
        }
    }

    private void SyncSelection(string? key)
    {
        // Writes the Selected field through SetProperty with an explicit name, bypassing the
        // setter so Show is not entered again. An item that is not in the changed list leaves the
        // previous Selected as it was.
        var row = key is null ? null : _changed.Find(r => string.Equals(r.Key, key, StringComparison.OrdinalIgnoreCase));
        if (row is not null)
            SetProperty(ref _selected, row, nameof(Selected));
        if (key is not null)
            Highlight(key);
    }

    private void Highlight(string key)
    {
        // Only the first root holding the key is used. The previous highlight is deselected before
        // the new node is revealed and selected, and a key not found in the tree changes nothing.
        foreach (var root in Nodes)
        {
            var node = root.Find(key);
            if (node is null)
                continue;
            if (_highlighted is not null && !ReferenceEquals(_highlighted, node))
                _highlighted.IsSelected = false;
            node.Reveal();
            node.IsSelected = true;
            _highlighted = node;
            return;
        }
    }

    private bool CanNavigate() => _changed.Count > 0;

    /// <summary>Moves between change stops, crossing into the next or previous changed item at
    /// either end.</summary>
    public void Step(Navigation direction)
    {
        if (_changed.Count == 0)
            return;
        switch (direction)
        {
            case Navigation.First:
                StepAction(Navigation.First);
                LandOn(0);
                break;
            case Navigation.Last:
                StepAction(Navigation.Last);
                LandOn(Stops.Count - 1);
                break;
            case Navigation.Next:
                if (_stop + 1 < Stops.Count)
                    LandOn(_stop + 1);
                else if (StepAction(Navigation.Next))
                    LandOn(0);
                break;
            default:
                if (_stop > 0)
                    LandOn(_stop - 1);
                else if (StepAction(Navigation.Previous))
                    LandOn(Stops.Count - 1);
                break;
        }
    }

    /// <summary>Moves between the items that hold a change; false when there is none in that
    /// direction. Re-choosing the shown item leaves it as it is.</summary>
    public bool StepAction(Navigation direction)
    {
        if (_changed.Count == 0)
            return false;
        // With no shown item, current is -1, so Next gives 0 and Previous gives -2, which fails. A
        // shown item outside the changed list also reads as -1.
        var current = _currentKey is null ? -1 : IndexOf(_currentKey);
        var index = direction switch
        {
            Navigation.First => 0,
            Navigation.Last => _changed.Count - 1,
            Navigation.Next => current + 1,
            _ => current - 1
        };
        if (index < 0 || index >= _changed.Count)
            return false;
        if (index == current)
            return true;
        Show(_changed[index].Key);
        return true;
    }

    /// <summary>Moves to a stop and asks the view to scroll there.</summary>
    private void LandOn(int index)
    {
        // An item with no stops reports zero within it and asks the view for no scroll.
        if (Stops.Count == 0)
        {
            _stop = -1;
            RaiseWithinItem();
            return;
        }

        // PointAt recomputes _stop from the stop's own sort key. Because Stops is sorted by that
        // key, it arrives at the same index.
        _stop = Math.Clamp(index, 0, Stops.Count - 1);
        var stop = Stops[_stop];
        PointAt(stop.Side, stop.RowIndex);
        MoveToRequested?.Invoke(this, stop);
    }

    /// <summary>Records where a pane was pointed at, the stop at or before it, and the block it
    /// falls in.</summary>
    public void PointAt(MergeSide side, int rowIndex)
    {
        // The pointed row is turned into the same key that Stops is sorted by, and _stop becomes
        // the last stop at or before it, or -1 when the row lies before every stop. For example,
        // with stops keyed (3,0,2) and (7,1,5), pointing at File2 row 4 whose ancestor line is 5
        // gives (5,1,4), so _stop is 0.
        Pointed = (side, rowIndex);
        var position = Order(new ChangeStop(side, rowIndex, BaseLineAt(PaneRows(side), rowIndex)));
        _stop = -1;
        for (var i = 0; i < Stops.Count && Order(Stops[i]).CompareTo(position) <= 0; i++)
            _stop = i;

        // A block is looked up only when the pane's rows map to the node diff; otherwise _block
        // stays -1 and the menu targets the whole item.
        var paneMapsToNodeDiff = side == MergeSide.File1 ? _leftMapsToNodeDiff : _rightMapsToNodeDiff;
        var block = _session is null || _currentKey is null || !paneMapsToNodeDiff
            ? -1
            : _session.BlockAtRow(_currentKey, side, rowIndex);
        _block = block;
        _blockSide = block >= 0 ? side : MergeSide.None;
        RaiseWithinItem();
        Raise(nameof(MergeTarget));
        Raise(nameof(CurrentBlock));
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>Raises the within-item figures for anything bound to them. Neither is backed by a
    /// field, so <c>SetProperty</c> cannot see them change and would raise nothing.</summary>
    private void RaiseWithinItem()
    {
        Raise(nameof(WithinItemOrdinal));
        Raise(nameof(WithinItemTotal));
    }

    /// <summary>
    /// Any side other than File1 reads the right pane.
    /// </summary>
    private IReadOnlyList<DiffRow> PaneRows(MergeSide side) => side == MergeSide.File1 ? _leftRows : _rightRows;

    private int IndexOf(string key) =>
        _changed.FindIndex(r => string.Equals(r.Key, key, StringComparison.OrdinalIgnoreCase));

    /// <summary>Splits text on any line break.</summary>
    private static string[] Lines(string text) => text.Split(["\r\n", "\n", "\r"], StringSplitOptions.None);

    private static string Format(string format, params object[] arguments) =>
        string.Format(CultureInfo.CurrentCulture, format, arguments);

    private bool CanTake() => !IsBusy && _session is not null && _currentKey is not null;

    /// <summary>The block the menu targeted, zero-based; <c>-1</c> when the whole item was targeted.</summary>
    public int CurrentBlock => _block;

    /// <summary>What a menu entry is about to merge, so it never comes as a surprise.</summary>
    public string MergeTarget
    {
        // A container is named as a container, an item with no chosen block as a whole item, and
        // otherwise the text gives the block's one-based number out of that pane's blocks. For
        // example, _block 1 in File2 with four blocks reads as block 2 of 4 in File2.
        get
        {
            if (_session is null || _currentKey is null)
                return Strings.Compare_MergeNothingSelected;
            var name = _session[_currentKey].Name;
            if (IsContainer(_currentKey))
                return Format(Strings.ThreeWay_MergeTargetContainer, name);
            if (_block < 0)
                return Format(Strings.Compare_MergeTargetItem, name);
            var total = _session.BlocksOf(_currentKey, _blockSide).Count;
            var pane = _blockSide == MergeSide.File1 ? Strings.ThreeWay_LabelFile1 : Strings.ThreeWay_LabelFile2;
            return Format(Strings.ThreeWay_MergeTargetBlock, name, _block + 1, total, pane);
        }
    }

    public bool IsMergedTextReadOnly => IsBusy || (_session is not null && _currentKey is not null && IsContainer(_currentKey));

    /// <summary>
    /// An item counts as a container only when it has no lines on any of the three sides and some
    /// action names it as its parent; an empty leaf stays editable. Each call scans every action.
    /// </summary>
    private bool IsContainer(string key)
    {
        if (_session is null)
            return false;
        var action = _session[key];
        return action.BaseLines.Count == 0 && action.File1Lines.Count == 0 && action.File2Lines.Count == 0
            && _session.Actions.Any(a => string.Equals(a.ParentKey, key, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Resolves what the session can decide by itself and reports what is left over.</summary>
    public void AutoMerge()
    {
        if (IsBusy || _session is null)
            return;
        // Only a positive count marks the document unsaved. Every list row is refreshed and the
        // shown item shown again, so its text and stops pick up the session's decisions.
        var resolved = _session.AutoMerge();
        if (resolved > 0)
            MarkUnsaved();
        foreach (var row in _changed)
            row.Refresh();
        if (_currentKey is not null)
            Show(_currentKey);
        var conflicts = _session.UnresolvedConflicts.Count();
        StatusText = conflicts > 0
            ? Format(Strings.ThreeWay_AutoMerged,
                Strings.Counted(resolved, Strings.Count_Actions_One, Strings.Count_Actions),
                Strings.Counted(conflicts, Strings.Count_Conflicts_One, Strings.Count_Conflicts))
            : Format(Strings.ThreeWay_AutoMergedClean, Strings.Counted(resolved, Strings.Count_Actions_One, Strings.Count_Actions));
        Raise(nameof(IsComplete));
        Raise(nameof(Guidance));
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>Whether the shown item has a mark to step back to.</summary>
    public bool CanUndo => !IsBusy && _session is not null && _currentKey is not null && _session.CanUndo(_currentKey);

    /// <summary>Whether the shown item has an undone mark to step forward to.</summary>
    public bool CanRedo => !IsBusy && _session is not null && _currentKey is not null && _session.CanRedo(_currentKey);

    /// <summary>Steps the shown item back one mark of its own history.</summary>
    public void Undo()
    {
        // Undo and redo act on the shown item's own history in the session. A false result from
        // the session changes nothing here.
        if (!CanUndo)
            return;
        if (_session!.Undo(_currentKey!))
            AfterMergeChange();
    }

    public void Redo()
    {
        if (!CanRedo)
            return;
        if (_session!.Redo(_currentKey!))
            AfterMergeChange();
    }

    /// <summary>
    /// The shared tail of Take, Undo and Redo. It reloads the merged text without counting it as a
    /// hand edit, refreshes the list row, and shows the remaining work in the status. The side
    /// panes are left alone, since they are built from the comparison rather than from the merge
    /// choices.
    /// </summary>
    private void AfterMergeChange()
    {
        MarkUnsaved();
        if (_session is null || _currentKey is null)
            return;
        SetMergedText(ShownText(_currentKey));
        RefreshRow(_currentKey);
        InvalidateMergedLineStates();
        StatusText = Progress();
        Raise(nameof(MergedLineStates));
        Raise(nameof(MergeTarget));
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Which lines of the shown item's merged result differ from its ancestor, one flag per result
    /// line. Kept apart from <see cref="Rows"/>, which answers the two-way question of what each
    /// side adds.
    /// </summary>
    public IReadOnlyList<bool> MergedLineStates => _mergedLineStates ??= BuildMergedLineStates();

    private void InvalidateMergedLineStates() => _mergedLineStates = null;

    private IReadOnlyList<bool> BuildMergedLineStates()
    {
        // Diffs the item's ancestor lines against its merged lines without a tokenizer and flags
        // each merged line whose row is not Unchanged. The diff's line numbers are one-based; rows
        // with no new line number or an out-of-range one flag nothing.
        if (_session is null || _currentKey is null || IsContainer(_currentKey))
            return Array.Empty<bool>();
        var merged = _session.MergedLines(_currentKey);
        var states = new bool[merged.Count];
        var options = DiffOptions.FromSettings(_settings);
        foreach (var row in LineDiffEngine.Diff(_session[_currentKey].BaseLines, merged, tokenizer: null, options).Rows)
            if (row.NewLine is { } line && line >= 1 && line <= states.Length)
                states[line - 1] = row.Kind != LineChangeKind.Unchanged;
        return states;
    }

    /// <summary>
    /// Hands a pane's current line on as a line-compare target. Nothing opens here; whoever
    /// listens decides what to do with it.
    /// </summary>
    public void SendCurrentLine(DiffRow? row)
    {
        // A missing row is reported in the status, while a row with no text on either side is
        // ignored silently.
        if (row is null)
        {
            StatusText = Strings.Compare_NoCurrentLine;
            return;
        }

        if (row.OldText.Length == 0 && row.NewText.Length == 0)
            return;
        LineCompareRequested?.Invoke(this, row);
    }

    /// <summary>
    /// The completeness and guidance figures are raised with the row, because a change to one item
    /// can alter both.
    /// </summary>
    private void RefreshRow(string key)
    {
        _changed.Find(r => string.Equals(r.Key, key, StringComparison.OrdinalIgnoreCase))?.Refresh();
        Raise(nameof(IsComplete));
        Raise(nameof(Guidance));
    }

    /// <summary>Resolves an item one way as a whole, as chosen from the list of changes.</summary>
    public void Decide(string key, MergeSide side)
    {
        if (IsBusy || _session is null)
            return;
        // A decision from the list takes the whole item, not a block.
        var row = _changed.Find(r => string.Equals(r.Key, key, StringComparison.OrdinalIgnoreCase));
        if (row is null)
            return;
        if (!ReferenceEquals(Selected, row))
            Selected = row;
        _block = -1;
        _blockSide = MergeSide.None;
        Take(side);
    }

    /// <summary>Takes one side for the shown item: with a block of that side chosen, only that
    /// block changes; otherwise the whole item does. A take the session refuses is reported
    /// rather than raised.</summary>
    public void Take(MergeSide side)
    {
        // The three before-states are read ahead of the take so ReportReplacement can compare them
        // with the after-states.
        if (IsBusy || _session is null || _currentKey is null)
            return;
        var key = _currentKey;
        // A block take needs a chosen block in the same pane as the requested side; Base, or the
        // other pane, takes the whole item.
        var wasBlock = _block >= 0 && side == _blockSide;
        var wasEdited = _session.IsHandEdited(key);
        var wasResolved = _session.ResolutionOf(key) != MergeSide.None;
        var hadBlocks = _session.ChosenBlocks(key).Count > 0;
        try
        {
            if (wasBlock)
                _session.TakeBlock(key, side, _block);
            else
                _session.Take(key, side);
        }
        catch (MergeException)
        {
            // A refused take returns before AfterMergeChange, so the unsaved flag and the merged
            // text stay as they were.
            StatusText = Format(Strings.ThreeWay_MergeRefused, _session[key].Name);
            return;
        }

        AfterMergeChange();
        ReportReplacement(key, wasBlock, wasEdited, wasResolved, hadBlocks);
    }

    /// <summary>
    /// Says when a take set a choice down rather than adding to it: a hand edit set aside, an item
    /// taken whole given up for a block, or blocks given up for the whole item. Quiet when nothing
    /// was set down.
    /// </summary>
    private void ReportReplacement(string key, bool block, bool wasEdited, bool wasResolved, bool hadBlocks)
    {
        // Only the first matching case is reported, checked in the order hand edit, whole item,
        // blocks. When none applies, the progress status set by AfterMergeChange stays.
        if (_session is null)
            return;
        var name = _session[key].Name;
        if (wasEdited && !_session.IsHandEdited(key))
            StatusText = Format(Strings.Compare_MergeReplacedEdit, name);
        else if (block && wasResolved && _session.ResolutionOf(key) == MergeSide.None)
            StatusText = Format(Strings.ThreeWay_MergeReplacedItem, name);
        else if (!block && hadBlocks && _session.ChosenBlocks(key).Count == 0)
            StatusText = Format(Strings.ThreeWay_MergeReplacedBlocks, name);
    }

    private string Progress()
    {
        if (_session is null)
            return string.Empty;
        // Pending items are counted first; none left gives the all-resolved text.
        var pending = _session.Pending.Count();
        if (pending == 0)
            return Strings.ThreeWay_AllResolved;
        return Format(Strings.ThreeWay_Remaining,
            Strings.Counted(pending, Strings.Count_Actions_One, Strings.Count_Actions),
            Strings.Counted(_session.UnresolvedConflicts.Count(), Strings.Count_Conflicts_One, Strings.Count_Conflicts));
    }

    /// <summary>Whether a session exists and nothing in it is left pending.</summary>
    public bool IsComplete => _session is not null && !_session.Pending.Any();

    public string Guidance
    {
        get
        {
            if (_session is null)
                return string.Empty;

            // Pending items that are not unresolved conflicts count as changes resolved
            // automatically. For example, 5 pending with 2 unresolved conflicts reads as 3 changes
            // and 2 conflicts, followed by the save hint.
            var conflicts = _session.UnresolvedConflicts.Count();
            var autoResolved = _session.Pending.Count() - conflicts;
            if (autoResolved == 0 && conflicts == 0)
                return Strings.ThreeWay_AllResolved;

            var parts = new List<string>();
            if (autoResolved > 0)
                parts.Add(Format(Strings.ThreeWay_GuideAuto,
                    Strings.Counted(autoResolved, Strings.Count_Changes_One, Strings.Count_Changes)));
            if (conflicts > 0)
                parts.Add(Format(Strings.ThreeWay_GuideConflicts,
                    Strings.Counted(conflicts, Strings.Count_Conflicts_One, Strings.Count_Conflicts)));
            parts.Add(Strings.ThreeWay_GuideSave);
            return string.Join(' ', parts);
        }
    }

    /// <summary>
    /// The toolbar's single Save: confirms a save that leaves conflicts unresolved, asks where to
    /// write unless <see cref="SaveAsPath"/> is set, and writes the merged result.
    /// </summary>
    public void Save()
    {
        if (_session is null)
        {
            StatusText = Strings.ThreeWay_SaveNeedsCompare;
            return;
        }

        // The conflicts approved here are remembered by key. If the save later finds a different
        // session, or a conflict outside this set, the user is asked again.
        var started = _session;
        var approvedConflicts = _session.UnresolvedConflicts.Select(action => action.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (approvedConflicts.Count > 0)
        {
            var unresolved = approvedConflicts.Count;
            if (!ConfirmPartialSave(unresolved))
            {
                StatusText = Format(Strings.ThreeWay_SaveAbandoned,
                    Strings.Counted(unresolved, Strings.Count_Conflicts_One, Strings.Count_Conflicts));
                return;
            }
        }

        // SaveAsPath skips the dialog entirely.
        var path = SaveAsPath ?? ChooseSavePath(SuggestedFileName);
        if (path is null)
        {
            StatusText = Strings.ThreeWay_SaveNoTarget;
            return;
        }

        // The session is read again after the dialog and checked for null before saving.
        var session = _session;
        if (session is null)
            return;
        // An unforced save comes first; when it gives no output, the save is repeated with
        // forcePartial set, after any second confirmation.
        var result = session.Save(forcePartial: false);
        if (!result.HasOutput)
        {
            var saveReplacementChanged = !ReferenceEquals(session, started)
                || result.UnresolvedConflicts.Any(action => !approvedConflicts.Contains(action.Key));
            if (saveReplacementChanged)
            {
                var unresolved = result.UnresolvedConflicts.Count;
                if (!ConfirmPartialSave(unresolved))
                {
                    StatusText = Format(Strings.ThreeWay_SaveAbandoned,
                        Strings.Counted(unresolved, Strings.Count_Conflicts_One, Strings.Count_Conflicts));
                    return;
                }
            }

            session = _session;
            if (session is null)
                return;
            result = session.Save(forcePartial: true);
        }

        // The revision is captured before writing. The unsaved flag clears only when the same
        // session is current and no merge change happened during the write.
        var revision = _mergeRevision;
        try
        {
            // The merged result is written atomically to the chosen path. A destination rejected
            // by the output guard gets its own message, and I/O and access failures are reported
            // with their text.
            OutputGuard.WriteAllBytesAtomic(path, result.ToBytes());
            if (ReferenceEquals(_session, session) && _mergeRevision == revision)
                _unsaved = false;
            StatusText = result.Warnings.Count > 0
                ? Format(Strings.ThreeWay_SavedWithWarnings, path, Strings.Counted(result.Warnings.Count, Strings.Count_Warnings_One, Strings.Count_Warnings))
                : Format(Strings.ThreeWay_Saved, path);
        }
        catch (UnsafeOutputException)
        {
            StatusText = Strings.Output_UnsafeDestination;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            StatusText = Format(Strings.ThreeWay_SaveFailed, exception.Message);
        }
    }

    /// <summary>The ancestor's own folder, or the folder above it when it is a solution library
    /// folder: where the shell lets the user choose to save. Null when there is none.</summary>
    public string? SaveFolder
    {
        get
        {
            if (BasePath.Length == 0)
                return null;
            // Existence is checked last, so a folder that no longer exists gives null.
            var folder = Path.GetDirectoryName(Path.GetFullPath(InputAddress.Parse(BasePath).ContainerPath));
            if (folder is not null && SupportedInputs.IsSolutionLibraryFolder(folder))
                folder = Path.GetDirectoryName(folder);
            return folder is not null && Directory.Exists(folder) ? folder : null;
        }
    }

    internal string SuggestedFileName
    {
        get
        {
            // Uses the entry name inside a container when the path addresses one, else the file
            // name, and puts ".merged" before the extension. For example, an entry named
            // w_main.srw gives w_main.merged.srw.
            if (BasePath.Length == 0)
                return Strings.ThreeWay_DefaultFileName;
            var address = InputAddress.Parse(BasePath);
            var name = address.EntryName ?? Path.GetFileName(BasePath);
            return Path.GetFileNameWithoutExtension(name) + ".merged" + Path.GetExtension(name);
        }
    }

    /// <summary>
    /// Holds three lines in the order File1, ancestor, File2, as written after each successful
    /// compare.
    /// </summary>
    internal string LastPathsFile { get; set; } = ProfileFolder.File("last-threeway.txt");

    private void SaveLastPaths()
    {
        try
        {
            // Failures to create the folder or write the file are ignored, so remembering the
            // paths never fails a compare.
            Directory.CreateDirectory(Path.GetDirectoryName(LastPathsFile)!);
            File.WriteAllLines(LastPathsFile, [File1Path, BasePath, File2Path]);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Not worth interrupting the compare over.
        }
    }

    private bool LoadLastPaths()
    {
        // Lines are read by position and trimmed; a short file leaves the later paths empty. The
        // result is true when any path is non-empty, and read failures give false.
        try
        {
            if (!File.Exists(LastPathsFile))
                return false;
            var paths = File.ReadAllLines(LastPathsFile);
            if (paths.Length > 0)
                _file1Path = paths[0].Trim();
            if (paths.Length > 1)
                _basePath = paths[1].Trim();
            if (paths.Length > 2)
                _file2Path = paths[2].Trim();
            return _file1Path.Length > 0 || _basePath.Length > 0 || _file2Path.Length > 0;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    public bool RestoredLastCompare => _restored;

    /// <summary>
    /// Reloading needs all three paths set and every container file present.
    /// </summary>
    public bool CanReloadLastCompare => _restored && MissingPath() is null
        && File1Path.Length > 0 && BasePath.Length > 0 && File2Path.Length > 0;

    private string? MissingPath()
    {
        // Checks the container file of each non-empty path in order and returns the first one
        // missing. Entries inside a container are not checked.
        foreach (var path in new[] { File1Path, BasePath, File2Path })
        {
            if (path.Length == 0)
                continue;
            var container = InputAddress.Parse(path).ContainerPath;
            if (!File.Exists(container))
                return container;
        }

        return null;
    }

    /// <summary>
    /// Returns the signature, else the name, else the localised text for an absent signature.
    /// </summary>
    internal static string ow(string? signature, string? name) =>
        signature ?? name ?? Strings.Compare_SignatureAbsent;
}
