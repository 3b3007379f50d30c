using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using PrineVik.App.Commands;
using PrineVik.App.Controls;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.App.Shell;
using PrineVik.App.Themes;
using PrineVik.App.ViewModels;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Hosting;
using PrineVik.Core.Reporting;
using PrineVik.Core.Selection;
using System.Text.Json;
using PrineVik.Core.Parsing;
using System.Threading.Tasks;
using PrineVik.Core.Settings;
using PrineVik.Core.SourceControl;
using System.Windows.Threading;
using System.Security.Principal;
using PrineVik.Licensing;

namespace PrineVik.App.Views;
/// <summary>
/// The application window: a menu, a toolbar, a tab strip of documents, and a status bar.
///
/// Dropping a comparison on the window compares it; dropping anything else on an open tab is fed to it.
/// </summary>
public partial class MainWindow : Window
{
    private readonly ShellViewModel _model;
    private DocumentViewModel? _front;
    private string? _openAtExitFile;
    private bool _sdi;
    private bool _sdiClosed;
    private string? _lastSelectionFile;
    private readonly Dictionary<ICommand, ICommand> _own = [];
    private readonly Dictionary<DocumentViewModel, FileSelection> _reopenable = [];
    internal RecentComparisons Recent
    {
        get => _recent;
        set
        {
            // A null list is refused outright, and the menu is rebuilt at once so it never shows
            // entries from the list being replaced.
            _recent = value ?? throw new ArgumentNullException(nameof(value));
            ShowRecent();
        }
    }
    internal string? SettingsPath { get; set; }
    private RecentComparisons _recent = new();
    internal IToolRegistry ToolRegistry { get; set; } = new WindowsToolRegistry();
    internal IntegrationStore Integrations { get; set; } = new();
    /// <summary>
    /// Opens an address in the user's browser. Overridable so the command's failure path can be driven
    /// without starting one.
    /// </summary>
    internal Action<Uri> OpenDownloadPage { get; set; } = address =>
    {
        try
        {
            Process.Start(new ProcessStartInfo(address.AbsoluteUri) { UseShellExecute = true })?.Dispose();
        }
        catch (Win32Exception)
        {
            // No handler for web addresses, or the handler was refused. Nothing useful to tell the
            // user.
        }
    };
    // Commands whose owner is the open document rather than the shell. They sit on the toolbar and
    // come and go as the active document changes.
    private readonly List<FrameworkElement> _documentCommands = [];
    public MainWindow(ShellViewModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // The model is stored before anything else, because BindCommands, ShowRecent and the
        // handlers below all read it.
        _model = model;
        InitializeComponent();
        // The data context is set after InitializeComponent, so the status text and tab bindings
        // resolve against this model.
        DataContext = model;
        ThemeManager.Register(this);
        WindowMemory.Track(this, "Main");
        BindCommands();
        ShowRecent();
        // Documents already open when the window is built get the discard question too; the
        // handler below only sees documents added later.
        foreach (var document in _model.Documents)
        {
            AskBeforeDiscarding(document);
        }
        // Added documents get the discard question. Removed documents leave the reopenable map, so
        // a closed tab is never what gets saved for the next start.
        _model.Documents.CollectionChanged += (_, e) =>
        {
            foreach (var document in e.NewItems?.OfType<DocumentViewModel>() ?? [])
            {
                AskBeforeDiscarding(document);
            }
            foreach (var document in e.OldItems?.OfType<DocumentViewModel>() ?? [])
            {
                // Removing a document that was never reopenable does nothing.
                _reopenable.Remove(document);
            }
        };
        _model.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(ShellViewModel.Active))
            {
                return;
            }
            // Remember the last active tab that can be reopened.
            var active = _model.Active;
            // Only reopenable tabs are remembered as the front tab. Switching to a report or a
            // line comparison keeps the previous comparison as the one to restore.
            if (active is not null && _reopenable.ContainsKey(active))
            {
                _front = active;
            }
        };
        // The toolbar is filled once for whatever is active now; the handler below keeps it in
        // step afterwards.
        ShowDocumentCommands();
        _model.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ShellViewModel.Active))
            {
                ShowDocumentCommands();
            }
        };
        DragOver += OnDragOver;
        Drop += OnDrop;
        Closing += OnClosing;
        // The open comparison is saved only once the window has really closed, so a close
        // cancelled in OnClosing saves nothing.
        Closed += (_, _) => RememberWhatIsOpen();
        _model.LicenceRequired += (_, _) => ShowLicence();
        // When the licence the application was using stops being found, the window is the first
        // surface the user is looking at, so that is where the reason has to appear.
        var wasLicensed = _model.IsLicensed;
        _model.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(ShellViewModel.IsLicensed))
            {
                return;
            }
            var licensed = _model.IsLicensed;
            // No second licence screen opens while one is already showing.
            if (wasLicensed && !licensed && !_showingLicence)
            {
                // This is deferred to Background priority so the property-change notification
                // finishes before a modal screen blocks the dispatcher.
                Dispatcher.BeginInvoke(ShowLicence, DispatcherPriority.Background);
            }
            // This is updated on every change, so regaining the licence and losing it again shows
            // the screen again.
            wasLicensed = licensed;
        };
    }
    private void RememberWhatIsOpen()
    {
        // Single-document sessions never save or forget the last selection.
        if (_sdi)
        {
            return;
        }
        // Fall back from the active tab to the last front tab that can be reopened, and from that to
        // the last such tab that is still open.
        var active = _model.Active is not null && _reopenable.ContainsKey(_model.Active)
                ? _model.Active
                : _front is not null && _reopenable.ContainsKey(_front)
                ? _front
                : _model.Documents.LastOrDefault(_reopenable.ContainsKey);
        // When no reopenable tab is left, the saved selection is removed, so the next start does
        // not restore something the user closed.
        if (active is null)
        {
            LastSelection.Forget(OpenAtExitFile);
            return;
        }
        LastSelection.Save(_reopenable[active], OpenAtExitFile);
    }
    private void Reopenable(DocumentViewModel document, FileSelection selection)
    {
        _reopenable[document] = selection;
        if (ReferenceEquals(_model.Active, document))
        {
            _front = document;
        }
    }
    internal string? OpenAtExitFile
    {
        get => _openAtExitFile ?? LastSelection.OpenAtExitPath;
        set => _openAtExitFile = value;
    }
    private void OnClosing(object? sender, CancelEventArgs e)
    {
        // Only the first document with unsaved changes is asked about. When the user confirms, the
        // remaining checks below still run.
        var modified = _model.Documents.FirstOrDefault(document => document.HasUnsavedChanges);
        if (modified is not null && !Confirm(modified.UnsavedChangesPrompt))
        {
            e.Cancel = true;
            return;
        }
        // The exit confirmation comes after the unsaved-changes question, so a user who refuses
        // the first is not asked the second.
        if (_model.Settings.General.ConfirmOnExit && !Confirm(Strings.Shell_ConfirmExit))
        {
            e.Cancel = true;
            return;
        }
        // A tab that refuses closing cancels the rest.
        foreach (var document in _model.Documents.ToArray())
        {
            if (!document.RequestClose())
            {
                // Tabs that agreed before the refusal have already been asked. Only the window
                // close itself is cancelled.
                e.Cancel = true;
                return;
            }
        }
    }
    /// <summary>
    /// Asks a yes-or-no question and returns whether the answer was yes. Overridable so the confirmed
    /// paths can be driven without a dialog in front of the test host.
    /// </summary>
    internal Func<string, bool>? Ask { get; set; }
    private void AskBeforeDiscarding(DocumentViewModel document)
    {
        // Only file comparisons and three-way merges get a discard question. Other document kinds
        // keep whatever they already had.
        switch (document)
        {
            case FileCompareDocument file:
                file.ConfirmDiscard = () => Confirm(file.UnsavedChangesPrompt);
                break;
            case ThreeWayMergeDocument merge:
                merge.ConfirmDiscard = () => Confirm(merge.UnsavedChangesPrompt);
                break;
        }
    }
    private bool Confirm(string question)
    {
        // The Ask seam, when set, replaces the message box entirely.
        if (Ask is not null)
        {
            return Ask(question);
        }
        // Only Yes counts as consent; closing the box counts as No.
        return MessageBox.Show(this, question, Strings.Shell_Title,
            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }
    /// <summary>
    /// Shows a single notification. Overridable so those paths can be driven without a dialog in front
    /// of the test host.
    /// </summary>
    internal Action<string>? Tell { get; set; }
    private void Inform(string message, MessageBoxImage image)
    {
        // The Tell seam, when set, receives only the text; the icon is dropped.
        if (Tell is not null)
        {
            Tell(message);
            return;
        }
        MessageBox.Show(this, message, Strings.Shell_Title, MessageBoxButton.OK, image);
    }
    /// <summary>
    /// Compares what was dropped, or routes it to the open tab.
    ///
    /// A comparison (file 1, file 2, and optionally a base) starts a tab of its own. Anything else is
    /// offered to the active tab first.
    /// </summary>
    internal void Dropped(IReadOnlyList<string> paths)
    {
        ArgumentNullException.ThrowIfNull(paths);
        // Paths that no longer exist are dropped first. The counts below are of what is still
        // there, so dropping three files of which one has vanished is treated as a pair.
        var accepted = paths
            .Where(path => File.Exists(path) || Directory.Exists(path))
            .ToArray();
        // The licence gate has to run before the drop is routed anywhere.
        if (_model.RefuseUnlicensed())
        {
            return;
        }
        // A verification tab takes any number of files or folders, so it is checked before the
        // pair-only folder rule.
        if (_model.Active is LibraryVerificationDocument verification && accepted.Length > 0)
        {
            // Dropping onto a verification tab adds what was dropped to its inputs.
            verification.AddAsync(accepted);
            return;
        }
        // A folder among anything but a pair is refused.
        if (accepted.Length != 2 && accepted.Any(Directory.Exists))
        {
            _model.StatusText = Strings.Shell_DropRejected;
            return;
        }
        switch (accepted.Length)
        {
            case 0:
                // Nothing that is still there to act on.
                _model.StatusText = Strings.Shell_DropRejected;
                return;
            // Guards are tried in order: a selection file wins over a library when a path could
            // match both.
            case 1 when IsSelection(accepted[0]):
                // A saved selection: handed to the selection page when its tab is open, compared when it
                // is not.
                if (_model.Active is FileSelectionDocument)
                {
                    // This loads the selection into the page for editing instead of running it.
                    OpenSelection(accepted[0]);
                }
                else
                {
                    CompareSelection(accepted[0]);
                }
                return;
            case 1 when IsLibrary(accepted[0]):
                OpenLibrary(accepted[0]);
                return;
            // A single file that is neither a selection nor a library has nothing to be compared
            // against.
            case 1:
                _model.StatusText = Strings.Shell_DropRejected;
                return;
            case 2:
                // The first dropped path is the old side and the second the new side, in the order
                // the drop supplied them.
                Compare(accepted[0], accepted[1]);
                return;
            case 3:
                // Old, base and new, in that order: the dialog opens with them filled in for a
                // three-way merge.
                var triple = new NewComparisonViewModel(_recent.Pairs, _model.Settings, _recent.Triples)
                {
                    Kind = ComparisonKind.ThreeWay,
                    OldPath = accepted[0],
                    BasePath = accepted[1],
                    NewPath = accepted[2]
                };
                // The modal dialog is deferred until the application is idle, so the drag-and-drop
                // operation has returned before the dialog blocks.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () =>
                {
                    if (AskFor(triple))
                    {
                        Accept(triple);
                    }
                });
                return;
            default:
                _model.StatusText = Strings.Shell_DropTooMany;
                break;
        }
    }
    /// <summary>
    /// Opens what the command line asked for.
    /// </summary>
    internal void Open(StartupArguments startup)
    {
        ArgumentNullException.ThrowIfNull(startup);
        // A refused command file ends start-up here, before single-document mode and before the
        // saved selection is restored.
        if (startup.RefusedCommandFile is { } refusedFile)
        {
            _model.StatusText = Format(Strings.Shell_NotACommandFile, Path.GetFileName(refusedFile));
            return;
        }
        // Single-document mode is entered before any document opens, so the first tab already has
        // its header hidden.
        if (startup.Sdi)
        {
            EnterSdi();
        }
        switch (startup.Mode)
        {
            // A merge needs both files. The base may be null and is passed on as it is.
            case StartupMode.ThreeWay when startup.File1 is { } oldFile && startup.File2 is { } latestFile:
                var merge = new ThreeWayMergeDocument(_model.Settings, oldFile, startup.Base, latestFile)
                {
                    SaveAsPath = startup.SaveAs,
                    Detect = startup.Detect
                };
                StartMerge(merge);
                return;
            case StartupMode.LoadFile when startup.SelectionFile is { } selectionFile:
                CompareSelection(selectionFile);
                return;
            // The guard applies to both modes: TwoWay or Studio with two files is compared directly.
            case StartupMode.TwoWay or StartupMode.Studio when startup.File1 is { } oldFile && startup.File2 is { } latestFile:
                Compare(oldFile, latestFile, startup.Detect, startup.SaveAs);
                return;
            // TwoWay given only one file reports the problem and restores nothing. Any other
            // incomplete mode falls through to the start-up sheet.
            case StartupMode.TwoWay when startup.File1 is not null || startup.File2 is not null:
                _model.StatusText = Strings.Shell_StartupNeedsTwoFiles;
                return;
        }
        OpenWhateverStartsWith();
    }
    /// <summary>
    /// One main window with one document.
    /// </summary>
    private void EnterSdi()
    {
        // Entering twice would add a second set of handlers.
        if (_sdi)
        {
            return;
        }
        _sdi = true;
        _model.SingleDocument = true;
        // This returns whether the window actually closed. A cancelled Close leaves _sdiClosed
        // false, so the caller learns the session is still open.
        _model.RequestSdiClose = () =>
        {
            Close();
            return _sdiClosed;
        };
        UpdateSdiTabHeaders();
        _model.Documents.CollectionChanged += (_, _) =>
        {
            // Once the window has closed, the tab control is no longer updated.
            if (!_sdiClosed)
            {
                UpdateSdiTabHeaders();
            }
        };
        // This runs in addition to the constructor's Closed handler, which returns early in
        // single-document mode.
        Closed += (_, _) =>
        {
            _sdiClosed = true;
            _model.RequestSdiClose = null;
            // Closing the primary closes everything else, and the application ends with its main
            // window.
            _model.EndSdiSession();
        };
    }
    /// <summary>
    /// Hides the tab headers in single-document mode while only one document is open, and restores
    /// them when more are.
    /// </summary>
    private void UpdateSdiTabHeaders()
    {
        // Headers stay hidden for zero documents as well as for one.
        if (_model.Documents.Count > 1)
        {
            // A later change to the hidden style does not reach containers that have already resolved
            // it, so restoring means clearing the local value this applied.
            Documents.ClearValue(ItemsControl.ItemContainerStyleProperty);
            return;
        }
        // The style is set as a local value, which ClearValue above removes.
        Documents.ItemContainerStyle = (Style)FindResource("Style.TabItem.Hidden");
    }
    /// <summary>
    /// The last comparison when loading the last selection is on and one was saved, otherwise the sheet
    /// the start-up setting names.
    /// </summary>
    private void OpenWhateverStartsWith()
    {
        if (_model.Settings.General.LoadLastFileSelection)
        {
            // A file path set on the window takes precedence over the default open-at-exit
            // location.
            var saved = LastSelection.Load(OpenAtExitFile);
            // A saved selection with both sides empty is ignored, and the start-up sheet opens
            // instead.
            if (saved is not null && (saved.Old.Count > 0 || saved.New.Count > 0))
            {
                Route(saved);
                return;
            }
        }
        // Any other start-up setting opens nothing.
        switch (_model.Settings.General.StartupSheet)
        {
            case Core.Settings.StartupSheet.FileSelection:
                OpenFileSelection();
                break;
            case Core.Settings.StartupSheet.ThreeWayCompare:
                OpenThreeWay();
                break;
        }
    }
    internal string? LastSelectionFile
    {
        get => _lastSelectionFile;
        set => _lastSelectionFile = value;
    }
    private void OnDragOver(object sender, DragEventArgs e)
    {
        // Copy is offered for any file drop, even before the paths are checked. Dropped decides
        // what to accept.
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }
    private void OnDrop(object sender, DragEventArgs e)
    {
        // Drops that are not file lists are left unhandled.
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] paths)
        {
            return;
        }
        Dropped(paths);
        e.Handled = true;
    }
    /// <summary>
    /// New comparison: the comparison dialog, opening the tab it was left with.
    /// </summary>
    private void NewComparison(ComparisonKind kind)
    {
        // The recent pairs and triples are handed over so the dialog can offer them.
        var model = new NewComparisonViewModel(_recent.Pairs, _model.Settings, _recent.Triples) { Kind = kind };
        if (!AskFor(model))
        {
            return;
        }
        Accept(model);
    }
    /// <summary>
    /// Shows the comparison dialog and returns whether the user accepted it. Overridable so the
    /// accepted paths can be driven without a window in front of the test host.
    /// </summary>
    internal Func<NewComparisonViewModel, bool>? AskForComparison { get; set; }
    /// <summary>
    /// When the seam is set, its answer decides. ShowDialog returns a nullable value, so a closed
    /// dialog counts as not accepted.
    /// </summary>
    private bool AskFor(NewComparisonViewModel model) =>
        AskForComparison?.Invoke(model)
        ?? new NewComparisonDialog(model) { Owner = this }.ShowDialog() == true;
    /// <summary>
    /// Opens what the dialog was left with: a three-way merge or a two-way comparison.
    /// </summary>
    internal void Accept(NewComparisonViewModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        Accept(model.Kind, model.OldPath, model.BasePath, model.NewPath);
    }
    internal void Accept(ComparisonKind kind, string oldPath, string basePath, string newPath)
    {
        // Anything other than ThreeWay is compared as a pair, and the base path is ignored.
        if (kind == ComparisonKind.ThreeWay)
        {
            StartMerge(new ThreeWayMergeDocument(_model.Settings, oldPath, basePath, newPath));
            return;
        }
        Compare(oldPath, newPath);
    }
    private void StartMerge(ThreeWayMergeDocument merge)
    {
        // The handler is attached before Open, so even a merge that fails to open is subscribed.
        merge.LineCompareRequested += OnLineCompareRequested;
        if (!_model.Open(merge))
        {
            return;
        }
        // A merge is remembered only after it opened. Its three paths are stored as old, base,
        // new.
        Remember(RecentEntry.ThreeWay(merge.File1Path, merge.BasePath, merge.File2Path));
        // The comparison starts without being awaited; its progress and errors belong to the
        // document.
        merge.CompareCommand.ExecuteAsync(null);
    }
    /// <summary>
    /// Starts a comparison and returns whether one was opened: two libraries, or a folder on either
    /// side, open a summary; anything else opens a two-file comparison tab.
    /// </summary>
    private bool Compare(string oldPath, string newPath, DetectMode detect = DetectMode.None, string? saveAs = null,
        bool remember = true)
    {
        // A library this install cannot read is refused before the library check, which looks only
        // at the extension.
        if (ForeignLibrary(oldPath, newPath))
        {
            return false;
        }
        // Both sides must be libraries. One library against a plain file goes on to the file
        // comparison below.
        if (IsLibrary(oldPath) && IsLibrary(newPath))
        {
            if (!OpenSummary(new FileSelection { Old = [oldPath], New = [newPath] }))
            {
                return false;
            }
            if (remember)
            {
                Remember(RecentEntry.Pair(oldPath, newPath));
            }
            return true;
        }
        // A folder on either side becomes a folder summary, one row per file.
        if (Directory.Exists(oldPath) || Directory.Exists(newPath))
        {
            if (!OpenSummary(new FileSelection { Old = [oldPath], New = [newPath] }))
            {
                return false;
            }
            if (remember)
            {
                Remember(RecentEntry.Folders(oldPath, newPath));
            }
            return true;
        }
        // The Target calls split an address naming an entry inside a container into the container
        // path and the entry name.
        var document = new FileCompareDocument(_model.Settings, Target(oldPath), Target(newPath)) { Detect = detect, SaveAsPath = saveAs };
        document.LineCompareRequested += OnLineCompareRequested;
        if (!_model.Open(document))
        {
            // Only what opened is remembered.
            return false;
        }
        // Remember is false when a saved selection is recorded by its file instead.
        if (remember)
        {
            Remember(RecentEntry.Pair(oldPath, newPath));
        }
        var selection = new FileSelection { Old = [oldPath], New = [newPath] };
        Reopenable(document, selection);
        // Single-document sessions do not overwrite the saved selection.
        if (!_sdi)
        {
            LastSelection.Save(selection, _lastSelectionFile);
        }
        document.CompareCommand.ExecuteAsync(null);
        return true;
    }
    /// <summary>
    /// A comparison target from an input address: the container and, when the address names one, the
    /// entry inside it.
    /// </summary>
    private static CompareTarget Target(string path)
    {
        var address = InputAddress.Parse(path);
        return new CompareTarget(address.ContainerPath, address.EntryName);
    }
    /// <summary>
    /// Shows one row of a comparison as a line comparison.
    /// </summary>
    private void OnLineCompareRequested(object? sender, DiffRow row)
    {
        // A file comparison not yet compared, like any other sender, falls back to plain text.
        var language = sender switch
        {
            FileCompareDocument { Comparison: { } comparison } => comparison.New.Tokenizer.Language,
            ThreeWayMergeDocument merge => merge.Tokenizer.Language,
            _ => "text"
        };
        // Clicking another row while a line comparison is active replaces its text rather than
        // opening a second one.
        if (_model.Active is LineCompareDocument open)
        {
            open.LoadPair(row.OldText, row.NewText, language);
            return;
        }
        // The language given at creation is replaced by LoadPair straight after the tab opens.
        var document = new LineCompareDocument(_model.Settings, null, null, "powerscript");
        if (!_model.Open(document))
        {
            return;
        }
        document.LoadPair(row.OldText, row.NewText, language);
    }
    private void OpenThreeWay()
    {
        // A merge that can reload the last comparison starts at once; otherwise the dialog opens with
        // whatever was restored filled in.
        var merge = new ThreeWayMergeDocument(_model.Settings, null, null, null, null);
        if (merge.CanReloadLastCompare)
        {
            StartMerge(merge);
        }
        else
        {
            // When a restore happened but cannot be compared, the merge's message is shown before
            // the dialog asks for the rest.
            if (merge.RestoredLastCompare)
            {
                _model.StatusText = merge.StatusText;
            }
            var model = new NewComparisonViewModel(_recent.Pairs, _model.Settings, _recent.Triples)
            {
                Kind = ComparisonKind.ThreeWay,
                OldPath = merge.File1Path,
                BasePath = merge.BasePath,
                NewPath = merge.File2Path
            };
            // The dialog is deferred until idle, so it opens after start-up has finished laying
            // out the window.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () =>
            {
                if (AskFor(model))
                {
                    Accept(model);
                }
            });
        }
    }
    /// <summary>
    /// Opens a document as a tab.
    /// </summary>
    private void Open(DocumentViewModel document)
    {
        _model.Open(document);
    }
    /// <summary>
    /// True when a path names a library this install cannot read; the status bar then names it.
    /// </summary>
    private bool ForeignLibrary(params IReadOnlyList<string> paths)
    {
        foreach (var path in paths)
        {
            if (!SupportedInputs.IsForeignLibrary(path))
            {
                continue;
            }
            // The status shows the container's file name, not the entry address.
            var container = InputAddress.Parse(path).ContainerPath;
            _model.StatusText = Format(Strings.Shell_NotALibrary, Path.GetFileName(container));
            return true;
        }
        return false;
    }
    /// <summary>
    /// A .pbl or a .pbd.
    /// </summary>
    private static bool IsLibrary(string path)
    {
        // The comparison ignores case, so "A.PBL" counts. A path without an extension yields an
        // empty string and is not a library.
        var extension = Path.GetExtension(path).ToLowerInvariant();
        return extension is ".pbl" or ".pbd";
    }
    /// <summary>
    /// Runs a selection: one pair of files is compared directly, anything else opens a summary.
    /// </summary>
    private bool Route(FileSelection selection, bool remember = true)
    {
        // For example, one old file and one new file go straight to a file comparison; two files
        // on either side, or a library or folder, open a summary of the selection as saved.
        if (selection.IsSinglePair && !selection.Old.Concat(selection.New).Any(path => IsLibrary(path) || Directory.Exists(path)))
        {
            return Compare(selection.Old[0], selection.New[0], remember: remember);
        }
        // A summary does not take the remember flag and never adds a recent entry itself; it
        // refuses a foreign library as Compare does.
        return !ForeignLibrary([.. selection.Old, .. selection.New]) && OpenSummary(selection);
    }
    /// <summary>
    /// Opens the summary for one selection and returns whether it was opened.
    /// </summary>
    private bool OpenSummary(FileSelection selection)
    {
        var summary = new CompareSummaryDocument(_model.Settings, selection);
        // The handlers capture this summary, so drill-downs and reports open as its details.
        summary.DrillDownRequested += (_, e) => OpenDrillDown(summary, e);
        summary.ReportRequested += (_, e) => OpenSummaryReport(summary, selection, e);
        if (!_model.Open(summary))
        {
            return false;
        }
        // Only a summary that opened is made reopenable and saved as the last selection.
        Reopenable(summary, selection);
        if (!_sdi)
        {
            LastSelection.Save(selection, _lastSelectionFile);
        }
        summary.CompareCommand.ExecuteAsync(null);
        return true;
    }
    /// <summary>
    /// Builds a report from the rows a summary hands over and opens it in a viewer tab.
    /// </summary>
    private void OpenSummaryReport(CompareSummaryDocument source, FileSelection selection, SummaryReportEventArgs e)
    {
        // An empty side yields an empty path, and the report is still built.
        var oldPath = selection.Old.Count > 0 ? selection.Old[0] : string.Empty;
        var newPath = selection.New.Count > 0 ? selection.New[0] : string.Empty;
        // The report is built from the rows the summary hands over, not by comparing the libraries
        // again.
        var comparison = new LibraryComparison(oldPath, newPath, source.Mode,
            [.. e.Rows.Select(AsEntry)], e.Counts);
        var report = e.Kind == SummaryReportKind.ChangesOnly
            ? ReportBuilder.ComparisonChanges(comparison, null)
            : ReportBuilder.Comparison(comparison, null);
        _model.OpenReport(new ReportViewerDocument(_model.Settings, report), source);
    }
    private static EntryComparison AsEntry(SummaryRow row) =>
        new(row.Name, row.Old?.Name, row.New?.Name, row.Status, row.TypeLabel,
            row.OldSize, row.NewSize, row.OldModified, row.NewModified);
    /// <summary>
    /// Shows one summary row as its own file comparison, opened as a detail of the summary.
    /// </summary>
    private void OpenDrillDown(CompareSummaryDocument source, SummaryDrillDownEventArgs e)
    {
        // The row must still be in the summary's current comparison. A row from an earlier run of
        // the same summary is ignored, and so is a row missing either side.
        if (!e.Row.CanDrillDown
            || source.Comparison?.Rows.Contains(e.Row) != true
            || e.Row.Old is not { } oldTarget
            || e.Row.New is not { } newTarget)
        {
            return;
        }
        var document = new FileCompareDocument(_model.Settings, oldTarget, newTarget);
        document.LineCompareRequested += OnLineCompareRequested;
        // The drill-down opens as a detail of the summary, and it is not made reopenable.
        if (!_model.OpenDetail(document, source))
        {
            return;
        }
        document.CompareCommand.ExecuteAsync(null);
    }
    private void OpenLibrary()
    {
        var dialog = Dialogs.WithFavourites(new OpenFileDialog
        {
            Title = Strings.Library_OpenTitle,
            Filter = Strings.Library_Filter
        }, _model.Settings);
        if (dialog.ShowDialog(this) != true)
        {
            return;
        }
        OpenLibrary(dialog.FileName);
    }
    /// <summary>
    /// The task is discarded; errors stay with the document.
    /// </summary>
    internal void OpenLibrary(string path) =>
        _ = OpenLibraryAsync(path, false);
    internal async Task<LibraryDocument?> OpenLibraryAsync(string path, bool validate)
    {
        if (ForeignLibrary(path))
        {
            return null;
        }
        var document = new LibraryDocument(_model.Settings, path) { ChooseExportFolder = AskForExportFolder };
        if (!_model.Open(document))
        {
            return null;
        }
        await document.OpenCommand.ExecuteAsync(null);
        // Validation runs only when the library was actually read.
        if (validate && document.IsRead)
        {
            await document.ValidateCommand.ExecuteAsync(null);
        }
        return document;
    }
    /// <summary>
    /// A fresh verification screen with the given paths as its input list; Verify runs at once when
    /// there is one.
    /// </summary>
    internal LibraryVerificationDocument? OpenVerification(IReadOnlyList<string> paths)
    {
        ArgumentNullException.ThrowIfNull(paths);
        var document = new LibraryVerificationDocument(_model.Settings, paths)
        {
            ChooseFiles = AskForLibraries,
            ChooseFolder = AskForLibraryFolder,
            ChooseReportFile = AskForVerificationReport
        };
        // A library row opens the library in its own tab and validates it.
        document.OpenLibraryRequested += (_, path) =>
        {
            _ = OpenLibraryAsync(path, validate: true);
        };
        if (!_model.Open(document))
        {
            return null;
        }
        // Verification starts at once only when there is something to verify. An empty list waits
        // for the user to add inputs.
        if (document.HasInputs)
        {
            document.VerifyCommand.ExecuteAsync(null);
        }
        return document;
    }
    private IReadOnlyList<string>? AskForLibraries()
    {
        var dialog = Dialogs.WithFavourites(new OpenFileDialog
        {
            Title = Strings.Verification_AddFilesTitle,
            Filter = Strings.Verification_Filter,
            Multiselect = true
        }, _model.Settings);
        return dialog.ShowDialog(this) == true ? dialog.FileNames : null;
    }
    private string? AskForLibraryFolder()
    {
        var dialog = Dialogs.WithFavourites(new OpenFolderDialog
        {
            Title = Strings.Verification_AddFolderTitle
        }, _model.Settings);
        return dialog.ShowDialog(this) == true ? dialog.FolderName : null;
    }
    private string? AskForVerificationReport()
    {
        var dialog = Dialogs.WithFavourites(new SaveFileDialog
        {
            Title = Strings.Verification_SaveTitle,
            Filter = Strings.Verification_SaveFilter,
            DefaultExt = "md"
        }, _model.Settings);
        return dialog.ShowDialog(this) == true ? dialog.FileName : null;
    }
    /// <summary>
    /// Asks where an exported library lands.
    /// </summary>
    private string? AskForExportFolder()
    {
        var dialog = Dialogs.WithFavourites(
            new OpenFolderDialog { Title = Strings.Library_ExportTitle }, _model.Settings);
        return dialog.ShowDialog(this) == true ? dialog.FolderName : null;
    }
    /// <summary>
    /// Opens the file selection tab, or switches to the one already open.
    /// </summary>
    internal FileSelectionDocument? OpenFileSelection()
    {
        // There is at most one selection page; a second request switches to it.
        var existing = _model.Documents.OfType<FileSelectionDocument>().FirstOrDefault();
        if (existing is not null)
        {
            _model.Active = existing;
            return existing;
        }
        var document = new FileSelectionDocument(_model.Settings, _lastSelectionFile);
        document.CompareRequested += (_, selection) =>
        {
            // A saved, unchanged selection is remembered by its file; anything else by what it
            // compares.
            var imported = document.IsDirty ? null : document.Path;
            // The selection file is added to the recent list only after its comparison opened.
            if (Route(selection, remember: imported is null) && imported is not null)
            {
                Remember(RecentEntry.Selection(imported));
            }
        };
        // Ask before opening a file over a layout that has changed.
        document.ConfirmDiscard = () => Confirm(document.UnsavedChangesPrompt);
        // The Verify button hands the selected libraries over without a file dialog.
        document.VerifyRequested += (_, paths) => OpenVerification(paths);
        if (!_model.Open(document))
        {
            return null;
        }
        return document;
    }
    /// <summary>
    /// Whether a path is a selection file.
    /// </summary>
    private static bool IsSelection(string path) => FileSelection.IsSelectionPath(path);
    /// <summary>
    /// The dialog that lists the saved selections for choosing from.
    /// </summary>
    internal OpenFileDialog SelectionDialog()
    {
        var dialog = new OpenFileDialog
        {
            Title = Strings.Selection_OpenTitle,
            Filter = Format(Strings.Selection_OpenFilter, ".prinevik-sel", ".pfs"),
            InitialDirectory = _model.Settings.Folders.SelectionFolder ?? string.Empty
        };
        return Dialogs.WithFavourites(dialog, _model.Settings);
    }
    private void OpenSelection()
    {
        var dialog = SelectionDialog();
        if (dialog.ShowDialog(this) != true)
        {
            return;
        }
        OpenSelection(dialog.FileName);
    }
    /// <summary>
    /// Loads a selection into the selection page, opening the page when it is not open yet.
    /// </summary>
    internal void OpenSelection(string path)
    {
        var selection = ReadSelection(path);
        if (selection is null)
        {
            return;
        }
        var page = OpenFileSelection();
        if (page is null)
        {
            return;
        }
        // Made active again because an already-open page is returned as it stands, and the load
        // should land in front of the user.
        _model.Active = page;
        page.Load(selection, path);
    }
    /// <summary>
    /// Runs a saved selection and, when it opened, remembers it by its file rather than by what it
    /// compares.
    /// </summary>
    internal void CompareSelection(string path)
    {
        var selection = ReadSelection(path);
        if (selection is null)
        {
            return;
        }
        if (Route(selection, remember: false))
        {
            Remember(RecentEntry.Selection(path));
        }
    }
    private FileSelection? ReadSelection(string path)
    {
        FileSelection selection;
        try
        {
            // Only read, parse and access failures are reported in the status bar. Other
            // exceptions propagate.
            selection = FileSelection.Load(path);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            _model.StatusText = Format(Strings.Selection_OpenFailed, path, ex.Message);
            return null;
        }
        // A selection that loads but names nothing is refused, so an empty summary never opens.
        if (selection.IsEmpty)
        {
            _model.StatusText = Format(Strings.Selection_Empty, path);
            return null;
        }
        return selection;
    }

    private void Remember(RecentEntry entry)
    {
        _recent.Add(entry);
        ShowRecent();
    }
    /// <summary>
    /// Re-lists the recent comparisons after one is added or the list is replaced.
    /// </summary>
    private void ShowRecent()
    {
        // The menu is rebuilt from scratch every time, so entries and their click handlers are
        // never duplicated.
        RecentMenu.Items.Clear();
        if (_recent.Entries.Count == 0)
        {
            RecentMenu.Items.Add(new MenuItem { Header = Strings.Shell_RecentEmpty, IsEnabled = false });
            return;
        }
        foreach (var entry in _recent.Entries)
        {
            // Each click handler reopens its own entry.
            var captured = entry;
            // Underscores doubled, so one in a path is not read as an access key.
            var item = new MenuItem
            {
                Header = RecentHeader(entry).Replace("_", "__", StringComparison.Ordinal),
                ToolTip = RecentToolTip(entry)
            };
            item.Click += (_, _) => Reopen(captured);
            RecentMenu.Items.Add(item);
        }
        RecentMenu.Items.Add(new Separator());
        var clear = new MenuItem { Header = Strings.Recent_Clear };
        clear.Click += (_, _) => ClearRecent();
        RecentMenu.Items.Add(clear);
    }
    private static string RecentHeader(RecentEntry entry) => entry.Kind switch
    {
        RecentKind.Folders => Format(Strings.Recent_Folders, new RecentPair(entry.First, entry.Second).Display),
        RecentKind.Selection => Format(Strings.Recent_Selection, Path.GetFileName(entry.First)),
        RecentKind.ThreeWay => Format(Strings.Recent_ThreeWay,
            new RecentTriple(entry.First, entry.Second, entry.Third).Display),
        _ => new RecentPair(entry.First, entry.Second).Display
    };
    /// <summary>
    /// Tool tips show full paths; headers may be shortened by Display.
    /// </summary>
    private static string RecentToolTip(RecentEntry entry) => entry.Kind switch
    {
        RecentKind.Selection => entry.First,
        RecentKind.ThreeWay => Format(Strings.Recent_ThreeWayTip, entry.First, entry.Second, entry.Third),
        _ => Format(Strings.Recent_PairTip, entry.First, entry.Second)
    };
    /// <summary>
    /// Reopens a recent entry by what it recorded: a saved selection, a three-way merge, or a pair.
    /// </summary>
    internal void Reopen(RecentEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        switch (entry.Kind)
        {
            case RecentKind.Selection:
                CompareSelection(entry.First);
                break;
            case RecentKind.ThreeWay:
                Accept(ComparisonKind.ThreeWay, entry.First, entry.Second, entry.Third);
                break;
            // Pairs and folder pairs both go through Compare, which tells folders apart again on
            // its own.
            default:
                Compare(entry.First, entry.Second);
                break;
        }
    }
    /// <summary>
    /// Asks before emptying the list.
    /// </summary>
    internal void ClearRecent()
    {
        if (!Confirm(Strings.Recent_ConfirmClear))
        {
            return;
        }
        // The list is cleared only after the user agrees.
        _recent.Clear();
        ShowRecent();
    }
    private void ShowDocument(string relative, string name)
    {
        if (HelpBrowser.ShowDocument(relative))
        {
            return;
        }
        // The status bar names the document, not the path that was tried.
        _model.StatusText = Format(Strings.Document_NotFound, name);
    }
    private static string Format(string format, params object?[] arguments) =>
        string.Format(CultureInfo.CurrentCulture, format, arguments);
    private void ShowSourceControlSetup(TortoiseClient client)
    {
        new SourceControlSetupDialog(CreateSourceControlSetup(client)) { Owner = this }.ShowDialog();
    }
    internal SourceControlSetupViewModel CreateSourceControlSetup(TortoiseClient client) =>
        new(client, ToolRegistry, Integrations, Environment.ProcessPath ?? Environment.GetCommandLineArgs()[0]);
    private void ShowOptions()
    {
        var model = new OptionsViewModel(_model.Settings);
        if (new OptionsDialog(model) { Owner = this }.ShowDialog() != true)
        {
            return;
        }
        ApplyOptions(model);
    }
    /// <summary>
    /// Takes what the dialog was left with: the settings every open and future document compares with,
    /// the colours, and the saved settings file.
    /// </summary>
    internal void ApplyOptions(OptionsViewModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // The new settings replace the model's before the colours are applied, and are saved last.
        // A failed save leaves them applied for this run.
        var settings = model.ToSettings();
        _model.Settings = settings;
        ThemeManager.Apply(settings.Colours);
        StatusIcon.Apply(settings.Colours);
        Remember(settings);
    }
    /// <summary>
    /// The report commands need a comparison in the active tab.
    /// </summary>
    private bool CanReport() =>
        _model.Active is FileCompareDocument { Comparison: not null };
    /// <summary>
    /// The current script report needs a selected item that belongs to the comparison.
    /// </summary>
    private bool CanCurrentScriptReport()
    {
        if (_model.Active is not FileCompareDocument { Comparison: { } comparison, Selected: { } selected })
        {
            return false;
        }
        // Items are matched by reference, so a node from an earlier comparison of the same files
        // does not count.
        return comparison.ContentNodes().Any(node => ReferenceEquals(node, selected.Comparison));
    }
    /// <summary>
    /// Builds a report of the comparison behind the active document and puts it in a viewer tab.
    /// </summary>
    private void ShowReport(ReportKind kind)
    {
        if (_model.Active is not FileCompareDocument { Comparison: { } comparison } document)
        {
            return;
        }
        // The tabs' own labels head the report.
        var options = ReportOptions.Default with { OldLabel = document.OldLabel, NewLabel = document.NewLabel };
        // Checked again here because the command can be run from code that skips CanExecute.
        if (kind == ReportKind.CurrentScript && !CanCurrentScriptReport())
        {
            _model.StatusText = Strings.Report_SelectSourceItem;
            return;
        }
        // Any other kind falls through to the changes report.
        var report = kind switch
        {
            ReportKind.FullFile => ReportBuilder.FullFile(comparison, options),
            ReportKind.CurrentScript when document.Selected is { } selected =>
                ReportBuilder.CurrentScript(comparison, selected.Comparison, options),
            _ => ReportBuilder.FileChanges(comparison, options)
        };
        _model.OpenReport(new ReportViewerDocument(_model.Settings, report), document);
    }
    /// <summary>
    /// Opens a saved report file in a viewer tab.
    /// </summary>
    private void OpenSavedReport()
    {
        // Refused in single-document mode even when called from elsewhere.
        if (_model.SingleDocument)
        {
            _model.StatusText = Strings.Shell_SingleDocument;
            return;
        }
        var dialog = Dialogs.WithFavourites(new OpenFileDialog
        {
            Title = Strings.Report_OpenTitle,
            Filter = Strings.Report_OpenFilter
        }, _model.Settings);
        if (dialog.ShowDialog(this) != true)
        {
            return;
        }
        // An open report viewer is reused rather than another one opened.
        if (_model.Active is ReportViewerDocument active)
        {
            active.LoadSaved(dialog.FileName);
            return;
        }
        var document = new ReportViewerDocument(_model.Settings, null);
        if (!_model.Open(document))
        {
            return;
        }
        document.LoadSaved(dialog.FileName);
    }
    /// <summary>
    /// Writes changed settings, so the next document and the next run compare with them.
    /// </summary>
    private void Remember(PrineVikSettings settings)
    {
        try
        {
            SettingsStore.Save(settings, SettingsPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A failed save is reported rather than thrown.
            _model.StatusText = Format(Strings.Shell_SettingsNotSaved, SettingsPath ?? SettingsStore.ResolvePath(false), ex.Message);
        }
    }
    /// <summary>
    /// The window's verbs. A command the window does not own goes to the active document.
    /// </summary>
    private void BindCommands()
    {
        Register(PrineVikCommands.Exit, () => Close());
        // Close Tab is registered directly because its handler needs the command parameter, which
        // Register does not pass on.
        _own[PrineVikCommands.CloseTab] = new RelayCommand(parameter =>
        {
            // A tab's own close button passes that tab; the keyboard closes the active one.
            if ((parameter is DocumentViewModel chosen ? chosen : _model.Active) is not { } document)
            {
                return;
            }
            // The single-document primary is closed without the discard question.
            if (ReferenceEquals(document, _model.SdiPrimary))
            {
                _model.Close(document);
                return;
            }
            if (document.HasUnsavedChanges && !Confirm(document.UnsavedChangesPrompt))
            {
                return;
            }
            _model.Close(document);
        }, parameter => parameter is DocumentViewModel || _model.Active is not null);
        Register(PrineVikCommands.NextTab, () => _model.Step(1), () => _model.HasDocuments);
        Register(PrineVikCommands.PreviousTab, () => _model.Step(-1), () => _model.HasDocuments);
        Register(PrineVikCommands.NewComparison, Licensed(() => NewComparison(ComparisonKind.TwoWay)));
        Register(PrineVikCommands.OpenLibrary, Licensed(OpenLibrary));
        Register(PrineVikCommands.VerifyLibraries, Licensed(() => OpenVerification([])));
        Register(PrineVikCommands.LineCompare, Licensed(() =>
            Open(new LineCompareDocument(_model.Settings, null, null, "powerscript"))));
        Register(PrineVikCommands.ClipboardCompare, Licensed(() =>
            Open(new ClipboardCompareDocument(_model.Settings))));
        // Options, help, updates and source-control setup are not behind the licence gate.
        Register(PrineVikCommands.Options, ShowOptions);
        Register(PrineVikCommands.SetUpTortoiseGit, () => ShowSourceControlSetup(TortoiseClient.TortoiseGit));
        Register(PrineVikCommands.SetUpTortoiseSvn, () => ShowSourceControlSetup(TortoiseClient.TortoiseSvn));
        // Focuses the current tab's search box.
        Register(ApplicationCommands.Find, FocusSearchBox, () => SearchBox() is not null);
        Register(PrineVikCommands.FileSelection, Licensed(() => OpenFileSelection()));
        Register(PrineVikCommands.OpenSelection, Licensed(OpenSelection));
        Register(ApplicationCommands.Help, () =>
        {
            if (!HelpBrowser.Show(_model.Active?.HelpTopic))
            {
                _model.StatusText = Strings.Help_NotFound;
            }
        });
        Register(PrineVikCommands.HelpContents, () =>
        {
            if (!HelpBrowser.Show(null))
            {
                _model.StatusText = Strings.Help_NotFound;
            }
        });
        Register(PrineVikCommands.CliReference, () => ShowDocument("cli/README.html", Strings.Command_CliReference));
        Register(PrineVikCommands.ReleaseNotes, () => ShowDocument("release-notes.html", Strings.Command_ReleaseNotes));
        Register(PrineVikCommands.KeyboardShortcuts, () => Show(InfoWindow.Shortcuts()));
        Register(PrineVikCommands.StatusIconLegend, () => Show(InfoWindow.Legend()));
        Register(PrineVikCommands.About, () => Show(InfoWindow.About()));
        Register(PrineVikCommands.Licence, () => ShowLicence());
        Register(PrineVikCommands.CheckForUpdates, () => CheckForUpdatesAsync(announceNothingNew: true));
        Register(PrineVikCommands.ReportProblem, ShowReportProblem);
        Register(PrineVikCommands.FullFileReport, () => ShowReport(ReportKind.FullFile), CanReport);
        Register(PrineVikCommands.FileChangesReport, () => ShowReport(ReportKind.FileChanges), CanReport);
        Register(PrineVikCommands.CurrentScriptReport, () => ShowReport(ReportKind.CurrentScript), CanCurrentScriptReport);
        // Unavailable in single-document mode.
        Register(PrineVikCommands.OpenReport, Licensed(OpenSavedReport), () => !_model.SingleDocument);
        // Every command is bound on the window, including ones it does not own. Those are routed
        // to the active document by Handler.
        foreach (RoutedUICommand command in PrineVikCommands.All)
        {
            CommandBindings.Add(new CommandBinding(command, OnExecuted, OnCanExecute));
        }
        // Toolbar and menu states are asked again now that the bindings exist.
        CommandManager.InvalidateRequerySuggested();
    }
    /// <summary>
    /// Wraps a command so it runs only when the licence check does not refuse it.
    /// </summary>
    private Action Licensed(Action action) => () =>
    {
        if (!_model.RefuseUnlicensed())
        {
            action();
        }
    };
    private bool _showingLicence;
    /// <summary>
    /// Shows the licence screen and returns whether the application is licensed afterwards. While the
    /// screen is already showing, only the current state is returned.
    /// </summary>
    internal bool ShowLicence()
    {
        // This guards against reentry: the deferred handler in the constructor or a command may
        // arrive while the screen is open.
        if (_showingLicence)
        {
            return _model.IsLicensed;
        }
        // The view model is disposed only after the modal screen has returned.
        using var licence = new LicenceViewModel(_model.Licence, Confirm);
        var window = new LicenceWindow(licence);
        // Set before the screen shows and cleared in finally, so a screen that throws does not
        // block later ones.
        _showingLicence = true;
        try
        {
            if (ShowingLicence is { } test)
            {
                test(window);
            }
            else
            {
                Show(window);
            }
        }
        finally
        {
            _showingLicence = false;
        }
        // The state returned is the one after the screen, which may have changed it.
        return _model.IsLicensed;
    }
    /// <summary>
    /// The licence screen, replaceable so its paths can be driven without a window in front of the
    /// test host.
    /// </summary>
    internal Action<LicenceWindow>? ShowingLicence { get; set; }
    /// <summary>
    /// The compose-a-report screen, behind the same replaceable seam as the licence window.
    /// </summary>
    internal Action<ReportProblemWindow>? ShowingReportProblem { get; set; }
    /// <summary>
    /// Opens the report-a-problem screen with the build and environment details.
    /// </summary>
    internal void ShowReportProblem()
    {
        // The model is disposed when the screen returns.
        using var model = new ReportProblemViewModel(_model.Licence, CiDiagnostics.ForThisApplication(),
            MachineLicence.BuildVersion(), MachineLicence.BuildCommit(), MachineLicence.BuildChannel(),
            WindowsVersion.Describe());
        var window = new ReportProblemWindow(model);
        if (ShowingReportProblem is { } test)
        {
            test(window);
        }
        else
        {
            Show(window);
        }
    }
    /// <summary>
    /// The checks run once at start-up: an update check when one is due, then the terms approval.
    /// </summary>
    internal async Task StartupChecksAsync(bool updateCheckDue)
    {
        if (updateCheckDue)
        {
            // An automatic check stays silent unless an update is available.
            await CheckForUpdatesAsync(announceNothingNew: false);
        }
        // Terms approval comes second, so an update offer is seen before the licence screen.
        await AskForTermsApprovalAsync();
    }
    /// <summary>
    /// Asks again when the licence terms no longer match what the user approved.
    /// </summary>
    internal async Task AskForTermsApprovalAsync()
    {
        if (_showingLicence)
        {
            // A licence screen is already in front of the user.
            return;
        }
        var change = await _model.Licence.TermsAwaitingApprovalAsync();
        // Checked again after the await, because a licence screen may have opened while the terms
        // were being fetched.
        if (change is null || _showingLicence)
        {
            return;
        }
        // Opened with the change in hand, so the screen does not ask for it again.
        using var licence = new LicenceViewModel(_model.Licence, Confirm, null, change);
        var window = new LicenceWindow(licence);
        _showingLicence = true;
        try
        {
            if (ShowingLicence is { } test)
            {
                test(window);
            }
            else
            {
                Show(window);
            }
        }
        finally
        {
            _showingLicence = false;
        }
    }
    /// <summary>
    /// Asks the licence service for the newest release and reports what it found; a newer one offers
    /// its download page.
    /// </summary>
    internal async Task CheckForUpdatesAsync(bool announceNothingNew)
    {
        var result = await _model.Licence.CheckForUpdateAsync();
        // When the service does not report the running version, the build's own version is shown.
        var running = result.Current ?? MachineLicence.BuildVersion();
        switch (result.Outcome)
        {
            // An available release without a download address shows nothing.
            case UpdateOutcome.Available when result.Download is { } address:
                if (Confirm(Format(Strings.Update_Available, result.Version, running)))
                {
                    OpenDownloadPage(address);
                }
                break;
            // The cases below speak only when the user asked. A start-up check reports nothing but
            // an available update.
            case UpdateOutcome.UpToDate when announceNothingNew:
                Inform(Format(Strings.Update_UpToDate, running), MessageBoxImage.Information);
                break;
            case UpdateOutcome.ReleasesOnly when announceNothingNew:
                Inform(Format(Strings.Update_ReleasesOnly, running), MessageBoxImage.Information);
                break;
            case UpdateOutcome.Unreachable when announceNothingNew:
                Inform(Strings.Update_Unreachable, MessageBoxImage.Warning);
                break;
            case UpdateOutcome.ClockDiffers when announceNothingNew:
                Inform(Strings.Update_ClockDiffers, MessageBoxImage.Warning);
                break;
            case UpdateOutcome.NotLicensed when announceNothingNew:
                Inform(Strings.Update_NotLicensed, MessageBoxImage.Warning);
                break;
        }
    }
    private void Show(Window window)
    {
        // The owner is set so the modal window centres on this one and stays in front of it.
        window.Owner = this;
        window.ShowDialog();
    }

    /// <summary>
    /// Puts the active document's own commands on the toolbar, replacing the previous document's.
    /// </summary>
    private void ShowDocumentCommands()
    {
        // The previous document's elements are removed first, so switching tabs never leaves two
        // sets on the toolbar.
        foreach (var shown in _documentCommands)
        {
            MainToolBar.Items.Remove(shown);
        }
        _documentCommands.Clear();
        // A null active document is passed on as it is.
        foreach (var element in DocumentToolBar.Commands(_model.Active, MainToolBar))
        {
            _documentCommands.Add(element);
            MainToolBar.Items.Add(element);
        }
    }

    /// <summary>
    /// Only the active document's toolbar is searched, by element name.
    /// </summary>
    private TextBox? SearchBox() => _documentCommands.OfType<TextBox>()
        .FirstOrDefault(box => box.Name == "SearchBox");

    /// <summary>
    /// Focuses the current tab's search box, revealing it from the toolbar's overflow first when it
    /// sits there.
    /// </summary>
    private void FocusSearchBox()
    {
        if (SearchBox() is not { } box)
        {
            return;
        }
        // A visible box is focused at once.
        if (!ToolBar.GetIsOverflowItem(box))
        {
            box.Focus();
            return;
        }
        // An overflow box is revealed first. Focus waits until Input priority, so the revealed box
        // has been laid out and can take focus.
        MainToolBar.Reveal(box);
        Dispatcher.BeginInvoke(DispatcherPriority.Input, () => box.Focus());
    }

    /// <summary>
    /// Registers the window's own handler for a command. The action and its availability are separate
    /// so the CanExecute route consults the predicate.
    /// </summary>
    private void Register(ICommand command, Action execute, Func<bool>? canExecute = null)
    {
        // Registering a command again replaces the earlier handler.
        _own[command] = new RelayCommand(execute, canExecute);
    }
    /// <summary>
    /// The window's own handler for a command, when it has one; otherwise the active document's.
    /// </summary>
    private ICommand? Handler(ICommand command) =>
        _own.TryGetValue(command, out var own) ? own : _model.Resolve(command);
    /// <summary>
    /// Commands the window answers for itself, exposed so the binding route can be driven without a
    /// keyboard layout that carries every accelerator.
    /// </summary>
    internal IReadOnlyCollection<ICommand> OwnCommands => _own.Keys;
    private void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // Commands with no handler are reported unavailable rather than left to bubble further.
        e.CanExecute = Handler(e.Command)?.CanExecute(e.Parameter) ?? false;
        e.Handled = true;
    }
    private void OnExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        // Marked handled even with no handler, so the command does not route on to other bindings.
        Handler(e.Command)?.Execute(e.Parameter);
        e.Handled = true;
    }
}
