using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.Core.Pbl;
using PrineVik.Core.Settings;

namespace PrineVik.App.ViewModels;

/// <summary>
/// The «select an object in a PowerBuilder library» dialog.
/// </summary>
public sealed class SelectPbObjectViewModel : ObservableObject
{
    readonly PrineVikSettings _settings;
    readonly ObservableCollection<LibraryEntry> _nothing = new();

    // The library document behind the dialog.
    LibraryDocument? _library;

    string _containerPath = string.Empty;
    string _filter = string.Empty;
    LibraryEntry? _selected;

    // The entries before any filter, for counting «x out of y».
    int _total;

    // Set once the library has been read (or there turned out to be none), so the page
    // does not say «there is no library there» while the reading is merely not done.
    bool _read;
    string _problem = string.Empty;

    bool _busy;
    string _status = string.Empty;

    // The newest reading owns the dialog; the one it replaced must be ignored by the time
    // it completes.
    int _generation;

    public SelectPbObjectViewModel(PrineVikSettings settings, string? containerPath = null)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;
        _containerPath = containerPath ?? string.Empty;
    }

    public PrineVikSettings Settings => _settings;

    /// <summary>The library to list — <see langword="null"/> is taken as none.</summary>
    public string ContainerPath
    {
        get => _containerPath;
        set
        {
            // Nothing is reset when the same path is set again; a new path drops the old listing
            // until OpenAsync reads it.
            if (!SetProperty(ref _containerPath, value ?? string.Empty)) return;
            _library = null;
            // Marked unread so Explain stays silent instead of reporting a missing library before
            // OpenAsync has run.
            _read = false;
            _total = 0;
            Selected = null;
            Status = string.Empty;
            Raise(nameof(Entries));
            Explain();
        }
    }

    /// <summary>The library's entries as filtered — exactly what the table shows.</summary>
    public ObservableCollection<LibraryEntry> Entries => _library?.Entries ?? _nothing;

    /// <summary>
    /// The filter box — empty lists everything; otherwise it is handed to the library's own
    /// <see cref="LibraryDocument.Search"/>.
    /// </summary>
    public string Filter
    {
        get => _filter;
        set
        {
            if (!SetProperty(ref _filter, value ?? string.Empty)) return;
            if (_library == null) return;

            _library.Search = _filter;
            // A selection the filter hides is cleared, so OK can never accept an entry the table
            // no longer shows.
            if (_selected != null && !_library.Entries.Contains(_selected)) Selected = null;

            Describe();
            Explain();
        }
    }

    public LibraryEntry? Selected
    {
        get => _selected;
        set
        {
            if (!SetProperty(ref _selected, value)) return;
            Raise(nameof(CanAccept));
            Raise(nameof(Address));
            Explain();
        }
    }

    /// <summary>True when a library is chosen and the selected entry is a dataObject.</summary>
    public bool CanAccept => _containerPath.Length > 0 && _selected?.IsDataObject == true;

    /// <summary>«library!object» — <see langword="null"/> while there is nothing to compare to.</summary>
    public string? Address => CanAccept ? _containerPath + "!" + _selected!.Name : null;

    /// <summary>The library's shape, for the group header; empty while there is no library.</summary>
    public string Summary => _library?.Summary ?? string.Empty;

    /// <summary>«3 of 47 entries match the filter (12 are dataObjects)»; blank while there is no library.</summary>
    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    /// <summary>
    /// What is wrong with what was asked of — empty until the question has something to say,
    /// and never the «no entries» line while the library is still being read.
    /// </summary>
    public string Problem
    {
        get => _problem;
        private set => SetProperty(ref _problem, value);
    }

    /// <summary>True while the library is being read.</summary>
    public bool IsBusy
    {
        get => _busy;
        private set => SetProperty(ref _busy, value);
    }

    /// <summary>
    /// Reads the library; <see cref="Status"/> says «Reading…» while it is going.
    /// </summary>
    public async Task OpenAsync()
    {
        // Each call takes a new generation; an older call that finishes later sees the mismatch
        // and leaves the dialog alone.
        int generation = ++_generation;

        _read = false;
        _total = 0;
        Selected = null;
        Problem = string.Empty;

        if (_containerPath.Length == 0)
        {
            // No library chosen.
            _library = null;
            _read = true;
            Raise(nameof(Entries));
            Raise(nameof(Summary));
            Describe();
            Explain();
            return;
        }

        IsBusy = true;
        Status = Strings.SelectObject_Reading;
        try
        {
            LibraryDocument library = new(_settings, _containerPath) { SourceOnly = false };
            _library = library;
            Raise(nameof(Entries));

            // The filter is applied only once the entries are there to filter —
            // reopening over an old one would have described the new file by the old list.
            library.Search = string.Empty;
            await library.OpenAsync().ConfigureAwait(true);
            // A newer OpenAsync has taken over while this one awaited, so this library's results
            // are dropped.
            if (generation != _generation) return;

            _total = library.Entries.Count;
            library.Search = _filter;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException
                                      or IOException or UnauthorizedAccessException
                                      or PblException)
        {
            // A failed read shows no entries; Explain then reports it as unreadable because
            // Summary is empty.
            if (generation != _generation) return;  // a newer read owns the dialog now
            _library = null;
            _total = 0;
            Raise(nameof(Entries));
        }
        finally
        {
            // Only the current reading clears the busy state, so a superseded read cannot stop the
            // indicator of the one still running.
            if (generation == _generation)
            {
                _read = true;
                IsBusy = false;
                Raise(nameof(Summary));
                Describe();
                Explain();
            }
        }
    }

    /// <summary>«3 of 47 entries match the filter (12 are dataObjects)».</summary>
    void Describe()
    {
        if (_library == null) { Status = string.Empty; return; }

        int matching = _library.Entries.Count;
        // Counts dataObjects among the filtered entries only; with 47 entries, 3 matching and 12
        // dataObjects among those, the line reads as in the summary.
        int dataObjects = _library.Entries.Count(entry => entry.IsDataObject);
        Status = string.Format(CultureInfo.CurrentCulture, Strings.SelectObject_Counts,
            matching, Strings.Counted(_total, Strings.Count_Entries_One, Strings.Count_Entries),
            dataObjects);
    }

    /// <summary>
    /// What is wrong with what OK was asked, said on the page before any button is pressed.
    /// </summary>
    void Explain()
    {
        // Nothing to say while the library has not been read: «no library» is false then.
        if (!_read) { Problem = string.Empty; return; }

        // Checked in order of cause, so a missing library is reported before an empty one, and a
        // non-comparable selection before an empty filter result.
        if (_containerPath.Length == 0)
            Problem = Strings.SelectObject_NoLibrary;
        else if (Summary.Length == 0)
            Problem = string.Format(CultureInfo.CurrentCulture, Strings.SelectObject_CannotRead,
                Path.GetFileName(_containerPath));
        else if (_total == 0)
            Problem = Strings.SelectObject_Empty;
        else if (_selected is { IsDataObject: false } selected)
            Problem = string.Format(CultureInfo.CurrentCulture, Strings.SelectObject_NotComparable, selected.Name);
        else if (_library?.Entries?.Count == 0)
            Problem = string.Format(CultureInfo.CurrentCulture, Strings.SelectObject_NoMatch, _filter);
        else
            Problem = string.Empty;
    }
}
