using System.Collections.ObjectModel;
using System.Windows.Input;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.App.Shell;
using PrineVik.Core.Settings;

namespace PrineVik.App.ViewModels;

/// <summary>
/// The shell's state: the open documents, which one is active and what is wrong with it,
/// the status line, and the settings handed to whatever document is opened next.
/// </summary>
public sealed class ShellViewModel : ObservableObject
{
    // Single-document mode: each report or detail, keyed to the document it was opened
    // from. Stays empty in multi-document mode.
    readonly Dictionary<DocumentViewModel, DocumentViewModel> _sdiOwners = new();

    public ObservableCollection<DocumentViewModel> Documents { get; } = new();

    private DocumentViewModel? _active;
    private string _statusText;
    private PrineVikSettings _settings;

    // Single-document mode: the document that took the slot.
    private DocumentViewModel? _sdiPrimary;

    public ShellViewModel(PrineVikSettings settings)
        : this(settings, MachineLicence.ForThisMachine()) { }

    internal ShellViewModel(PrineVikSettings settings, IAppLicence licence)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(licence);
        _settings = settings;
        _statusText = Strings.Shell_Ready;

        Licence = licence;
        // Any add, remove or clear of the collection refreshes HasDocuments.
        Documents.CollectionChanged += (_, _) => Raise(nameof(HasDocuments));

        // A licence change is told to the window and said in the status line.
        bool wasLicensed = IsLicensed;
        licence.Changed += (_, _) =>
        {
            Raise(nameof(IsLicensed));
            bool now = IsLicensed;
            if (!now)
                StatusText = Strings.Licence_RequiredStatus;
            else if (!wasLicensed)
                StatusText = Strings.Licence_ValidStatus;
            wasLicensed = now;
        };
    }

    internal IAppLicence Licence { get; }

    /// <summary>Whether a valid licence is installed.</summary>
    public bool IsLicensed => Licence.Status.IsValid;

    /// <summary>Raised when the state refused to act for want of a licence —
    /// the window opens the dialog; this class holds no shell control.</summary>
    internal event EventHandler? LicenceRequired;

    /// <summary>
    /// Says the licence-required line and raises <see cref="LicenceRequired"/>, and returns
    /// true when nothing is licensed.
    /// </summary>
    internal bool RefuseUnlicensed()
    {
        if (IsLicensed) return false;
        StatusText = Strings.Licence_RequiredStatus;
        LicenceRequired?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public bool HasDocuments => Documents.Count > 0;

    public DocumentViewModel? Active
    {
        get => _active;
        set
        {
            // Unhooking before SetProperty keeps the old document from updating the status line
            // after it stops being active.
            if (ReferenceEquals(_active, value)) return;
            if (_active != null) _active.PropertyChanged -= OnActiveChanged;
            if (!SetProperty(ref _active, value)) return;
            if (_active != null) _active.PropertyChanged += OnActiveChanged;

            // The status line shows the active document's state; when there is none
            // (last document closed) it falls back to <c>Shell_Ready</c> rather than
            // going blank.
            StatusText = value?.StatusText ?? Strings.Shell_Ready;

            // The position header follows the active document.
            Raise(nameof(ChangePosition));
            Raise(nameof(WithinItemPosition));

            CommandManager.InvalidateRequerySuggested();
        }
    }

    void OnActiveChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_active != null && e.PropertyName == nameof(DocumentViewModel.StatusText))
            StatusText = _active.StatusText;

        // The position can move within the active document too.
        if (e.PropertyName is nameof(IHasChangePosition.ChangePosition) or nameof(IHasChangePosition.ChangeOrdinal)
            or nameof(IHasChangePosition.ChangeTotal) or nameof(IHasChangePosition.WithinItemOrdinal)
            or nameof(IHasChangePosition.WithinItemTotal))
        {
            Raise(nameof(ChangePosition));
            Raise(nameof(WithinItemPosition));
        }

        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>The active document's change position, or blank when the document has no
    /// changes to travel.</summary>
    public string ChangePosition
        => _active is IHasChangePosition doc && doc.ChangeTotal > 0
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Strings.Compare_ChangedItemOf, doc.ChangeOrdinal, doc.ChangeTotal)
            : string.Empty;

    /// <summary>The change within the current item — blank when there is none.</summary>
    public string WithinItemPosition
        => _active is IHasChangePosition doc && doc.WithinItemTotal > 0
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Strings.Compare_ChangeOf, doc.WithinItemOrdinal, doc.WithinItemTotal)
            : string.Empty;

    public string StatusText
    {
        get => _statusText;
        set => SetProperty(ref _statusText, value);
    }

    public PrineVikSettings Settings
    {
        get => _settings;
        set
        {
            ArgumentNullException.ThrowIfNull(value);
            // Settings equal to the current ones are not pushed to the documents again.
            if (!SetProperty(ref _settings, value)) return;

            // Open documents are re-applied immediately.
            foreach (var document in Documents) document.ApplySettings(value);
        }
    }

    /// <summary>
    /// True when only one document may be opened; reports and details may still open
    /// beside it.
    /// </summary>
    public bool SingleDocument { get; set; }

    /// <summary>
    /// Opens a document and makes it active, or — with <see cref="SingleDocument"/> set
    /// and the slot taken — refuses and says so in the status line.
    /// </summary>
    /// <returns>True if the document was opened.</returns>
    public bool Open(DocumentViewModel document)
    {
        ArgumentNullException.ThrowIfNull(document);

        // Without a licence nothing opens.
        if (RefuseUnlicensed()) return false;

        // In single-document mode a report opens only through OpenReport.
        if (SingleDocument &&
            (Documents.Count > 0 || document is ReportViewerDocument))
        {
            StatusText = Strings.Shell_SingleDocument;
            return false;
        }

        if (SingleDocument)
            _sdiPrimary = document;

        Documents.Add(document);
        Active = document;
        return true;
    }

    /// <summary>The single-document primary, or null when single-document mode is off.</summary>
    internal DocumentViewModel? SdiPrimary => SingleDocument ? _sdiPrimary : null;

    /// <summary>
    /// Set by the window: closes the single-document primary through the window's normal
    /// path, returning false when the close was refused.
    /// </summary>
    internal Func<bool>? RequestSdiClose { get; set; }

    /// <summary>
    /// Opens a report of <paramref name="source"/>'s comparison as its own document.
    /// </summary>
    /// <returns>False if <paramref name="report"/> has nothing to show or its source is not open.</returns>
    public bool OpenReport(ReportViewerDocument report, DocumentViewModel source)
    {
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(source);

        // The source must be an open comparison document.
        bool sourceOpen = Documents.Contains(source) &&
            source is FileCompareDocument or CompareSummaryDocument;
        // In single-document mode the source must be the primary or a document opened from it, so
        // reports stay inside the session.
        if (!sourceOpen || report.Report is null || (SingleDocument && !BelongsToSdiSession(source)))
        {
            StatusText = Strings.Shell_ReportSourceUnavailable;
            return false;
        }

        // The report is keyed to its source so closing the report brings the source back as
        // active.
        if (SingleDocument)
            _sdiOwners[report] = source;

        // Opening a report already shown only activates it, with no duplicate tab.
        if (!Documents.Contains(report))
            Documents.Add(report);
        Active = report;
        return true;
    }

    /// <summary>
    /// Opens a compare-summary drill-in — an item's detail — as its own document.
    /// </summary>
    /// <returns>False if <paramref name="source"/> is no longer a document here.</returns>
    public bool OpenDetail(FileCompareDocument detail, CompareSummaryDocument source)
    {
        ArgumentNullException.ThrowIfNull(detail);
        ArgumentNullException.ThrowIfNull(source);
        if (!Documents.Contains(source) || (SingleDocument && !ReferenceEquals(source, _sdiPrimary)))
        {
            StatusText = Strings.Shell_DetailSourceUnavailable;
            return false;
        }

        if (SingleDocument)
            _sdiOwners[detail] = source;

        if (!Documents.Contains(detail))
            Documents.Add(detail);
        Active = detail;
        return true;
    }

    private bool BelongsToSdiSession(DocumentViewModel document) =>
        ReferenceEquals(document, _sdiPrimary) || _sdiOwners.ContainsKey(document);

    /// <summary>Single-document mode: drops every document and the session with them.</summary>
    internal void EndSdiSession()
    {
        _sdiPrimary = null;
        _sdiOwners.Clear();
        Active = null;
        Documents.Clear();
    }

    /// <summary>
    /// Closes one document, asking it first. If the active document closes, the next
    /// active is its owner, or the one that takes its slot, or the one now at the end.
    /// </summary>
    /// <returns>True if the document was closed, false if it refused.</returns>
    public bool Close(DocumentViewModel document)
    {
        ArgumentNullException.ThrowIfNull(document);

        int index = Documents.IndexOf(document);
        if (index < 0) return true;

        // Single-document mode: closing the primary closes the whole session.
        if (SingleDocument && ReferenceEquals(document, _sdiPrimary))
        {
            // The window handles the close so its own prompts run; its answer is returned
            // unchanged.
            if (RequestSdiClose is { } requestSdiClose)
                return requestSdiClose();

            // Each document is asked in order and the first refusal stops the rest, though earlier
            // ones have already agreed.
            if (Documents.Any(open => !open.RequestClose()))
                return false;
            EndSdiSession();
            return true;
        }

        if (!document.RequestClose()) return false;

        // Removed before deciding the next active, so a closed document never stays as an owner
        // key.
        _sdiOwners.Remove(document, out var owner);
        Documents.RemoveAt(index);

        // Single-document mode falls back to the owner, or else the primary.
        if (ReferenceEquals(document, _active))
            Active = SingleDocument && owner != null
                ? (Documents.Contains(owner) ? owner : _sdiPrimary!)
                : Documents.Count == 0
                    ? null
                    : Documents[Math.Min(index, Documents.Count - 1)];
        return true;
    }

    /// <summary>Closes every document. A refusal stops the rest.</summary>
    public bool CloseAll()
    {
        // A snapshot is iterated because Close removes from Documents, and closing the primary may
        // clear the whole list.
        foreach (var document in Documents.ToArray())
            if (!Close(document)) return false;

        return true;
    }

    /// <summary>
    /// Cycles the active document; travel wraps rather than refusing.
    /// </summary>
    public void Step(int delta)
    {
        if (Documents.Count == 0) return;

        int current = Active == null ? 0 : Documents.IndexOf(Active);
        // C# remainder keeps the sign, so from index 0 with delta -1 over 3 documents it gives -1,
        // corrected to 2.
        int next = (current + delta) % Documents.Count;
        if (next < 0) next += Documents.Count;

        Active = Documents[next];
    }

    /// <summary>
    /// Resolves <paramref name="command"/> to the active document's binding of it.
    /// </summary>
    public ICommand? Resolve(ICommand? command)
    {
        if (command == null || Active == null) return null;
        // Commands the active document does not bind resolve to null, so they stay disabled.
        return Active.Commands.TryGetValue(command, out var bound) ? bound : null;
    }
}
