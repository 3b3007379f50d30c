using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using PrineVik.App.Commands;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.Core.Hosting;
using PrineVik.Core.Pbl;
using PrineVik.Core.Reporting;
using PrineVik.Core.Settings;

namespace PrineVik.App.ViewModels;

/// <summary>
/// The document that restates, one line a library and one read a library, what
/// <c>Validate-PrineVikLibrary.ps1 -CI</c> said (ADR 0013).
///
/// It loads nothing at startup. A stand of PowerBuilder libraries can run to hours
/// of reading, so the tool opens with nothing examined and does the work on a
/// background thread behind a progress bar - the rule every other document holds.
/// What "finished" means here is that every list was read and every library opened,
/// and a library that would not open is itself a finding: the library that crashed a
/// healthy PowerBuilder install arrived looking like an ordinary library.
///
/// Its product is the report. <c>-CI</c> is a gate, and a gate that only looks is not
/// a gate, so the result has to be something that can be written down and read after
/// the machine that ran it is gone. That product is never written from here; the run
/// is handed to <see cref="ReportBuilder.LibraryVerification"/> and saved through
/// <see cref="OutputGuard"/> like every other.
/// </summary>
public sealed class LibraryVerificationDocument : DocumentViewModel
{
    private PrineVikSettings _settings;

    private LibraryVerificationPlan _plan;
    private LibraryVerificationRun _run;
    private CancellationTokenSource _cancellation;
    /// <summary>
    /// Bumped by every run and by closing; a run that finds the number moved on after an await has
    /// been overtaken and touches nothing, so a stale run cannot overwrite a newer one's rows,
    /// status or plan.
    /// </summary>
    private long _generation;

    private bool _problemsOnly;
    private VerificationLine _selected;

    private readonly List<string> _inputs = new();
    private readonly List<string> _refused = new();
    private readonly List<VerificationLine> _all = new();
    private string _counts = string.Empty;
    private string _inputsText = string.Empty;

    /// <summary>The library picker, raised from the file dialogs
    /// (<c>Views/FileDialogs.cs</c>); the ViewModel raises no dialog.</summary>
    public Func<IReadOnlyList<string>> ChooseFiles { get; set; } = static () => null;

    /// <summary>Chooses a folder to verify.</summary>
    public Func<string> ChooseFolder { get; set; } = static () => null;

    /// <summary>Chooses where the report goes.</summary>
    public Func<string> ChooseReportFile { get; set; } = static () => null;

    /// <summary>
    /// One line per library read that the filter lets through, in the order they were
    /// read.
    /// </summary>
    public ObservableCollection<VerificationLine> Rows { get; } = new();

    /// <summary>What was asked for that will not be read: an <c>.exe</c>, a build
    /// script, a folder with no library in it, a path typed wrongly.</summary>
    public ObservableCollection<string> Notes { get; } = new();

    /// <summary>Finds the libraries under the inputs; bound to
    /// <see cref="LibraryVerifier.Plan"/> in production.</summary>
    internal Func<IReadOnlyList<string>, CancellationToken, LibraryVerificationPlan> Planner { get; set; }
        = LibraryVerifier.Plan;

    /// <summary>Verifies one library; bound to <see cref="LibraryVerifier.VerifyOne"/>
    /// in production.</summary>
    internal Func<LibraryCandidate, PblValidationOptions, LibraryVerification> Verifier { get; set; }
        = LibraryVerifier.VerifyOne;

    public LibraryVerificationDocument(PrineVikSettings settings, IEnumerable<string> inputs = null)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;

        VerifyCommand = new AsyncRelayCommand(
            VerifyAsync,
            () => !IsBusy && _inputs.Count > 0);
        CancelCommand = new RelayCommand(Cancel, () => _cancellation != null);
        AddFilesCommand = new AsyncRelayCommand(AddFilesAsync, () => !IsBusy);
        AddFolderCommand = new AsyncRelayCommand(AddFolderAsync, () => !IsBusy);
        OpenLibraryCommand = new RelayCommand(OpenSelected, () => Selected is { CanOpen: true });
        SaveReportCommand = new RelayCommand(SaveReport, () => !IsBusy && _run != null);

        Commands[PrineVikCommands.Refresh] = VerifyCommand;
        Commands[ApplicationCommands.SaveAs] = SaveReportCommand;

        // Take returns whether anything was added, and the result is not needed here; the
        // constructor only files the inputs and does not start a verification.
        if (inputs is not null) _ = Take(inputs);

        Retitle();
        ShowInputs();
        ShowNotes();
        // An empty status while inputs are waiting; otherwise it says whether everything given was
        // refused or nothing was given at all.
        StatusText = _inputs.Count > 0
            ? string.Empty
            : _refused.Count > 0 ? Strings.Verification_NothingToVerify : Strings.Verification_Empty;
    }

    public override string IconKey => "Icon.Validate";
    public override string HelpTopic => "library-damage";

    public override void ApplySettings(PrineVikSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;
    }

    /// <summary>The library folders this was asked about, exactly as they were
    /// given. Attaching more re-verifies all of them; the run in hand is thrown away,
    /// because half a verification is not what -CI promised.</summary>
    public IReadOnlyList<string> Inputs => _inputs;

    public bool HasInputs => _inputs.Count > 0;

    public string InputsText
    {
        get => _inputsText;
        private set => SetProperty(ref _inputsText, value);
    }

    /// <summary>Every library read, problems and all, whatever the filter looks like:
    /// the report always carries all of them.</summary>
    public IReadOnlyList<VerificationLine> All => _all;

    /// <summary>The last finished verification, or null while none (or not all) of
    /// them were read.</summary>
    public LibraryVerificationRun Run => _run;

    public AsyncRelayCommand VerifyCommand { get; }
    public AsyncRelayCommand AddFilesCommand { get; }
    public AsyncRelayCommand AddFolderCommand { get; }
    public RelayCommand OpenLibraryCommand { get; }
    public RelayCommand SaveReportCommand { get; }

    public VerificationLine Selected
    {
        get => _selected;
        set
        {
            if (!SetProperty(ref _selected, value)) return;
            Raise(nameof(SelectedFindings));
            Raise(nameof(SelectedHeading));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>What the picked library objected to, errors first.</summary>
    public IReadOnlyList<FindingLine> SelectedFindings =>
        _selected?.Findings ?? Array.Empty<FindingLine>();

    /// <summary>What the picked library is - errors and warnings said separately,
    /// because one is fatal and the other is not.</summary>
    public string SelectedHeading => _selected?.Heading ?? string.Empty;

    public string Counts
    {
        get => _counts;
        private set => SetProperty(ref _counts, value);
    }

    public bool ProblemsOnly
    {
        get => _problemsOnly;
        set { if (SetProperty(ref _problemsOnly, value)) Show(); }
    }

    public bool HasNotes => Notes.Count > 0;

    public event EventHandler<string> OpenLibraryRequested;

    /// <summary>Adds libraries and folders and verifies them all. Ignored while a
    /// verification runs, and swallowing what it took from the ribbon's browse would
    /// leave the breadcrumb naming an input nothing was ever given.</summary>
    public async Task<bool> AddAsync(IEnumerable<string> paths)
    {
        ArgumentNullException.ThrowIfNull(paths);
        if (IsBusy)
        {
            StatusText = Strings.Verification_Busy;
            return false;
        }

        // False when every path was blank or already known, as an input or as refused; nothing is
        // re-verified and the title is left as it was.
        if (!Take(paths)) return false;
        Retitle();
        await VerifyAsync().ConfigureAwait(true);
        return true;
    }

    private bool Take(IEnumerable<string> paths)
    {
        bool any = false;
        foreach (string path in paths)
        {
            if (string.IsNullOrWhiteSpace(path)) continue;
            // Compared without case, the same way Windows paths compare, so a path given twice in
            // different case is counted once. A refused path is remembered as well, so it is not
            // tried again.
            if (_inputs.Contains(path, StringComparer.OrdinalIgnoreCase)
                || _refused.Contains(path, StringComparer.OrdinalIgnoreCase))
                continue;
            // Anything that does not stand for libraries becomes a note, not an input, so it never
            // reaches the planner.
            if (LibraryVerifier.StandsForLibraries(path)) _inputs.Add(path);
            else _refused.Add(path);
            any = true;
        }

        Raise(nameof(HasInputs));
        CommandManager.InvalidateRequerySuggested();
        return any;
    }

    private Task AddFilesAsync()
    {
        IReadOnlyList<string> files = ChooseFiles();
        return files is { Count: > 0 } ? AddAsync(files) : Task.CompletedTask;
    }

    private Task AddFolderAsync()
    {
        string folder = ChooseFolder();
        return folder is { Length: > 0 } ? AddAsync(new[] { folder }) : Task.CompletedTask;
    }

    private void Retitle()
    {
        // Trailing separators are trimmed first, because Path.GetFileName of "C:\\libs\\" is an
        // empty string, while for "C:\\libs" it is "libs".
        Title = _inputs.Count == 1
            ? Format(Strings.Verification_TitleOf, Path.GetFileName(_inputs[0].TrimEnd('\\', '/')))
            : Strings.Verification_Title;
    }

    /// <summary>Reads what the inputs hold, and then reads every library of it.</summary>
    public async Task VerifyAsync()
    {
        if (IsBusy) return;

        if (_inputs.Count == 0)
        {
            ShowNotes();
            StatusText = _refused.Count > 0 ? Strings.Verification_NothingToVerify : Strings.Verification_Empty;
            return;
        }

        long generation = ++_generation;
        // Owned by this run alone and disposed when it ends; _cancellation only points at it while
        // it is the live run, and the finally clears that only if a later run has not already
        // replaced it.
        using var cancellation = new CancellationTokenSource();
        _cancellation = cancellation;
        IsBusy = true;
        ShowsProgress = true;
        ProgressIsIndeterminate = true;
        StatusText = Strings.Verification_Planning;

        // A snapshot, so inputs added while the planner runs on another thread cannot change the
        // list it is walking.
        IReadOnlyList<string> inputs = _inputs.ToArray();
        var options = new PblValidationOptions();
        var verified = new List<LibraryVerification>();
        // The previous run is dropped before anything is read, so Save stays disabled and Run
        // stays null until every library of this run has been read; a cancelled or failed run
        // never leaves a half-run to report.
        _run = null;
        _plan = null;
        _all.Clear();
        ShowInputs();
        ShowNotes();
        Selected = null;
        Show();

        try
        {
            LibraryVerificationPlan plan = await Task.Run(() => Planner(inputs, cancellation.Token), cancellation.Token)
                .ConfigureAwait(true);
            // Each await can resume after a newer run or a close has moved the generation on;
            // returning here leaves that newer state alone, and the finally still clears busy and
            // progress.
            if (generation != _generation) return;

            _plan = plan;
            ShowInputs();
            ShowNotes();

            if (plan.Libraries.Count == 0)
            {
                StatusText = Strings.Verification_NoLibraries;
                return;
            }

            ProgressIsIndeterminate = false;
            ProgressMaximum = plan.Libraries.Count;

            foreach (LibraryCandidate library in plan.Libraries)
            {
                // Checked between libraries as well as by Task.Run, because a token cancelled
                // while one library is being read only takes effect once that read returns; for
                // example, cancelling during library 3 of 10 still files library 3 and stops
                // before 4.
                cancellation.Token.ThrowIfCancellationRequested();
                // Set before the read, so the bar shows how many are done: 0 of 10 while the first
                // is open, 9 of 10 while the last is.
                ProgressValue = verified.Count;
                StatusText = Format(Strings.Verification_Progress,
                    verified.Count + 1, plan.Libraries.Count, Path.GetFileName(library.Path));

                LibraryVerification verification = await Task.Run(
                    () => Verifier(library, options), cancellation.Token).ConfigureAwait(true);
                if (generation != _generation) return;

                verified.Add(verification);
                Append(new VerificationLine(verification));
            }

            // Built only when the loop finished, so a run always holds one verification for every
            // planned library, in plan order.
            _run = new LibraryVerificationRun(plan.Inputs, verified, plan.Notes);
            StatusText = Tally(_run.Counts);
        }
        catch (OperationCanceledException)
        {
            if (generation != _generation) return;
            // What was read stays on the screen: every line in it is true, which is
            // more than "cancelled" admits.
            LibraryVerificationPlan planned = _plan;
            StatusText = planned == null
                ? Strings.Verification_Cancelled
                : Format(Strings.Verification_Stopped, verified.Count, planned.Libraries.Count);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            if (generation != _generation) return;
            StatusText = Format(Strings.Verification_Failed, exception.Message);
        }
        finally
        {
            // Left alone when a later run has already put its own source here, so this run does
            // not clear the cancel target of the run that replaced it.
            if (ReferenceEquals(_cancellation, cancellation)) _cancellation = null;
            ShowsProgress = false;
            IsBusy = false;
        }
    }

    /// <summary>Cancels a verification in progress; a no-op otherwise.</summary>
    public void Cancel() => _cancellation?.Cancel();

    /// <summary>Cancels and carries on; the owner has had its answer.</summary>
    public override bool RequestClose()
    {
        // Moving the generation first makes the cancelled run return without touching a closing
        // document, rather than writing a Stopped status into it.
        _generation++;
        Cancel();
        return base.RequestClose();
    }

    /// <summary>Files one more finished library, and shows it if the filter lets it.</summary>
    private void Append(VerificationLine line)
    {
        _all.Add(line);
        if (!_problemsOnly || line.IsProblem) Rows.Add(line);

        // Recounted over every line read, including those the filter hides, so the counts match
        // the report rather than the rows shown.
        Counts = Tally(LibraryVerificationCounts.Of(_all.Select(l => l.Library)));

        // The first library in trouble is the one the operator came for; the
        // rest are reachable from the same rows.
        if (_selected is null && line.IsProblem) Selected = line;
    }

    /// <summary>Rebuilds the visible rows from <see cref="All"/>, keeping the picked
    /// library if the filter still lets it through.</summary>
    private void Show()
    {
        VerificationLine kept = _selected;

        Rows.Clear();
        foreach (VerificationLine line in _all.Where(l => !_problemsOnly || l.IsProblem)) Rows.Add(line);

        Counts = _all.Count == 0 ? string.Empty : Tally(LibraryVerificationCounts.Of(_all.Select(l => l.Library)));
        // Cleared when the filter now hides the picked line, so the findings pane never describes
        // a row the list does not show.
        Selected = kept is not null && Rows.Contains(kept) ? kept : null;
        CommandManager.InvalidateRequerySuggested();
    }

    // The inputs the report will claim: what was actually asked for, so a report
    // never says -CI was told about somewhere it was not.
    private void ShowInputs()
    {
        // Before a plan exists, the inputs are shown as they were given; after it, each input is
        // shown with the number of libraries the planner found behind it.
        IEnumerable<string> lines = _plan is null
            ? _inputs
            : _plan.Inputs.Select(i => Format(Strings.Verification_Input, i.Path,
                Strings.Counted(i.LibraryCount, Strings.Count_Libraries_One, Strings.Count_Libraries)));
        InputsText = string.Join(Environment.NewLine, lines);
    }

    private void ShowNotes()
    {
        Notes.Clear();
        foreach (string refusedInput in _refused)
        {
            Notes.Add(Format(
                File.Exists(refusedInput) || Directory.Exists(refusedInput)
                    ? Strings.Verification_NoteRefused
                    : Strings.Verification_NoteNotThere,
                refusedInput));
        }

        if (_plan is not null)
        {
            // An accepted input the planner found no library behind is still noted, so it is not
            // silently left out.
            foreach (LibraryVerificationInput input in _plan.Inputs.Where(i => i.LibraryCount == 0))
                Notes.Add(Format(Strings.Verification_NoteNoLibraries, input.Path));
            foreach (LibraryVerificationNote note in _plan.Notes) Notes.Add(Say(note));
        }

        Raise(nameof(HasNotes));
    }

    internal static string Say(LibraryVerificationNote note) => note.Kind switch
    {
        LibraryVerificationNoteKind.UnreadableFolder
            => Format(Strings.Verification_NoteUnreadableFolder, note.Path, note.Detail),
        LibraryVerificationNoteKind.SourceControlCopy
            => Format(Strings.Verification_NoteSourceControlCopy, note.Path),
        LibraryVerificationNoteKind.MissingList
            => Format(Strings.Verification_NoteMissingList, note.Path, note.Detail),
        LibraryVerificationNoteKind.UnreadableList
            => Format(Strings.Verification_NoteUnreadableList, note.Path, note.Detail),
        _ => Format(Strings.Verification_NoteSourceLibraryFolder, note.Path, note.Detail),
    };

    internal static string Tally(LibraryVerificationCounts counts) => Format(
        Strings.Verification_Counts,
        Strings.Counted(counts.Total, Strings.Count_Libraries_One, Strings.Count_Libraries),
        counts.Valid, counts.Warnings, counts.Damaged, counts.Unreadable, counts.Missing);

    private void OpenSelected()
    {
        var line = _selected;
        if (line is not { CanOpen: true }) return;
        OpenLibraryRequested?.Invoke(this, line.Library.Path);
    }

    private void SaveReport()
    {
        if (_run is null) return;
        string path = ChooseReportFile();
        if (path is { Length: > 0 }) SaveReport(path);
    }

    /// <summary>
    /// Writes the report without the dialog.
    ///
    /// <see cref="OutputGuard"/>, the same as every other report: a report that would
    /// land on top of an input is refused.
    /// </summary>
    public bool SaveReport(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        if (_run is null) return false;

        // Markdown is taken from the extension; any other extension, or none, is written as HTML.
        ReportFormat format = ReportWriters.FromExtension(path) is ReportFormat.Markdown
            ? ReportFormat.Markdown
            : ReportFormat.Html;

        try
        {
            // The inputs go in as well as the libraries: a report written inside one of
            // them must never pass for a clean run, and OutputGuard only closes over
            // the folders it is told about (ADR 0005).
            var input = path;
            var protectedTargets = new List<string>();
            // The lists and every library read are protected as well as the inputs, so the report
            // cannot overwrite any file the run read.
            protectedTargets.AddRange(_inputs);
            protectedTargets.AddRange(_plan?.Lists ?? Array.Empty<string>());
            protectedTargets.AddRange(_run.Libraries.Select(l => l.Path));
            OutputGuard.EnsureDestination(input, protectedTargets);
            ReportWriters.Save(
                ReportBuilder.LibraryVerification(_run, ReportOptions.Default),
                path, format, _settings.Colours, 3);

            StatusText = Format(Strings.Verification_Saved, path);
            return true;
        }
        catch (UnsafeOutputException)
        {
            StatusText = Strings.Output_UnsafeDestination;
            return false;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            StatusText = Format(Strings.Verification_SaveFailed, exception.Message);
            return false;
        }
    }

    private static string Format(string format, params object[] arguments)
        => string.Format(CultureInfo.CurrentCulture, format, arguments);
}
