/*
 * Reads one PBL library into an in-memory list, filters that list for display, exports its source
 * entries to a folder, and validates the library. OpenAsync reads every entry on a worker thread
 * into the cache. Show rebuilds the bound Entries from the cache each time SourceOnly or Search
 * changes. Export, ExportTo and ValidateAsync each reopen the file rather than reuse the read.
 * Export and ExportTo work from the currently shown Entries, so an export follows the active
 * filter. OpenAsync and ValidateAsync hold IsBusy while they run, which the open and validate
 * commands check before they can execute.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Globalization;
using PrineVik.App.Commands;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.Core.Hosting;
using PrineVik.Core.Pbl;
using PrineVik.Core.Settings;

namespace PrineVik.App.ViewModels;

/// <summary>Human-readable name for a PowerBuilder source language.</summary>
internal static class LanguageNames
{
    /// <summary>
    /// An unrecognised key is returned unchanged, so "sql" would be shown as "sql".
    /// </summary>
    public static string For(string language) => language switch
    {
        "powerscript" => Strings.Options_Language_PowerScript,
        "datawindow" => Strings.Options_Language_DataWindow,
        "xml" => Strings.Options_Language_Xml,
        "html" => Strings.Options_Language_Html,
        "javascript" => Strings.Options_Language_JavaScript,
        "ini" => Strings.Options_Language_Ini,
        "text" => Strings.Options_Language_Text,
        _ => language,
    };
}

/// <summary>Everything stored in one PBL.</summary>
public sealed class LibraryDocument : DocumentViewModel
{
    /// <summary>
    /// The constructor always sets a non-empty path; the methods below still return early with
    /// nothing done when it is null.
    /// </summary>
    private string? _path;
    /// <summary>Every read entry, so filtering never has to reopen the file.</summary>
    private readonly List<LibraryEntry> _all = [];

    private LibraryEntry? _selected;
    /// <summary>
    /// Defaults to true, so the first Show after opening hides Resource entries.
    /// </summary>
    private bool _sourceOnly = true;
    private string _search = string.Empty;

    /// <summary>How an export folder is chosen. A delegate so the ViewModel does not touch WPF.</summary>
    public Func<string?> ChooseExportFolder { get; set; } = static () => null;

    /// <summary>
    /// Nothing is read here, so Entries stays empty until OpenAsync runs, for example through the
    /// Refresh command.
    /// </summary>
    public LibraryDocument(PrineVikSettings settings, string path)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentException.ThrowIfNullOrEmpty(path);

        Settings = settings;
        _path = path;
        Title = Path.GetFileName(path);
        OpenCommand = new AsyncRelayCommand(OpenAsync, () => !IsBusy);
        Commands[PrineVikCommands.Refresh] = OpenCommand;
        ValidateCommand = new AsyncRelayCommand(ValidateAsync, () => _path is not null && !IsBusy);
        Commands[PrineVikCommands.ValidateLibrary] = ValidateCommand;
        // The export command is enabled only while something is listed; Show calls
        // InvalidateRequerySuggested so this check is re-run after each filter change.
        Commands[PrineVikCommands.ExportObjects] = new RelayCommand(Export, () => Entries.Count > 0);
    }

    public override string IconKey => "Icon.Library";
    public override string HelpTopic => "library-access";

    public PrineVikSettings Settings { get; }

    public AsyncRelayCommand OpenCommand { get; }

    /// <summary>False for a library that could not be read.</summary>
    public bool IsRead { get; private set; }

    public ObservableCollection<LibraryEntry> Entries { get; } = [];

    public LibraryEntry? Selected { get => _selected; set => SetProperty(ref _selected, value); }

    /// <summary>Objects only, hiding generated client files. On by default.</summary>
    public bool SourceOnly
    {
        get => _sourceOnly;
        // Show runs only when SetProperty reports a change, so assigning the same value does not
        // rebuild the list.
        set { if (SetProperty(ref _sourceOnly, value)) Show(); }
    }

    /// <summary>A substring to match names against, case-insensitively.</summary>
    public string Search
    {
        get => _search;
        // A null search becomes empty, which Show treats as no name filter.
        set { if (SetProperty(ref _search, value ?? string.Empty)) Show(); }
    }

    public AsyncRelayCommand ValidateCommand { get; }

    public ObservableCollection<FindingLine> Findings { get; } = [];

    /// <summary>The summary of the open library: its flavour and counts.</summary>
    public string Summary { get; private set; } = string.Empty;

    public async Task OpenAsync()
    {
        if (_path is null)
        {
            return;
        }

        IsBusy = true;
        StatusText = Strings.Library_Opening;
        // The path is copied into a local so the worker-thread lambda does not read the field.
        var path = _path;

        try
        {
            // Reading the whole library happens off the dispatcher so a large library
            // cannot read as a hang.
            var (entries, summary) = await Task.Run(() => Read(path)).ConfigureAwait(true);

            _all.Clear();
            _all.AddRange(entries);
            Summary = summary;
            Raise(nameof(Summary));
            IsRead = true;
            Show();
        }
        catch (Exception ex) when (ex is PblException or IOException or UnauthorizedAccessException)
        {
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Library_OpenFailed, Path.GetFileName(path), ex.Message);
            // On failure both the cache and the shown list are emptied and IsRead is cleared, but
            // Summary keeps its previous text.
            _all.Clear();
            Entries.Clear();
            IsRead = false;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Runs on a worker thread and touches no instance state; the container is disposed when the
    /// method returns.
    /// </summary>
    private static (List<LibraryEntry> Entries, string Summary) Read(string path)
    {
        using var container = PblContainer.Open(path);
        var entries = new List<LibraryEntry>();
        foreach (var entry in container.SortedEntries)
        {
            // An entry's comment is only read where its recorded length is non-zero.
            var comment = entry.CommentLengthBytes > 0 ? container.ReadEntry(entry).Comment : string.Empty;
            // The timestamp is stored as UTC, which ModifiedText later formats without conversion.
            entries.Add(new(entry.Name, entry.TypeLabel, entry.Kind, entry.PayloadLength, entry.Modified.UtcDateTime, comment));
        }

        var summary = string.Format(CultureInfo.CurrentCulture, Strings.Library_Summary,
            Strings.Counted(entries.Count, Strings.Count_Entries_One, Strings.Count_Entries), container.Flavour, container.Header.Version, container.Header.Created);
        return (entries, summary);
    }

    /// <summary>
    /// Filters the cache with up to two conditions, which apply together. With 10 entries, 3 of
    /// them resources, and a search matching 4 of the other 7, Entries holds 4 and the status
    /// reports 4 shown of 10 entries. When nothing is filtered out, the status is the library
    /// summary.
    /// </summary>
    private void Show()
    {
        Entries.Clear();

        IEnumerable<LibraryEntry> source = _all;
        if (_sourceOnly)
        {
            // Only Resource entries are hidden; every other kind still passes this filter.
            source = source.Where(static e => e.Kind != PblEntryKind.Resource);
        }
        if (_search.Length > 0)
        {
            source = source.Where(e => e.Name.Contains(_search, StringComparison.OrdinalIgnoreCase));
        }

        foreach (var entry in source)
        {
            Entries.Add(entry);
        }

        StatusText = _all.Count == Entries.Count
            ? Summary
            : string.Format(CultureInfo.CurrentCulture, Strings.Library_Showing, Entries.Count, Strings.Counted(_all.Count, Strings.Count_Entries_One, Strings.Count_Entries));
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Reports through StatusText instead of throwing: nothing listed, then no folder chosen, are
    /// each checked before any writing.
    /// </summary>
    private void Export()
    {
        if (_path is null)
        {
            return;
        }
        if (Entries.Count == 0)
        {
            StatusText = Strings.Library_ExportNothing;
            return;
        }

        var folder = ChooseExportFolder();
        // Covers both null and empty; the default chooser returns null, so export stops here
        // unless a chooser is assigned.
        if (folder is not { Length: > 0 })
        {
            StatusText = Strings.Library_ExportNoFolder;
            return;
        }

        ExportTo(folder);
    }

    /// <summary>
    /// Writes the listed source objects, by name, as the text they were compiled from.
    /// </summary>
    /// <remarks>
    /// Refuses to write outside <paramref name="folder"/>. Client files are not exported.
    /// </remarks>
    public int ExportTo(string folder)
    {
        // Unlike Export, a missing folder throws here rather than setting a status.
        ArgumentException.ThrowIfNullOrEmpty(folder);
        if (_path is null)
        {
            return 0;
        }

        try
        {
            Directory.CreateDirectory(folder);
            using var container = PblContainer.Open(_path);
            var written = 0;
            // First pass: EnsureComplete is called on every found source entry before any file is
            // written in the second pass.
            foreach (var entry in Entries)
            {
                if (entry.Kind != PblEntryKind.Source)
                {
                    continue;
                }
                var found = container.Find(entry.Name);
                if (found is not null)
                {
                    container.EnsureComplete(found);
                }
            }

            // Only Source entries from the filtered list are written; a name the reopened
            // container no longer finds is skipped and not counted.
            foreach (var entry in Entries)
            {
                if (entry.Kind != PblEntryKind.Source)
                {
                    continue;
                }
                var found = container.Find(entry.Name);
                if (found is null)
                {
                    continue;
                }

                // OutputGuard decides the destination path from the entry name; an
                // UnsafeOutputException from it ends the whole export.
                File.WriteAllBytes(OutputGuard.EntryDestination(folder, entry.Name), PbExport.ExportSource(container, found));
                written++;
            }

            // The total is Entries.Count, non-source entries included: 5 listed, 3 of them
            // sources, 1 not found, reports 2 written of 5 objects.
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Library_Exported, written,
                Strings.Counted(Entries.Count, Strings.Count_Objects_One, Strings.Count_Objects), folder);
            return written;
        }
        catch (UnsafeOutputException)
        {
            // Returns 0 even though files written before the exception remain in the folder.
            StatusText = Strings.Library_UnsafeExportDestination;
            return 0;
        }
        catch (Exception ex) when (ex is PblException or IOException or UnauthorizedAccessException)
        {
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Library_ExportFailed, ex.Message);
            return 0;
        }
    }

    /// <summary>Scans the open library and lists every finding, worst first.</summary>
    public async Task ValidateAsync()
    {
        // Returns early while another open or validation is running, so two runs cannot overlap.
        if (_path is null || IsBusy)
        {
            return;
        }

        IsBusy = true;
        StatusText = Strings.Library_Validating;
        var path = _path;

        try
        {
            var report = await Task.Run(() =>
            {
                using var container = PblContainer.Open(path);
                return PblValidator.Validate(container);
            }).ConfigureAwait(true);

            // Findings are replaced only after a successful scan; on failure the previous list
            // stays.
            Findings.Clear();
            // OrderByDescending is stable, so findings of equal Severity keep the report's order.
            foreach (var finding in report.Findings.OrderByDescending(static f => f.Severity))
            {
                Findings.Add(new(finding));
            }

            StatusText = report.Findings.Count == 0
                ? Strings.Library_NoFindings
                : string.Format(CultureInfo.CurrentCulture, Strings.Library_FindingCounts,
                    Strings.Counted(report.ErrorCount, Strings.Count_Errors_One, Strings.Count_Errors), Strings.Counted(report.WarningCount, Strings.Count_Warnings_One, Strings.Count_Warnings));
        }
        catch (Exception ex) when (ex is PblException or IOException or UnauthorizedAccessException)
        {
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Library_ValidationFailed, ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }
}

/// <summary>One bundled entry, as shown in the library document's list.</summary>
/// <param name="Size">Payload bytes as stored.</param>
/// <param name="Modified">When the entry was last modified, in UTC.</param>
public sealed record LibraryEntry(string Name, string Type, PblEntryKind Kind, long Size, DateTime Modified, string Comment)
{
    /// <summary>An object's source, which is what can be picked to compare, unlike its compiled form.</summary>
    public bool IsDataObject => Kind == PblEntryKind.Source;

    /// <summary>
    /// Grouped digits in the current culture, e.g. 12345 shows as "12,345" under en-US.
    /// </summary>
    public string SizeText => Size.ToString("N0", CultureInfo.CurrentCulture);
    /// <summary>
    /// Invariant culture keeps this fixed pattern the same in every locale; the value is UTC, not
    /// local time.
    /// </summary>
    public string ModifiedText => Modified.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
}
