using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.Core.SourceControl;

namespace PrineVik.App.ViewModels;

/// <summary>
/// One extension/command pairing in the setup window's list. A plain class rather than a
/// record, so the check box it drives can raise change notifications; the core
/// <see cref="ToolEntry"/> it wraps is replaced, not mutated, each time the list is rebuilt.
/// </summary>
public sealed class ToolEntryItem : ObservableObject
{
    private bool _selected;

    public ToolEntryItem(ToolEntry entry)
    {
        // The display properties below all read through Entry, so it cannot be null.
        ArgumentNullException.ThrowIfNull(entry);
        Entry = entry;
        // The check box starts from the core entry's default and, after that, changes only through
        // the UI.
        _selected = entry.SelectedByDefault;
    }

    public ToolEntry Entry { get; }

    public bool Selected
    {
        get => _selected;
        set => SetProperty(ref _selected, value);
    }

    public string Kind => Entry.Kind == ToolKind.Diff ? Strings.SourceControl_KindDiff : Strings.SourceControl_KindMerge;

    public string Extension => Entry.Extension;

    public override string ToString() => Kind + " " + Extension;

    public string Command => Entry.Proposed;

    /// <summary>
    /// Any state other than the three named ones shows the command that is registered now.
    /// </summary>
    public string State => Entry.State switch
    {
        ToolEntryState.Unset => Strings.SourceControl_StateUnset,
        ToolEntryState.Current => Strings.SourceControl_StateCurrent,
        ToolEntryState.Stale => Strings.SourceControl_StateStale,
        _ => string.Format(CultureInfo.CurrentCulture, Strings.SourceControl_StateOther, Entry.Existing),
    };
}

/// <summary>
/// Drives the source-control setup window: detecting a Tortoise client, showing what it
/// has registered for the supported file types, and applying or taking back prinevik's
/// part of that registration.
///
/// <para>The registration lives in the current user's registry, planned and read by
/// <see cref="TortoiseIntegration"/>; what the user is told back is what a run reports,
/// never an assumption that nothing went wrong.</para>
/// </summary>
public sealed class SourceControlSetupViewModel : ObservableObject
{
    private readonly IToolRegistry _registry;
    private readonly IntegrationStore _store;
    private readonly string _executablePath;
    private string _detection = string.Empty;
    /// <summary>
    /// This stays null until the first apply or remove.
    /// </summary>
    private string _outcome;
    private bool _canRemove;

    public SourceControlSetupViewModel(
        TortoiseClient client,
        IToolRegistry registry,
        IntegrationStore store,
        string executablePath)
    {
        ArgumentNullException.ThrowIfNull(registry);
        ArgumentNullException.ThrowIfNull(store);
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);

        Client = client;
        _registry = registry;
        _store = store;
        _executablePath = executablePath;

        // The constructor reads the registry straight away, so the window opens with the list
        // filled.
        Refresh();
    }

    public TortoiseClient Client { get; }

    public string Title => string.Format(CultureInfo.CurrentCulture, Strings.SourceControl_Title, TortoiseClients.Name(Client));

    public string Intro => string.Format(CultureInfo.CurrentCulture, Strings.SourceControl_Intro, TortoiseClients.Name(Client));

    /// <summary>What the detection found of the client, with its directory where it is installed.</summary>
    public string Detection
    {
        get => _detection;
        private set => SetProperty(ref _detection, value);
    }

    /// <summary>True once the client was found.</summary>
    public bool IsDetected { get; private set; }

    /// <summary>The outcome of the most recent apply or remove, if one has happened.</summary>
    public string Outcome
    {
        get => _outcome;
        private set => SetProperty(ref _outcome, value);
    }

    /// <summary>Where this tool's registration is recorded.</summary>
    public string RecordNote => string.Format(CultureInfo.CurrentCulture, Strings.SourceControl_RecordNote, _store.Path);

    /// <summary>
    /// This is computed from the items, so it is raised by hand from OnItemChanged and from
    /// Refresh.
    /// </summary>
    public bool CanApply => Entries.Any(item => item.Selected);

    public bool CanRemove
    {
        get => _canRemove;
        private set => SetProperty(ref _canRemove, value);
    }

    public ObservableCollection<ToolEntryItem> Entries { get; } = new();

    /// <summary>
    /// Re-reads the current user's registration of this client's tools, and the client's
    /// own installation, then rebuilds the list from both.
    /// </summary>
    public void Refresh()
    {
        var installation = TortoiseDetector.Detect(Client, _registry);
        // IsDetected raises no notification itself; Refresh raises it once the rebuild is done.
        IsDetected = installation is not null;
        Detection = installation is null
            ? string.Format(CultureInfo.CurrentCulture, Strings.SourceControl_NotFound, TortoiseClients.Name(Client))
            : installation.IsInstalled
                ? string.Format(CultureInfo.CurrentCulture, Strings.SourceControl_Found, TortoiseClients.Name(Client), installation.Directory)
                : string.Format(CultureInfo.CurrentCulture, Strings.SourceControl_FoundSettingsOnly, TortoiseClients.Name(Client));

        // Detaching before clearing matters: each item holds a handler of this view model.
        foreach (var item in Entries)
        {
            item.PropertyChanged -= OnItemChanged;
        }
        Entries.Clear();

        foreach (var entry in TortoiseIntegration.Plan(Client, _executablePath, _registry))
        {
            var item = new ToolEntryItem(entry);
            item.PropertyChanged += OnItemChanged;
            Entries.Add(item);
        }

        // Removal depends on the stored record, not on whether the client is detected now.
        CanRemove = _store.Find(Client) is not null;
        Raise(nameof(IsDetected));
        Raise(nameof(CanApply));
    }

    public void Apply()
    {
        var selected = Entries.Where(item => item.Selected).Select(item => item.Entry).ToArray();
        // An empty selection stops here without touching the registry, so no refresh follows.
        if (selected.Length == 0)
        {
            Outcome = Strings.SourceControl_NothingSelected;
            return;
        }

        try
        {
            // The existing record is passed in, and it is null when nothing has been registered
            // yet.
            var plan = TortoiseIntegration.Prepare(
                Client,
                _executablePath,
                selected,
                _registry,
                _store.Find(Client),
                DateTimeOffset.Now);
            TortoiseIntegration.Apply(plan, _registry, _store);

            // The count uses each entry's state from before the run, so entries already current
            // are not counted as changed. With 5 listed entries, 3 selected and 1 of those already
            // current, this reports 2 changed and 3 left as they were.
            var changed = selected.Count(entry => entry.State != ToolEntryState.Current);
            Outcome = string.Format(
                CultureInfo.CurrentCulture,
                Strings.SourceControl_Applied,
                Strings.Counted(changed, Strings.Count_Settings_One, Strings.Count_Settings),
                Strings.Counted(Entries.Count - changed, Strings.Count_Settings_One, Strings.Count_Settings));
        }
        catch (Exception ex) when (IsRegistryFailure(ex))
        {
            Outcome = string.Format(CultureInfo.CurrentCulture, Strings.SourceControl_Failed, ex.Message);
        }

        // The list is rebuilt after success and after a reported failure alike, so it shows what
        // the registry holds now rather than what was intended.
        Refresh();
    }

    public void Remove()
    {
        var record = _store.Find(Client);
        if (record is null)
        {
            // When the store no longer holds a record, CanRemove is corrected here in case it was
            // still true.
            CanRemove = false;
            return;
        }

        try
        {
            var removal = TortoiseIntegration.Remove(record, _registry);
            // The record is forgotten only after removal returns; if removal throws, the record
            // stays and Remove can be run again.
            _store.Forget(Client);
            Outcome = string.Format(CultureInfo.CurrentCulture, Strings.SourceControl_Removed, removal.Restored, removal.Kept);
        }
        catch (Exception ex) when (IsRegistryFailure(ex))
        {
            Outcome = string.Format(CultureInfo.CurrentCulture, Strings.SourceControl_Failed, ex.Message);
        }

        Refresh();
    }

    private void OnItemChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change to Selected can alter CanApply; other property changes are ignored.
        if (e.PropertyName == nameof(ToolEntryItem.Selected))
        {
            Raise(nameof(CanApply));
        }
    }

    /// <summary>
    /// A permissions or registry fault is reported inside the window rather than escaping
    /// and closing the dialog.
    /// </summary>
    private static bool IsRegistryFailure(Exception ex) =>
        ex is IOException or UnauthorizedAccessException or SecurityException;
}
