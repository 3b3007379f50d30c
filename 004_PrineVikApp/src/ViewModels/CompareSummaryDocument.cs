using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Win32;
using PrineVik.App.Commands;
using PrineVik.App.Mvvm;
using PrineVik.App.Shell;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Hosting;
using PrineVik.Core.Parsing;
using PrineVik.Core.Pbl;
using PrineVik.Core.Selection;
using PrineVik.Core.Settings;
using Strings = PrineVik.App.Resources.Strings;

namespace PrineVik.App.ViewModels;

/// <summary>
/// A comparison of one selection: the whole of each, or one file against one file.
/// </summary>
public sealed class CompareSummaryDocument : DocumentViewModel
{
    private PrineVikSettings _settings;
    private readonly FileSelection _selection;

    private FileSetComparison? _comparison;
    private bool _changedOnly;
    private bool _sidesAreIdentical;
    private CancellationTokenSource? _cancellation;
    private long _comparisonGeneration;   // So that a cancelled run's late finish changes nothing.

    private readonly Dictionary<string, string> _renamedPairs = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<SummaryLine> _clicked = new();
    private string _counts = string.Empty;
    private string _notes = string.Empty;
    private bool _notesExpanded = true;

    public CompareSummaryDocument(PrineVikSettings settings, FileSelection selection)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(selection);

        _settings = settings;
        _selection = selection;
        _changedOnly = settings.General.ShowOnlyChangedItemsOnOpen;

        foreach (var (oldName, newName) in selection.RenamedPairs)
        {
            // Later pairs with the same old name, compared case-insensitively, replace earlier
            // ones.
            _renamedPairs[oldName] = newName;
        }

        Title = Describe(selection);
        StatusText = Strings.Summary_Comparing;

        CompareCommand = new AsyncRelayCommand(CompareAsync, () => !IsBusy);
        CancelCommand = new RelayCommand(Cancel, () => _cancellation is not null);
        DrillDownCommand = new RelayCommand(DrillDown, () => _clicked.Count > 0);

        Commands[PrineVikCommands.Refresh] = CompareCommand;
        Commands[PrineVikCommands.PairRename] = new AsyncRelayCommand(PairRenameAsync, CanPairRename);
        Commands[PrineVikCommands.RemoveRenamePairing] = new AsyncRelayCommand(RemoveRenamePairingAsync, CanRemoveRenamePairing);
        Commands[PrineVikCommands.OnlyChangedItems] = new RelayCommand(() => ChangedOnly = !ChangedOnly, null);
        Commands[PrineVikCommands.ComparisonReport] = new RelayCommand(
            () => RequestReport(SummaryReportKind.Full), () => _comparison is not null);
        Commands[PrineVikCommands.ComparisonChangesReport] = new RelayCommand(
            () => RequestReport(SummaryReportKind.ChangesOnly), () => _comparison is not null);
        Commands[ApplicationCommands.Save] = new RelayCommand(SaveSelection, null);
    }

    public override string IconKey => "Icon.Summary";

    public override string HelpTopic => "compare-summary";

    /// <summary>The shown rows and their statuses.</summary>
    public ObservableCollection<SummaryLine> Rows { get; } = new();

    /// <summary>What we could not compare, in their own groups.</summary>
    public ObservableCollection<SummaryNoteGroup> NoteGroups { get; } = new();

    /// <summary>Runs the comparison of the two sides; replaceable so the comparison can be stood in for.</summary>
    internal Func<IReadOnlyList<string>, IReadOnlyList<string>, LibraryCompareOptions, IProgress<FileSetCompareProgress>, CancellationToken, FileSetComparison> Comparer { get; set; }
        = FileSetComparer.Compare;

    /// <summary>The last finished comparison, or null until one has finished.</summary>
    public FileSetComparison? Comparison => _comparison;

    /// <summary>The selected rows, in the order they were selected.</summary>
    public IReadOnlyList<SummaryLine> Selected => _clicked;

    /// <summary>
    /// How many there are of each.
    /// </summary>
    public string Counts
    {
        get => _counts;
        private set => SetProperty(ref _counts, value);
    }

    /// <summary>
    /// Old side and new side are the same file: the selection names one pair of files, they
    /// compared identical, and the warn-when-identical setting is on.
    /// </summary>
    public bool SidesAreIdentical
    {
        get => _sidesAreIdentical;
        private set => SetProperty(ref _sidesAreIdentical, value);
    }

    /// <summary>
    /// The not-compared notes, one per line.
    /// </summary>
    public string Notes
    {
        get => _notes;
        private set => SetProperty(ref _notes, value);
    }

    /// <summary>Whether the notes block has anything in it.</summary>
    public bool HasNotes => _notes.Length > 0;

    /// <summary>Whether the notes block is expanded; it starts expanded.</summary>
    public bool NotesExpanded
    {
        get => _notesExpanded;
        set
        {
            if (SetProperty(ref _notesExpanded, value))
            {
                Raise(nameof(NotesToggleText));
            }
        }
    }

    /// <summary>The button's own text for whichever state it would leave things in.</summary>
    public string NotesToggleText => _notesExpanded
        ? Strings.Summary_NotesHide
        : Strings.Summary_NotesShow;

    /// <summary>
    /// Shows only the changed rows.
    /// </summary>
    public bool ChangedOnly
    {
        get => _changedOnly;
        set
        {
            if (!SetProperty(ref _changedOnly, value))
            {
                return;
            }

            Show();
        }
    }

    public AsyncRelayCommand CompareCommand { get; }

    /// <summary>
    /// Refreshes only when settings that affect this tab's comparison have changed.
    ///
    /// Settings can also change while a comparison is still running. Those changes must not reset
    /// the finished comparison or immediately launch a second worker.
    /// </summary>
    public override void ApplySettings(PrineVikSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // A tab with no finished comparison and none running has nothing to refresh, so settings
        // changes there are only stored.
        var shouldRefresh = (_comparison is not null || CompareCommand.IsRunning)
            && ChangesTheComparison(_settings, settings);

        // The new settings are stored before queueing, so the queued comparison builds its options
        // from them.
        _settings = settings;

        if (shouldRefresh)
        {
            // Queued rather than started when a run is in progress, so a second worker does not
            // run alongside the first.
            CompareCommand.ExecuteOrQueueAsync();
        }
    }

    public RelayCommand DrillDownCommand { get; }

    /// <summary>
    /// Asks whoever owns the documents to compare the row's two files, in a tab for it.
    /// </summary>
    public event EventHandler<SummaryDrillDownEventArgs>? DrillDownRequested;

    /// <summary>
    /// Asks whoever owns the documents to open a <see cref="ReportDocument"/> of this
    /// comparison.
    /// </summary>
    public event EventHandler<SummaryReportEventArgs>? ReportRequested;

    /// <summary>
    /// Drills down on each selected row, in the order they were selected; a row without two
    /// files to compare says why in the status instead.
    /// </summary>
    private void DrillDown()
    {
        // A copy, since raising drill-down can change the selection while the loop runs.
        foreach (var line in _clicked.ToArray())
        {
            if (!line.Row.CanDrillDown)
            {
                // A row with only one side says so; a row with both sides but no drill-down gets
                // the no-source message.
                StatusText = Format(line.Row.Old is null || line.Row.New is null
                    ? Strings.Summary_OneSideOnly
                    : Strings.Summary_NoSourcePair, line.Row.Name);
                continue;
            }

            DrillDownRequested?.Invoke(this, new SummaryDrillDownEventArgs(line.Row));
        }
    }

    public async Task CompareAsync()
    {
        if (IsBusy)
        {
            return;
        }

        // Lets the worker finish, but lets nothing it produces through.
        var generation = ++_comparisonGeneration;

        // The source is disposed when this method returns; the finally clears the field first, so
        // Cancel never reaches a disposed source through it.
        using var cancellation = new CancellationTokenSource();
        _cancellation = cancellation;

        IsBusy = true;
        StatusText = Strings.Summary_Comparing;
        ProgressIsIndeterminate = true;
        ShowsProgress = true;

        var options = Options();
        var old = _selection.Old;
        var @new = _selection.New;
        var progress = new Progress<FileSetCompareProgress>(step =>
        {
            if (generation == _comparisonGeneration && ReferenceEquals(_cancellation, cancellation))
            {
                Report(step);
            }
        });

        try
        {
            var comparison = await Task.Run(
                () => Comparer(old, @new, options, progress, cancellation.Token))
                .ConfigureAwait(true);

            // A newer run or a close bumped the generation while the worker ran; its result is
            // dropped so it cannot replace a newer comparison or touch a closed tab.
            if (generation != _comparisonGeneration)
            {
                return;
            }

            _comparison = comparison;
            // "Identical" here is whatever the chosen kind of comparison says.
            SidesAreIdentical = _selection.IsSinglePair
                && comparison.Identical
                && _settings.General.WarnWhenFilesAreIdentical;
            Show();
        }
        catch (OperationCanceledException)
        {
            if (generation == _comparisonGeneration)
            {
                StatusText = Strings.Summary_CompareCancelled;
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or PblException)
        {
            if (generation == _comparisonGeneration)
            {
                StatusText = Format(Strings.Summary_CompareFailed, exception.Message);
            }
        }
        finally
        {
            // Clearing the field disables CancelCommand once no run is in flight.
            _cancellation = null;
            ShowsProgress = false;
            IsBusy = false;
        }
    }

    public void Cancel() => _cancellation?.Cancel();

    /// <summary>
    /// Final generation invalidation for document shutdown.
    ///
    /// A background comparison can still be draining when Close is requested. Cancel it, and make
    /// any late progress report or result impossible to apply to whatever tab is active or closed.
    /// </summary>
    public override bool RequestClose()
    {
        // Bumping the generation before cancelling means the cancelled run's catch and any queued
        // progress see a mismatch and write nothing.
        _comparisonGeneration++;
        Cancel();
        return base.RequestClose();
    }

    private void Report(FileSetCompareProgress step)
    {
        // A zero total means the count is not yet known, so the bar is indeterminate; the maximum
        // is kept at least 1 so the bar never has a zero range.
        ProgressIsIndeterminate = step.Total == 0;
        ProgressMaximum = Math.Max(1, step.Total);
        ProgressValue = step.Done;
        StatusText = Format(step.Stage == FileSetCompareStage.Reading
            ? Strings.Summary_ProgressReading
            : Strings.Summary_ProgressComparing, step.Done, step.Total);
    }

    private LibraryCompareOptions Options() => new()
    {
        Mode = Mode,
        Parse = ParseOptions.FromSettings(_settings),
        Compare = new CompareOptions
        {
            Diff = DiffOptions.FromSettings(_settings),
            SyncModifiedFunctionNames = _settings.PowerBuilder.SyncModifiedFunctionNames,
        },
        // A fresh copy.
        RenamedPairs = new Dictionary<string, string>(_renamedPairs, StringComparer.OrdinalIgnoreCase),
    };

    /// <summary>
    /// Any compare type other than the two named ones maps to the parsed (hybrid) mode.
    /// </summary>
    internal ObjectCompareMode Mode => _settings.PowerBuilder.ObjectCompareType switch
    {
        ObjectCompareType.Metadata => ObjectCompareMode.Metadata,
        ObjectCompareType.Binary => ObjectCompareMode.Binary,
        _ => ObjectCompareMode.Parsed,
    };

    private void Show()
    {
        // Old lines are unhooked before clearing, so rows that are no longer shown cannot add
        // themselves back to the selection.
        foreach (var line in Rows)
        {
            line.PropertyChanged -= OnLineChanged;
        }

        Rows.Clear();
        // The selection is emptied along with the rows, since the old lines no longer exist in the
        // list.
        _clicked.Clear();

        if (_comparison is null)
        {
            return;
        }

        var rows = _changedOnly ? _comparison.Changed() : _comparison.Rows;
        foreach (var row in rows)
        {
            var line = new SummaryLine(row);
            line.PropertyChanged += OnLineChanged;
            Rows.Add(line);
        }

        var counts = _comparison.Counts;
        Counts = Format(Strings.Summary_Counts,
            counts.New, counts.Modified, counts.Deleted, counts.Unchanged);
        StatusText = Format(Strings.Summary_Showing,
            Rows.Count, Strings.Counted(_comparison.Rows.Count,
                Strings.Count_Objects_One, Strings.Count_Objects));

        // The notes string and the groups are rebuilt from the same list, so both always describe
        // the same comparison.
        Notes = string.Join(Environment.NewLine, _comparison.Notes.Select(Say));

        NoteGroups.Clear();
        foreach (var group in Group(_comparison.Notes))
        {
            NoteGroups.Add(group);
        }

        // HasNotes is computed from the notes text, so it must be raised by hand whenever Notes is
        // set.
        Raise(nameof(HasNotes));
        // A comparison that finishes after the user has clicked rows must refresh those rows'
        // command state. Selection changes otherwise have no path to CommandManager.
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>Commands read the selection when asked — this is what tells them it changed.</summary>
    private void OnLineChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(SummaryLine.IsSelected) || sender is not SummaryLine line)
        {
            return;
        }

        if (line.IsSelected)
        {
            // The guard keeps a line from being added twice if IsSelected is raised again while
            // already selected.
            if (!_clicked.Contains(line))
            {
                _clicked.Add(line);
            }
        }
        else
        {
            _clicked.Remove(line);
        }

        // One new or deleted row on its own: pairing it as a rename needs its other half.
        if (_clicked.Count == 1
            && _clicked[0].Status is ChangeStatus.New or ChangeStatus.Deleted)
        {
            StatusText = Strings.Summary_RenamedNeedsTwoRows;
        }

        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Pairs the selected deleted row with the selected new row, then casts an in-memory
    /// prediction of what the comparison would now have said about the two files, replacing
    /// the two rows with the one it predicted.
    /// </summary>
    private bool CanPairRename()
        => !IsBusy && _comparison is not null && _clicked.Count == 2
           && _clicked.Count(line => line.Status == ChangeStatus.Deleted) == 1
           && _clicked.Count(line => line.Status == ChangeStatus.New) == 1;

    /// <summary>
    /// Checked again here because the command can be executed without its can-execute having been
    /// asked first.
    /// </summary>
    private async Task PairRenameAsync()
    {
        if (_comparison is null)
        {
            return;
        }

        // The selection is copied before the check, so the rows used below are the ones that
        // passed it.
        var clicked = _clicked.ToArray();
        if (!CanPairRename())
        {
            return;
        }

        var left = clicked.Single(line => line.Status == ChangeStatus.Deleted).Row;
        var right = clicked.Single(line => line.Status == ChangeStatus.New).Row;
        // The guard has just proved Left is a deleted row and Right a new row; the null-forgiving
        // reads rely on a deleted row having an old file and a new row a new file.
        var pairing = new Pairing(left, right, left.Old!, right.New!);

        // Whatever comparison this tab was showing when the pairing was asked for is what the
        // prediction is cast over.
        var before = _comparison;
        // Bumping the generation makes any comparison still finishing drop its result, and a
        // comparison started during the prediction makes this one drop its own.
        var generation = ++_comparisonGeneration;
        IsBusy = true;

        try
        {
            // File reads and the content compare run off the UI thread; the continuation returns
            // to it, since Splice touches bound collections.
            var changed = await Task.Run(() => PairHasChanged(pairing));
            // Both checks are needed: a close bumps the generation without replacing the
            // comparison, and a replaced comparison no longer contains the two rows being spliced.
            if (generation != _comparisonGeneration || !ReferenceEquals(_comparison, before))
            {
                return;
            }

            // The pairing is recorded only once the prediction has succeeded, so a failed attempt
            // leaves the map unchanged and can be retried.
            _renamedPairs[left.Name] = right.Name;
            Splice(pairing, changed);
            StatusText = Format(Strings.Summary_RenamedPaired,
                pairing.Old.Name, pairing.New.Name, Describe(changed
                    ? ChangeStatus.RenamedModified
                    : ChangeStatus.RenamedUnchanged));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or PblException)
        {
            // A half-finished pairing must be visible and retryable in this tab.
            if (generation != _comparisonGeneration)
            {
                return;
            }

            StatusText = Format(Strings.Summary_RenamedFailed, exception.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Undoes the pairing of the clicked, paired row, putting both back the way the comparison
    /// gave them.
    /// </summary>
    private bool CanRemoveRenamePairing()
        => !IsBusy && _comparison is not null && _clicked.Count == 1 && _clicked[0].Row.IsRenamedPair;

    private async Task RemoveRenamePairingAsync()
    {
        if (!CanRemoveRenamePairing())
        {
            return;
        }

        var row = _clicked[0].Row;
        var oldName = row.Old!.Name;
        var newName = row.New!.Name;
        if (!_renamedPairs.Remove(oldName))
        {
            return;
        }

        // A comparison started after this one owns whatever comes of it.
        var before = _comparison;
        // CompareAsync bumps the generation before its first await, so reading the generation
        // right after the call captures the generation of this refresh's own comparison; reading
        // it before the call would capture the previous one.
        var comparing = CompareAsync();
        var generation = _comparisonGeneration;
        await comparing.ConfigureAwait(true);
        // A later comparison or a close has bumped the generation past this refresh, so the result
        // is no longer this refresh's to act on.
        if (generation != _comparisonGeneration)
        {
            return;
        }

        // Cancelled or failed: the comparison has not been replaced, and neither has the cast.
        if (ReferenceEquals(_comparison, before))
        {
            // The refresh produced no new comparison, so the shown rows still show the pairing;
            // putting the pair back keeps the map in step with what is on screen.
            _renamedPairs[oldName] = newName;
            return;
        }

        // If the fresh comparison still pairs the two names, the pairing came from elsewhere than
        // the removed entry, and the status is left alone.
        var stillPaired = _comparison?.Rows.Any(r => r.IsRenamedPair
            && string.Equals(r.Old?.Name, oldName, StringComparison.OrdinalIgnoreCase)
            && string.Equals(r.New?.Name, newName, StringComparison.OrdinalIgnoreCase)) == true;
        if (!stillPaired)
        {
            StatusText = Format(Strings.Summary_RenamedRemoved, oldName, newName);
        }
    }

    /// <summary>
    /// Whether the paired files differ under the current object comparison mode: by size and
    /// modification date, by their bytes, or — in the hybrid mode, where the bytes differ — by
    /// comparing the two objects' contents.
    /// </summary>
    private bool PairHasChanged(Pairing pairing)
    {
        if (Mode == ObjectCompareMode.Metadata)
        {
            // In date-and-size mode, a size or a timestamp differing counts as a change; the bytes
            // are never read.
            return pairing.Left.OldSize != pairing.Right.NewSize
                || pairing.Left.OldModified != pairing.Right.NewModified;
        }

        var oldBytes = pairing.Old.Read();
        var newBytes = pairing.New.Read();
        // Equal bytes are unchanged in both content and hybrid modes, so the costlier object
        // compare is skipped.
        if (oldBytes.AsSpan().SequenceEqual(newBytes))
        {
            return false;
        }

        if (Mode == ObjectCompareMode.Binary)
        {
            return true;
        }

        // The hybrid: compare the two objects' contents.
        var differences = FileSetComparer.CompareTargets(
            pairing.Old, pairing.New, ParseOptions.FromSettings(_settings), Options().Compare);
        return !differences.Identical;
    }

    /// <summary>
    /// Replaces the pair's two rows with one renamed row carrying <paramref name="changed"/>'s
    /// status, then recounts and narrows the notes. Nothing is written anywhere.
    /// </summary>
    private void Splice(Pairing pairing, bool changed)
    {
        if (_comparison is null)
        {
            return;
        }

        var row = new SummaryRow(
            pairing.Old.Name + " → " + pairing.New.Name,
            changed ? ChangeStatus.RenamedModified : ChangeStatus.RenamedUnchanged,
            pairing.Right.TypeLabel,
            pairing.Old,
            pairing.New,
            pairing.Left.OldSize,
            pairing.Right.NewSize,
            pairing.Left.OldModified,
            pairing.Right.NewModified);

        // Rows are matched by reference, so only the exact two rows from this comparison are
        // removed.
        var rows = _comparison.Rows.Where(r => r != pairing.Left && r != pairing.Right).ToList();
        rows.Add(row);

        // Re-sorting with the library name comparer puts the renamed row where the comparison
        // would have placed it; for example, "a → z" sorts by "a → z", not by "z".
        var merged = rows.OrderBy(target => target.Name, PblNameComparer.Instance).ToArray();
        // The comparison is a record; the spliced copy replaces it, so any earlier reference still
        // holds the unspliced rows.
        _comparison = _comparison with
        {
            Rows = merged,
            Counts = ChangeCounts.Of(merged.Select(r => r.Status)),
            Notes = Remaining(merged),
        };

        Show();
    }

    /// <summary>
    /// The notes that still hold: an ambiguity note keeps only the paths whose files are still
    /// on one side only, and goes once fewer than two of them remain. All other notes stay.
    /// </summary>
    private IReadOnlyList<FileSetNote> Remaining(IReadOnlyList<SummaryRow> rows)
    {
        if (_comparison is null)
        {
            return Array.Empty<FileSetNote>();
        }

        var unpaired = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Only rows with a file on one side can still be paired, so only their paths keep an
        // ambiguity note alive.
        foreach (var row in rows.Where(r => r.Old is null || r.New is null))
        {
            if ((row.Old ?? row.New) is { } named)
            {
                unpaired.Add(named.ToString());
            }
        }

        var result = new List<FileSetNote>();
        foreach (var note in _comparison.Notes)
        {
            if (note.Kind != FileSetNoteKind.AmbiguousName)
            {
                result.Add(note);
                continue;
            }

            var left = note.Paths.Where(unpaired.Contains).ToArray();
            // An ambiguity needs at least two candidates; for example, a note naming three paths
            // of which two were just paired keeps one path and is dropped.
            if (left.Length > 1)
            {
                result.Add(note with { Paths = left });
            }
        }

        return result;
    }

    /// <summary>
    /// The save dialog for this tab's selection, which is saved along with the renames paired here.
    /// </summary>
    internal SaveFileDialog SaveSelectionDialog()
    {
        var dialog = new SaveFileDialog
        {
            Title = Strings.Summary_SaveTitle,
            Filter = Format(Strings.Summary_SaveFilter, ".prinevik-sel"),
            DefaultExt = ".prinevik-sel".TrimStart('.'),
            InitialDirectory = _settings.Folders.SelectionFolder ?? string.Empty,
        };

        return Dialogs.WithFavourites(dialog, _settings);
    }

    private void SaveSelection()
    {
        var dialog = SaveSelectionDialog();

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        SaveSelection(dialog.FileName);
    }

    public void SaveSelection(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        try
        {
            // Run before writing; a refused destination raises UnsafeOutputException and nothing
            // is saved.
            OutputGuard.EnsureDestination(path);
            var written = _selection with
            {
                RenamedPairs = new Dictionary<string, string>(_renamedPairs, StringComparer.OrdinalIgnoreCase),
            };
            written.Save(path);
            StatusText = Format(Strings.Summary_SelectionSaved, path);
        }
        catch (UnsafeOutputException)
        {
            StatusText = Strings.Output_UnsafeDestination;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            StatusText = Format(Strings.Summary_SelectionSaveFailed, exception.Message);
        }
    }

    /// <summary>
    /// Asks for a report of the current comparison, whole or changes only. Does nothing until
    /// there is a comparison; the write itself is the menu's, which owns the save dialog and the
    /// document.
    /// </summary>
    private void RequestReport(SummaryReportKind kind)
    {
        if (_comparison is null)
        {
            return;
        }

        // The changes-only list is materialised so the report gets a fixed list rather than a
        // query.
        var rows = kind == SummaryReportKind.ChangesOnly
            ? (IReadOnlyList<SummaryRow>)_comparison.Changed().ToList()
            : _comparison.Rows;

        ReportRequested?.Invoke(this, new SummaryReportEventArgs(kind, rows, _comparison.Counts));
    }

    /// <summary>
    /// The not-compared notes, grouped by kind and side, each group headed with its side and
    /// how many there are.
    /// </summary>
    internal static IReadOnlyList<SummaryNoteGroup> Group(IReadOnlyList<FileSetNote> notes)
    {
        var groups = new List<SummaryNoteGroup>();
        groups.AddRange(notes
            .GroupBy(note => (note.Kind, note.Side))
            .Select(group =>
            {
                var side = group.Key.Side == ComparisonSide.Old
                    ? Strings.Selection_Old
                    : Strings.Selection_New;

                // Compiled-file groups count the files their notes name rather than the notes.
                var count = group.Key.Kind is FileSetNoteKind.CompiledBesideSource
                    or FileSetNoteKind.CompiledSetAside
                    ? group.Sum(note => note.Paths.Count)
                    : group.Count();

                var heading = Format(Heading(group.Key.Kind), side, count);

                return new SummaryNoteGroup(heading, group.Select(Say).ToList());
            }));

        return groups;
    }

    private static string Heading(FileSetNoteKind kind) => kind switch
    {
        FileSetNoteKind.MissingInput => Strings.Summary_GroupMissing,
        FileSetNoteKind.UnreadableFolder => Strings.Summary_GroupUnreadable,
        FileSetNoteKind.NotALibrary => Strings.Summary_GroupNotALibrary,
        FileSetNoteKind.NotItsFormat => Strings.Summary_GroupNotItsFormat,
        FileSetNoteKind.CompiledBesideSource => Strings.Summary_GroupCompiledBesideSource,
        FileSetNoteKind.CompiledSetAside => Strings.Summary_GroupCompiledSetAside,
        FileSetNoteKind.SourceControlCopy => Strings.Summary_GroupSourceControlCopy,
        FileSetNoteKind.UnreadableEntry => Strings.Summary_GroupUnreadableEntry,
        _ => Strings.Summary_GroupAmbiguous,
    };

    /// <summary>One note, as a sentence.</summary>
    private static string Say(FileSetNote note)
    {
        var side = note.Side == ComparisonSide.Old
            ? Strings.Selection_Old
            : Strings.Selection_New;

        return note.Kind switch
        {
            FileSetNoteKind.MissingInput => Format(
                Strings.Summary_NoteMissing, side, note.Name),
            FileSetNoteKind.UnreadableFolder => Format(
                Strings.Summary_NoteUnreadable, side, note.Name, note.Detail),
            FileSetNoteKind.NotALibrary => Format(
                Strings.Summary_NoteNotALibrary, side, note.Name),
            FileSetNoteKind.NotItsFormat => Format(
                Strings.Summary_NoteNotItsFormat, side, note.Name, note.Detail),

            FileSetNoteKind.CompiledBesideSource => Format(
                Strings.Summary_NoteCompiledBesideSource, side,
                note.Paths.Count, string.Join(", ", note.Paths.Select(Path.GetFileName))),
            FileSetNoteKind.CompiledSetAside => Format(
                Strings.Summary_NoteCompiledSetAside, side,
                note.Paths.Count, string.Join(", ", note.Paths)),

            FileSetNoteKind.SourceControlCopy => Format(
                Strings.Summary_NoteSourceControlCopy, side, note.Name),
            FileSetNoteKind.UnreadableEntry => Format(
                Strings.Summary_NoteUnreadableEntry, side, note.Name, note.Detail),
            _ => Format(Strings.Summary_NoteAmbiguous,
                side, note.Paths.Count, note.Name, string.Join(", ", note.Paths)),
        };
    }

    /// <summary>The status, as words.</summary>
    internal static string Describe(ChangeStatus status) => status switch
    {
        ChangeStatus.New => Strings.Status_New,
        ChangeStatus.Modified => Strings.Status_Modified,
        ChangeStatus.Deleted => Strings.Status_Deleted,
        ChangeStatus.RenamedUnchanged => Strings.Status_RenamedUnchanged,
        ChangeStatus.RenamedModified => Strings.Status_RenamedModified,
        _ => Strings.Status_Unchanged,
    };

    /// <summary>
    /// A single pair is titled by its two file names; any other selection gets the generic title.
    /// </summary>
    private static string Describe(FileSelection selection) => selection.IsSinglePair
        ? Path.GetFileName(selection.Old[0]) + " → " + Path.GetFileName(selection.New[0])
        : Strings.Summary_Title;

    // Formatted in the user's own culture.
    private static string Format(string format, params object[] arguments)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, format, arguments);

    /// <summary>
    /// A deleted row and a new row the user paired as a rename, and their two files — gathered
    /// before the worker starts.
    /// </summary>
    private sealed record Pairing(
        SummaryRow Left,
        SummaryRow Right,
        CompareTarget Old,
        CompareTarget New);
}
