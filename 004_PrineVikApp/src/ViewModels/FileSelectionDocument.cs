using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Microsoft.Win32;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.App.Shell;
using PrineVik.Core.Hosting;
using PrineVik.Core.Selection;
using PrineVik.Core.Settings;

namespace PrineVik.App.ViewModels;

/// <summary>
/// The file selection sheet: the old files and the new files a comparison is arranged from, loaded
/// from or saved to a selection file. It compares nothing itself; Compare and Verify hand the
/// selection to the shell.
/// </summary>
public sealed class FileSelectionDocument : DocumentViewModel
{
    private PrineVikSettings _settings;
    private bool _isDirty;
    private string? _path;
    private string _counts = string.Empty;
    // What a loaded selection carried besides its lists, kept so saving it again loses nothing.
    private string? _description;
    private IReadOnlyDictionary<string, string> _renamedPairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private string? _selectedOld;
    private string? _selectedNew;
    // The side whose list was last given a selected file: the file under the cursor.
    private SelectionSide _cursor;

    /// <param name="lastSelectionFile">Where the last compared selection is kept; null for the
    /// default place. The sheet starts with that selection.</param>
    public FileSelectionDocument(PrineVikSettings settings, string? lastSelectionFile)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;

        CompareCommand = new RelayCommand(Compare, () => CanCompare);
        VerifyCommand = new RelayCommand(Verify, () => !IsEmpty);
        SwapCommand = new RelayCommand(Swap, () => !IsEmpty);
        SaveCommand = new RelayCommand(Save, () => !IsEmpty);
        SaveAsCommand = new RelayCommand(SaveAs, () => !IsEmpty);
        AddFilesCommand = new RelayCommand(parameter => AddFiles(SideOf(parameter)));
        AddFolderCommand = new RelayCommand(parameter => AddFolder(SideOf(parameter)));
        RemoveCommand = new RelayCommand(Remove, () => SelectedOld is not null || SelectedNew is not null);
        MoveUpCommand = new RelayCommand(() => Move(-1), () => CanMove(-1));
        MoveDownCommand = new RelayCommand(() => Move(1), () => CanMove(1));

        Commands[ApplicationCommands.Save] = SaveCommand;
        Commands[ApplicationCommands.SaveAs] = SaveAsCommand;

        Old.CollectionChanged += (_, _) => Changed();
        New.CollectionChanged += (_, _) => Changed();

        if (LastSelection.Load(lastSelectionFile) is { } last)
        {
            Fill(last);
        }

        // What the sheet opens with is not a change of the user's.
        _isDirty = false;
        Retitle();
        ShowCounts();
        StatusText = IsEmpty ? Strings.Selection_Hint : string.Empty;
    }

    public override string IconKey => "Icon.Summary";

    public override string HelpTopic => "file-selection";

    /// <summary>The old side's paths, in the order they are compared.</summary>
    public ObservableCollection<string> Old { get; } = [];

    /// <summary>The new side's paths.</summary>
    public ObservableCollection<string> New { get; } = [];

    /// <summary>Supplied by the shell: the changed selection is about to be replaced — confirm that.</summary>
    public Func<bool> ConfirmDiscard { get; set; } = () => false;

    /// <summary>Raised with the selection to compare.</summary>
    public event EventHandler<FileSelection>? CompareRequested;

    /// <summary>Raised with the paths to verify as libraries.</summary>
    public event EventHandler<IReadOnlyList<string>>? VerifyRequested;

    public RelayCommand CompareCommand { get; }
    public RelayCommand VerifyCommand { get; }
    public RelayCommand SwapCommand { get; }
    public RelayCommand SaveCommand { get; }
    public RelayCommand SaveAsCommand { get; }

    /// <summary>Adds files to the side named by the parameter (a <see cref="SelectionSide"/>).</summary>
    public RelayCommand AddFilesCommand { get; }

    /// <summary>Adds a folder to the side named by the parameter.</summary>
    public RelayCommand AddFolderCommand { get; }

    /// <summary>Takes the selected files of both sides back out of the selection.</summary>
    public RelayCommand RemoveCommand { get; }

    /// <summary>Moves the file under the cursor up one row in its own side.</summary>
    public RelayCommand MoveUpCommand { get; }

    /// <summary>Moves the file under the cursor down one row in its own side.</summary>
    public RelayCommand MoveDownCommand { get; }

    /// <summary>The file selected in the old side's list.</summary>
    public string? SelectedOld
    {
        get => _selectedOld;
        set { if (SetProperty(ref _selectedOld, value) && value is not null) _cursor = SelectionSide.Old; }
    }

    /// <summary>The file selected in the new side's list.</summary>
    public string? SelectedNew
    {
        get => _selectedNew;
        set { if (SetProperty(ref _selectedNew, value) && value is not null) _cursor = SelectionSide.New; }
    }

    /// <summary>The selection file this was loaded from or last saved to; null when there is none.</summary>
    public string? Path
    {
        get => _path;
        private set
        {
            if (SetProperty(ref _path, value))
            {
                Retitle();
            }
        }
    }

    /// <summary>Whether the lists changed since they were loaded or saved.</summary>
    public bool IsDirty
    {
        get => _isDirty;
        private set
        {
            if (SetProperty(ref _isDirty, value))
            {
                Retitle();
            }
        }
    }

    public override bool HasUnsavedChanges => IsDirty;

    public override string UnsavedChangesPrompt => Strings.Selection_ConfirmDiscard;

    public bool IsEmpty => Old.Count == 0 && New.Count == 0;

    /// <summary>Both sides name something.</summary>
    public bool CanCompare => Old.Count > 0 && New.Count > 0;

    /// <summary>How many paths each side holds.</summary>
    public string Counts
    {
        get => _counts;
        private set => SetProperty(ref _counts, value);
    }

    public override void ApplySettings(PrineVikSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;
    }

    /// <summary>Adds paths to one side, skipping any that side already holds.</summary>
    public void Add(SelectionSide side, IEnumerable<string> paths)
    {
        ArgumentNullException.ThrowIfNull(paths);
        var list = side == SelectionSide.Old ? Old : New;
        foreach (var path in paths)
        {
            if (string.IsNullOrWhiteSpace(path) || list.Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                continue;
            }
            list.Add(path);
        }
    }

    /// <summary>Exchanges the two sides, and turns each kept rename pair round with them.</summary>
    public void Swap()
    {
        string[] old = [.. Old], @new = [.. New];
        Old.Clear();
        New.Clear();
        Add(SelectionSide.Old, @new);
        Add(SelectionSide.New, old);
        _renamedPairs = _renamedPairs.ToDictionary(pair => pair.Value, pair => pair.Key, StringComparer.OrdinalIgnoreCase);
    }

    private void Remove()
    {
        if (SelectedOld is { } old) Old.Remove(old);
        if (SelectedNew is { } @new) New.Remove(@new);
    }

    private (ObservableCollection<string> List, int Index) Cursor()
    {
        var (list, selected) = _cursor == SelectionSide.Old ? (Old, SelectedOld) : (New, SelectedNew);
        return (list, selected is null ? -1 : list.IndexOf(selected));
    }

    private bool CanMove(int by)
    {
        var (list, index) = Cursor();
        return index >= 0 && index + by >= 0 && index + by < list.Count;
    }

    // The collection's own Move keeps the file selected and marks the sheet changed.
    private void Move(int by)
    {
        var (list, index) = Cursor();
        if (CanMove(by)) list.Move(index, index + by);
    }

    /// <summary>
    /// Puts a selection read from <paramref name="path"/> on the sheet, after asking when the lists
    /// hold changes of their own.
    /// </summary>
    public void Load(FileSelection selection, string path)
    {
        ArgumentNullException.ThrowIfNull(selection);
        ArgumentException.ThrowIfNullOrEmpty(path);
        if (IsDirty && !ConfirmDiscard())
        {
            return;
        }

        Fill(selection);
        Path = path;
        IsDirty = false;
    }

    /// <summary>The sheet as a selection.</summary>
    public FileSelection ToSelection() => new()
    {
        Description = _description,
        Old = [.. Old],
        New = [.. New],
        RenamedPairs = new Dictionary<string, string>(_renamedPairs, StringComparer.OrdinalIgnoreCase),
    };

    private void Fill(FileSelection selection)
    {
        Old.Clear();
        New.Clear();
        Add(SelectionSide.Old, selection.Old);
        Add(SelectionSide.New, selection.New);
        _description = selection.Description;
        _renamedPairs = selection.RenamedPairs;
    }

    private void Compare()
    {
        if (!CanCompare)
        {
            return;
        }
        CompareRequested?.Invoke(this, ToSelection());
    }

    private void Verify()
    {
        if (IsEmpty)
        {
            return;
        }
        VerifyRequested?.Invoke(this, Old.Concat(New).Distinct(StringComparer.OrdinalIgnoreCase).ToArray());
    }

    private void Save()
    {
        if (Path is null)
        {
            SaveAs();
            return;
        }
        Save(Path);
    }

    private void SaveAs()
    {
        var dialog = Dialogs.WithFavourites(new SaveFileDialog
        {
            Title = Strings.Summary_SaveTitle,
            Filter = Format(Strings.Selection_SaveFilter, FileSelection.Extension),
            DefaultExt = FileSelection.Extension.TrimStart('.'),
            InitialDirectory = _settings.Folders.SelectionFolder ?? string.Empty,
        }, _settings);
        if (dialog.ShowDialog() != true)
        {
            return;
        }
        Save(dialog.FileName);
    }

    /// <summary>Writes the sheet to <paramref name="path"/> and takes it as the sheet's file.</summary>
    public void Save(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        try
        {
            // A refused destination raises UnsafeOutputException and nothing is saved.
            OutputGuard.EnsureDestination(path);
            ToSelection().Save(path);
            Path = path;
            IsDirty = false;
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

    private void AddFiles(SelectionSide side)
    {
        var dialog = Dialogs.WithFavourites(new OpenFileDialog
        {
            Title = Strings.Selection_AddFilesTitle,
            Filter = Strings.Selection_AddFilter,
            Multiselect = true,
        }, _settings);
        if (dialog.ShowDialog() == true)
        {
            Add(side, dialog.FileNames);
        }
    }

    private void AddFolder(SelectionSide side)
    {
        var dialog = Dialogs.WithFavourites(new OpenFolderDialog
        {
            Title = Strings.Selection_AddFolderTitle,
        }, _settings);
        if (dialog.ShowDialog() == true)
        {
            Add(side, [dialog.FolderName]);
        }
    }

    private static SelectionSide SideOf(object? parameter) => parameter switch
    {
        SelectionSide side => side,
        string text when Enum.TryParse(text, ignoreCase: true, out SelectionSide parsed) => parsed,
        _ => SelectionSide.Old,
    };

    private void Changed()
    {
        IsDirty = true;
        ShowCounts();
        Raise(nameof(IsEmpty));
        Raise(nameof(CanCompare));
        CommandManager.InvalidateRequerySuggested();
    }

    private void ShowCounts() => Counts = Format(Strings.Selection_Counts, Old.Count, New.Count);

    private void Retitle()
    {
        var name = Path is null ? null : System.IO.Path.GetFileName(Path);
        Title = _isDirty ? Format(Strings.Selection_TitleDirty, name) : Format(Strings.Selection_Title, name);
    }

    private static string Format(string format, params object?[] arguments) =>
        string.Format(CultureInfo.CurrentCulture, format, arguments);
}
