using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.Core.Hosting;
using PrineVik.Core.Settings;

namespace PrineVik.App.ViewModels;

/// <summary>
/// The New Comparison window: it says what to compare, two paths or three with a base, and checks them before the comparison is asked for.
/// </summary>
public sealed class NewComparisonViewModel : ObservableObject
{
    private ComparisonKind _kind;
    private string _oldPath = string.Empty;
    private string _newPath = string.Empty;
    private string _basePath = string.Empty;

    public NewComparisonViewModel(IEnumerable<RecentPair>? recent = null, PrineVikSettings? settings = null,
        IEnumerable<RecentTriple>? recentTriples = null)
    {
        Settings = settings ?? new PrineVikSettings();
        foreach (var pair in recent ?? Array.Empty<RecentPair>())
        {
            Recent.Add(pair);
        }
        foreach (var triple in recentTriples ?? Array.Empty<RecentTriple>())
        {
            RecentTriples.Add(triple);
        }
        SwapCommand = new RelayCommand(Swap, () => OldPath.Length > 0 || NewPath.Length > 0);
        // The same tuple-swap pattern as Swap; each setter trims its value and raises its own
        // notifications.
        SwapFirstWithBaseCommand = new RelayCommand(() => (OldPath, BasePath) = (BasePath, OldPath), () => OldPath.Length > 0 || BasePath.Length > 0);
        SwapBaseWithSecondCommand = new RelayCommand(() => (BasePath, NewPath) = (NewPath, BasePath), () => BasePath.Length > 0 || NewPath.Length > 0);
    }

    /// <summary>What is being compared.</summary>
    public ComparisonKind Kind
    {
        get => _kind;
        set
        {
            if (!SetProperty(ref _kind, value))
            {
                return;
            }
            Raise(nameof(WantsBase));
            Raise(nameof(ShowsBaseObject));
            Raise(nameof(WantsRecent));
            // Switching kind switches which recent list the view shows, so the list and its
            // visibility are raised together.
            Raise(nameof(RecentItems));
            Raise(nameof(FirstLabel));
            Raise(nameof(SecondLabel));
            Raise(nameof(Problem));
            Raise(nameof(CanCompare));
            // Commands whose enablement depends on the kind are asked to re-query at once instead
            // of on the next input event.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>Only a three-way comparison asks for a base.</summary>
    public bool WantsBase => _kind == ComparisonKind.ThreeWay;
    public bool WantsRecent => WantsBase ? RecentTriples.Count > 0 : Recent.Count > 0;
    public System.Collections.IEnumerable RecentItems => WantsBase ? RecentTriples : Recent;

    public string FirstLabel => WantsBase ? Strings.NewComparison_File1 : Strings.NewComparison_Old;
    public string SecondLabel => WantsBase ? Strings.NewComparison_File2 : Strings.NewComparison_New;

    public string OldPath
    {
        get => _oldPath;
        set => SetPath(ref _oldPath, value, nameof(OldPath));
    }

    public string NewPath
    {
        get => _newPath;
        set => SetPath(ref _newPath, value, nameof(NewPath));
    }

    public string BasePath
    {
        get => _basePath;
        set => SetPath(ref _basePath, value, nameof(BasePath));
    }

    public PrineVikSettings Settings { get; }
    public ObservableCollection<RecentPair> Recent { get; } = [];

    /// <summary>Recently compared triples, offered for a three-way comparison.</summary>
    public ObservableCollection<RecentTriple> RecentTriples { get; } = [];

    public RelayCommand SwapCommand { get; }
    public RelayCommand SwapFirstWithBaseCommand { get; }
    public RelayCommand SwapBaseWithSecondCommand { get; }

    /// <summary>The button beside the first text is enabled only when that path can name an object.</summary>
    public bool CanChooseOldObject => IsLibraryBased(OldPath);

    /// <summary>The button beside the second text is enabled only when that path can name an object.</summary>
    public bool CanChooseNewObject => IsLibraryBased(NewPath);

    /// <summary>The button beside the base text is enabled only when that path can name an object.</summary>
    public bool CanChooseBaseObject => IsLibraryBased(BasePath);

    /// <summary>The base's object button shows only in a three-way comparison.</summary>
    public bool ShowsBaseObject => WantsBase && CanChooseBaseObject;

    /// <summary>What is wrong with the chosen paths, said before the comparison is asked for rather than after it fails.</summary>
    public string? Problem
    {
        get
        {
            // While a needed field is still empty no problem is shown; CanCompare stays false
            // through its own emptiness checks.
            if (OldPath.Length == 0 || NewPath.Length == 0 || (WantsBase && BasePath.Length == 0))
            {
                return null;
            }
            foreach (var path in Paths())
            {
                // A path may address an object inside a library, so existence is checked on the
                // containing file, not the full address.
                var container = Container(path);
                if (!File.Exists(container))
                {
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.NewComparison_NoFile, path);
                }
                // The path itself is checked here, but the message names only the container's file
                // name.
                if (SupportedInputs.IsForeignLibrary(path))
                {
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.Shell_NotALibrary, Path.GetFileName(container));
                }
            }
            var addressed = Paths().ToArray();
            var library = addressed.Select(IsLibraryBased).ToArray();
            // Every path must be library-based or none may be; one of each is refused.
            if (library.Any(value => value) && library.Any(value => !value))
            {
                return Strings.NewComparison_MixedOrigins;
            }
            var wholeLibrary = addressed.Select(path => SupportedInputs.IsWholeLibrary(Container(path)) && !IsObjectAddress(path)).ToArray();
            // Two whole libraries may be compared as they are, but a three-way comparison needs an
            // object chosen in each.
            if (!WantsBase && wholeLibrary.All(value => value))
            {
                return null;
            }
            if (wholeLibrary.Any(value => value))
            {
                return Strings.NewComparison_SelectObject;
            }
            // Object types are compared by the lower-cased extension of the object name, so
            // "A.SRW" and "b.srw" count as the same type.
            var extensions = addressed.Select(p => Path.GetExtension(ObjectName(p)).ToLowerInvariant()).ToArray();
            return extensions.Distinct(StringComparer.Ordinal).Count() > 1
                ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.NewComparison_MixedTypes, string.Join(", ", extensions.Distinct(StringComparer.Ordinal)))
                : null;
        }
    }

    public bool CanCompare => OldPath.Length > 0 && NewPath.Length > 0 && (!WantsBase || BasePath.Length > 0) && Problem is null;

    /// <summary>Fills both paths from a recent pair.</summary>
    public void Use(RecentPair pair)
    {
        ArgumentNullException.ThrowIfNull(pair);
        OldPath = pair.Old;
        NewPath = pair.New;
    }

    public void Use(RecentTriple triple)
    {
        ArgumentNullException.ThrowIfNull(triple);
        OldPath = triple.File1;
        BasePath = triple.Base;
        NewPath = triple.File2;
    }

    /// <summary>Fills the fields from dropped files: two or more fill the first and second fields, and with three in a three-way comparison the middle one is the base.</summary>
    public void Drop(IReadOnlyList<string> paths)
    {
        ArgumentNullException.ThrowIfNull(paths);
        // Dropped entries that are not existing files, such as folders, are ignored.
        var files = paths.Where(File.Exists).ToArray();
        if (files.Length == 0)
        {
            return;
        }
        // Two or more files replace the fields in drop order; files past the third are ignored.
        if (files.Length >= 2)
        {
            OldPath = files[0];
            if (WantsBase && files.Length >= 3)
            {
                BasePath = files[1];
                NewPath = files[2];
            }
            else
            {
                NewPath = files[1];
            }
            return;
        }
        // A single file fills the first empty field in on-screen order (first, base, second); when
        // all are full it replaces the first.
        if (OldPath.Length == 0)
        {
            OldPath = files[0];
        }
        else if (WantsBase && BasePath.Length == 0)
        {
            BasePath = files[0];
        }
        else if (NewPath.Length == 0)
        {
            NewPath = files[0];
        }
        else
        {
            OldPath = files[0];
        }
    }

    private void Swap() => (OldPath, NewPath) = (NewPath, OldPath);

    private IEnumerable<string> Paths()
    {
        yield return OldPath;
        yield return NewPath;
        if (WantsBase)
        {
            yield return BasePath;
        }
    }

    private static string Container(string path) => InputAddress.Parse(path).ContainerPath;

    /// <summary>The name of the object inside a library, or the path itself.</summary>
    private static string ObjectName(string path) => InputAddress.Parse(path).EntryName ?? path;
    private static bool IsObjectAddress(string path) => InputAddress.Parse(path).IsObjectAddress;
    private static bool IsLibraryBased(string path) => path.Length > 0 && (IsObjectAddress(path) || SupportedInputs.IsWholeLibrary(Container(path)));

    private void SetPath(ref string field, string? value, string name)
    {
        // Paths are trimmed and null becomes empty, so the length checks elsewhere never see
        // whitespace-only or null paths.
        if (!SetProperty(ref field, value?.Trim() ?? string.Empty, name))
        {
            return;
        }
        Raise(nameof(Problem));
        Raise(nameof(CanCompare));
        // Only the object button beside the path that changed is raised; any name other than the
        // two listed is taken as the base path.
        Raise(name switch { nameof(OldPath) => nameof(CanChooseOldObject), nameof(NewPath) => nameof(CanChooseNewObject), _ => nameof(CanChooseBaseObject) });
        Raise(nameof(ShowsBaseObject));
        CommandManager.InvalidateRequerySuggested();
    }
}
