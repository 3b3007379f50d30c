/*
 * Holds an editable working copy of the application settings for the options dialog. The
 * constructor builds each drop-down as a list of (display label, stored name) pairs, builds the
 * font lists, and then calls Read to push the saved values through the property setters, which
 * clamp numeric ranges. The view binds to display labels. ToSettings maps each label back to its
 * stored name or enum value through the same pair lists, falling back to the original value or the
 * first entry when no label matches. Syntax colours are kept in one table per language, with the
 * empty key for the global table. The SyntaxColours grid shows one table at a time, so
 * StoreSyntaxScope must run before the scope changes or the settings are collected.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using PrineVik.App.Mvvm;
using PrineVik.App.Shell;
using PrineVik.App.Themes;
using PrineVik.Core.Parsing;
using PrineVik.Core.Settings;
using PrineVik.Core.Syntax;
using PrineVik.Core.Theming;
using PrineVik.App.Resources;

namespace PrineVik.App.ViewModels;

/// <summary>
/// The settings dialog's state - a working copy of the current settings the sheets edit, validated and normalised as they are read back.
/// </summary>
public sealed class OptionsViewModel : ObservableObject
{
    /// <summary>
    /// The category tree's top-level entries, in display order.
    /// </summary>
    public IReadOnlyList<string> Groups { get; } =
    [
        PrineVik.App.Resources.Strings.Options_Group_General,
        PrineVik.App.Resources.Strings.Options_Group_Colours,
        PrineVik.App.Resources.Strings.Options_Group_Folders,
        PrineVik.App.Resources.Strings.Options_Group_Windows,
        PrineVik.App.Resources.Strings.Options_Group_Text,
        PrineVik.App.Resources.Strings.Options_Group_PowerBuilder,
        PrineVik.App.Resources.Strings.Options_Group_TextCompare,
        PrineVik.App.Resources.Strings.Options_Group_Xml,
        PrineVik.App.Resources.Strings.Options_Group_JavaScript,
    ];

    /// <summary>
    /// The settings passed to the constructor, which this class only reads. ToSettings copies it
    /// with a with-expression, and its values are the fallbacks when a chosen label cannot be
    /// mapped back to an enum member.
    /// </summary>
    private readonly PrineVikSettings _original;
    /// <summary>
    /// Read does not set this, so the dialog opens on index 0 unless a caller sets SelectedGroup.
    /// </summary>
    private int _selectedGroup;
    private bool _confirmOnExit;
    private bool _loadLastSelection;
    private bool _loadLastThreeWay;
    private bool _warnIdentical;
    private bool _onlyChangedOnOpen;
    private bool _highlightLineModification;
    private bool _fullLineCompare;
    private string? _selectedFavourite;
    private bool _syncNames;
    private bool _keyFeatures;
    private bool _normaliseAttributeCase;
    private bool _normaliseUnquotedCase;
    private bool _ignoreWhitespace;
    private bool _ignoreAttributeSequence;
    private bool _ignoreNamespaceDefinition;
    private bool _ignoreNamespacePrefix;
    private bool _ignoreXmlComments;
    private bool _ignoreCData;
    private bool _ignoreElementSequence;
    private bool _parseJsFunctions;
    private bool _strictJs;
    /// <summary>
    /// Holds a display label from StartupSheets, not an enum name. ToSettings maps it back through
    /// _startupChoices.
    /// </summary>
    private string _startupSheet = string.Empty;
    /// <summary>
    /// Label is the text shown in the drop-down and Name is the enum member name the settings
    /// store. The pairs are built once in the constructor, in the order Enum.GetValues returns.
    /// </summary>
    private readonly List<(string Label, string Name)> _startupChoices = [];
    /// <summary>
    /// The first pair is the fallback for SchemeOf and DisplayOf, so its position decides what an
    /// unknown scheme reads or saves as.
    /// </summary>
    private readonly List<(string Label, string Name)> _schemeChoices = [];
    private string _applicationScheme = string.Empty;
    private string _syntaxTheme = string.Empty;
    /// <summary>
    /// The language key of the table the grid currently shows, empty for the global table. It
    /// differs from the picker's scope only inside the SyntaxLanguage setter, between storing the
    /// old grid and loading the new one.
    /// </summary>
    private string _syntaxScope = string.Empty;
    /// <summary>
    /// Every colour table's working copy, keyed by language name with the empty string for the
    /// global table. Both the language keys and each table's token names compare
    /// case-insensitively, so keys differing only in case address the same entry.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> _scopes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The first pair links the all-languages label to the empty key, which is the global table in
    /// _scopes.
    /// </summary>
    private readonly List<(string Label, string Name)> _languageScopes = [];
    private readonly List<(string Label, string Name)> _themeChoices = [];
    private string _newHighlight = string.Empty;
    private string _modifiedHighlight = string.Empty;
    private string _deletedHighlight = string.Empty;
    private string _emptyHighlight = string.Empty;
    private string _exclusionHighlight = string.Empty;
    private string _selectionFolder = string.Empty;
    private string _commandFolder = string.Empty;
    private string _fontFamily = "Consolas";
    private double _fontSize = 10d;
    private int _tabSize = 3;
    private string _navigationFontFamily = string.Empty;
    private double _navigationFontSize = 9d;
    private string _objectCompareType = string.Empty;
    private readonly List<(string Label, string Name)> _objectCompareChoices = [];
    private double _resyncThreshold = 0.5;
    private string _xmlCompareType = string.Empty;
    private readonly List<(string Label, string Name)> _xmlCompareChoices = [];
    /// <summary>
    /// Holds a display label from SyntaxLanguages. ReadSyntaxColours sets this field without going
    /// through the setter.
    /// </summary>
    private string _syntaxLanguage = string.Empty;

    /// <summary>
    /// One row per colourable token, created on the first LoadSyntaxScope and reused after that.
    /// Switching scope, scheme or theme rewrites the rows' values in place; it does not replace the
    /// rows.
    /// </summary>
    public ObservableCollection<SyntaxColourOverride> SyntaxColours { get; } = [];

    /// <summary>
    /// Read fills this from the settings without removing duplicates, while AddFavourite skips a
    /// path that differs from a listed one only in case.
    /// </summary>
    public ObservableCollection<string> Favourites { get; } = [];

    /// <summary>
    /// Built in the constructor with one entry per remembered window. ToSettings does not read it.
    /// </summary>
    public ObservableCollection<ResetWindow> ResettableWindows { get; } = [];

    /// <summary>
    /// Throws on null settings. The choice lists and font lists are built before Read, because Read
    /// maps stored names through the pair lists and uses NavigationFontFamilies[0].
    /// </summary>
    public OptionsViewModel(PrineVikSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _original = settings;

        foreach (StartupSheet sheet in Enum.GetValues<StartupSheet>())
        {
            _startupChoices.Add((SheetName(sheet), sheet.ToString()));
        }

        // Each label list is a snapshot of its pair list in the same order, so StartupSheets[i] is
        // the label of _startupChoices[i].
        StartupSheets = [.. _startupChoices.Select(choice => choice.Label)];

        _schemeChoices.Add((PrineVik.App.Resources.Strings.Options_ApplicationScheme_System, "System"));
        _schemeChoices.Add((PrineVik.App.Resources.Strings.Options_ApplicationScheme_Light, "Light"));
        _schemeChoices.Add((PrineVik.App.Resources.Strings.Options_ApplicationScheme_Dark, "Dark"));
        ApplicationSchemes = [.. _schemeChoices.Select(choice => choice.Label)];

        // An explicit order for the theme drop-down. ThemeName gives every member outside the
        // three named ones the follow-application label.
        SyntaxTheme[] themes =
        [
            PrineVik.Core.Settings.SyntaxTheme.FollowApplication,
            PrineVik.Core.Settings.SyntaxTheme.ClassicProDiff,
            PrineVik.Core.Settings.SyntaxTheme.Light,
            PrineVik.Core.Settings.SyntaxTheme.Dark,
        ];
        foreach (SyntaxTheme theme in themes)
        {
            _themeChoices.Add((ThemeName(theme), theme.ToString()));
        }

        SyntaxThemes = [.. _themeChoices.Select(choice => choice.Label)];

        // The empty name makes this first entry select the global table, matching the empty key in
        // _scopes.
        _languageScopes.Add((PrineVik.App.Resources.Strings.Options_SyntaxLanguageAll, string.Empty));
        foreach (string language in ParserRegistry.LanguageNames)
        {
            // The label comes from LanguageNames, while the registry name is kept as the key that
            // _scopes and the stored language tables use.
            _languageScopes.Add((LanguageNames.For(language), language));
        }

        SyntaxLanguages = [.. _languageScopes.Select(scope => scope.Label)];

        _objectCompareChoices.Add((PrineVik.App.Resources.Strings.Options_ObjectCompareType_Metadata, "Metadata"));
        _objectCompareChoices.Add((PrineVik.App.Resources.Strings.Options_ObjectCompareType_Binary, "Binary"));
        _objectCompareChoices.Add((PrineVik.App.Resources.Strings.Options_ObjectCompareType_Parsed, "Parsed"));
        ObjectCompareTypes = [.. _objectCompareChoices.Select(choice => choice.Label)];

        _xmlCompareChoices.Add((PrineVik.App.Resources.Strings.Options_XmlCompareType_Text, "Text"));
        _xmlCompareChoices.Add((PrineVik.App.Resources.Strings.Options_XmlCompareType_Parsed, "Parsed"));
        XmlCompareTypes = [.. _xmlCompareChoices.Select(choice => choice.Label)];

        // A saved editor font that is not installed is still offered, ahead of the installed ones.
        if (InstalledFonts.Value.Contains(settings.Editor.FontFamily, StringComparer.Ordinal))
        {
            // The shared lazily loaded list is reused as is when the saved editor font is already
            // installed.
            FontFamilies = InstalledFonts.Value;
        }
        else
        {
            // For example, a saved font "X" that is not installed gives ["X", then every installed
            // family], so the drop-down can still show the saved value.
            FontFamilies = [settings.Editor.FontFamily, .. InstalledFonts.Value];
        }

        // A sorted copy ordered only by name, not grouped monospaced-first like FontFamilies.
        // Because it is a copy, the insert below leaves the shared list untouched.
        List<string> navigationFonts = InstalledFonts.Value.Order(StringComparer.CurrentCultureIgnoreCase).ToList();
        string? savedNavigationFont = settings.Navigation.FontFamily;
        // A null or blank saved name is not inserted, because Read shows it as the interface
        // entry. The check is ordinal, so a saved name that differs from an installed one only in
        // case is added as its own entry.
        if (savedNavigationFont != null && !string.IsNullOrWhiteSpace(savedNavigationFont) && !navigationFonts.Contains(savedNavigationFont, StringComparer.Ordinal))
        {
            navigationFonts.Insert(0, savedNavigationFont);
        }

        // Index 0 is the interface-font label. Read, the NavigationFontFamily setter and
        // ToSettings all treat this entry as "no font stored", and ToSettings writes it as null.
        NavigationFontFamilies = [PrineVik.App.Resources.Strings.Options_NavigationFont_Interface, .. navigationFonts];

        foreach (RememberedWindow window in WindowMemory.Windows)
        {
            ResettableWindows.Add(new ResetWindow(window));
        }

        // Runs last so that every list above exists. The ApplicationScheme and SyntaxTheme setters
        // it calls are also what first create the grid rows.
        Read(settings);
    }

    public int SelectedGroup
    {
        get => _selectedGroup;
        set => SetProperty(ref _selectedGroup, value, nameof(SelectedGroup));
    }

    public bool ConfirmOnExit
    {
        get => _confirmOnExit;
        set => SetProperty(ref _confirmOnExit, value, nameof(ConfirmOnExit));
    }

    public bool LoadLastSelection
    {
        get => _loadLastSelection;
        set => SetProperty(ref _loadLastSelection, value, nameof(LoadLastSelection));
    }

    public bool LoadLastThreeWay
    {
        get => _loadLastThreeWay;
        set => SetProperty(ref _loadLastThreeWay, value, nameof(LoadLastThreeWay));
    }

    public bool WarnIdentical
    {
        get => _warnIdentical;
        set => SetProperty(ref _warnIdentical, value, nameof(WarnIdentical));
    }

    public bool OnlyChangedOnOpen
    {
        get => _onlyChangedOnOpen;
        set => SetProperty(ref _onlyChangedOnOpen, value, nameof(OnlyChangedOnOpen));
    }

    public IReadOnlyList<string> StartupSheets { get; }

    public string StartupSheet
    {
        get => _startupSheet;
        set => SetProperty(ref _startupSheet, value, nameof(StartupSheet));
    }

    public IReadOnlyList<string> ApplicationSchemes { get; }

    public string ApplicationScheme
    {
        get => _applicationScheme;
        set
        {
            // SetProperty returns false when the value is unchanged, which skips the reseed.
            if (!SetProperty(ref _applicationScheme, value, nameof(ApplicationScheme)))
            {
                return;
            }

            // Rows without an override take their colours from a palette built from the scheme, so
            // the grid is stored and then reloaded to pick up the new colours.
            ReseedSyntaxDefaults();
        }
    }

    public IReadOnlyList<string> SyntaxThemes { get; }

    public string SyntaxTheme
    {
        get => _syntaxTheme;
        set
        {
            if (!SetProperty(ref _syntaxTheme, value, nameof(SyntaxTheme)))
            {
                return;
            }

            ReseedSyntaxDefaults();
        }
    }

    public IReadOnlyList<string> SyntaxLanguages { get; }

    /// <summary>
    /// The language whose colour table the grid edits - the first entry the global table.
    /// </summary>
    public string SyntaxLanguage
    {
        get => _syntaxLanguage;
        set
        {
            // A null from the binding falls back to the first entry, which is the global table.
            string language = value ?? SyntaxLanguages[0];
            if (!SetProperty(ref _syntaxLanguage, language, nameof(SyntaxLanguage)))
            {
                return;
            }

            // The order matters. The grid is stored while _syntaxScope still names the old scope;
            // updating the scope first would write the old grid's edits into the new language's
            // table. A label that ScopeOf cannot match selects the global table.
            StoreSyntaxScope();
            _syntaxScope = ScopeOf(language);
            LoadSyntaxScope();
        }
    }

    /// <summary>
    /// Every member other than the two named ones shows the None label. If several members share a
    /// label, mapping that label back through Find returns the first such pair.
    /// </summary>
    private static string SheetName(StartupSheet sheet) => sheet switch
    {
        PrineVik.Core.Settings.StartupSheet.FileSelection => PrineVik.App.Resources.Strings.Options_StartupSheet_FileSelection,
        PrineVik.Core.Settings.StartupSheet.ThreeWayCompare => PrineVik.App.Resources.Strings.Options_StartupSheet_ThreeWayCompare,
        _ => PrineVik.App.Resources.Strings.Options_StartupSheet_None,
    };

    /// <summary>
    /// The stored scheme name for a displayed one, the first scheme's when the display is none of theirs.
    /// </summary>
    private string SchemeOf(string display) =>
        _schemeChoices.Find(choice => string.Equals(choice.Label, display, StringComparison.Ordinal)).Name ?? _schemeChoices[0].Name;

    /// <summary>
    /// The displayed entry for a stored name, the first entry when the name is none of theirs.
    /// </summary>
    private static string DisplayOf(List<(string Label, string Name)> choices, string id) =>
        choices.Find(choice => string.Equals(choice.Name, id, StringComparison.OrdinalIgnoreCase)).Label ?? choices[0].Label;

    /// <summary>
    /// Every member other than the three named ones shows the follow-application label, the same
    /// label as FollowApplication itself.
    /// </summary>
    private static string ThemeName(SyntaxTheme theme) => theme switch
    {
        PrineVik.Core.Settings.SyntaxTheme.ClassicProDiff => PrineVik.App.Resources.Strings.Options_SyntaxTheme_ClassicProDiff,
        PrineVik.Core.Settings.SyntaxTheme.Light => PrineVik.App.Resources.Strings.Options_SyntaxTheme_Light,
        PrineVik.Core.Settings.SyntaxTheme.Dark => PrineVik.App.Resources.Strings.Options_SyntaxTheme_Dark,
        _ => PrineVik.App.Resources.Strings.Options_SyntaxTheme_FollowApplication,
    };

    /// <summary>
    /// An unknown label makes Find return the default tuple. Its null Name becomes the empty
    /// string, which Parse rejects, so the result is FollowApplication.
    /// </summary>
    private SyntaxTheme ThemeOf(string display) =>
        Parse(_themeChoices.Find(choice => string.Equals(choice.Label, display, StringComparison.Ordinal)).Name ?? string.Empty, PrineVik.Core.Settings.SyntaxTheme.FollowApplication);

    /// <summary>
    /// An unknown label makes Find return a tuple with a null Name, which gives the empty key, so
    /// the global table is used.
    /// </summary>
    private string ScopeOf(string display) =>
        _languageScopes.Find(scope => string.Equals(scope.Label, display, StringComparison.Ordinal)).Name ?? string.Empty;

    public string NewHighlight
    {
        get => _newHighlight;
        set => SetProperty(ref _newHighlight, value, nameof(NewHighlight));
    }

    public string ModifiedHighlight
    {
        get => _modifiedHighlight;
        set => SetProperty(ref _modifiedHighlight, value, nameof(ModifiedHighlight));
    }

    public string DeletedHighlight
    {
        get => _deletedHighlight;
        set => SetProperty(ref _deletedHighlight, value, nameof(DeletedHighlight));
    }

    public string EmptyHighlight
    {
        get => _emptyHighlight;
        set => SetProperty(ref _emptyHighlight, value, nameof(EmptyHighlight));
    }

    public string ExclusionHighlight
    {
        get => _exclusionHighlight;
        set => SetProperty(ref _exclusionHighlight, value, nameof(ExclusionHighlight));
    }

    public bool HighlightLineModification
    {
        get => _highlightLineModification;
        set => SetProperty(ref _highlightLineModification, value, nameof(HighlightLineModification));
    }

    public bool FullLineCompare
    {
        get => _fullLineCompare;
        set => SetProperty(ref _fullLineCompare, value, nameof(FullLineCompare));
    }

    public string SelectionFolder
    {
        get => _selectionFolder;
        set => SetProperty(ref _selectionFolder, value, nameof(SelectionFolder));
    }

    public string CommandFolder
    {
        get => _commandFolder;
        set => SetProperty(ref _commandFolder, value, nameof(CommandFolder));
    }

    public string? SelectedFavourite
    {
        get => _selectedFavourite;
        set => SetProperty(ref _selectedFavourite, value, nameof(SelectedFavourite));
    }

    /// <summary>
    /// Adds a favourite folder unless it is already listed, and selects it.
    /// </summary>
    public void AddFavourite(string path)
    {
        // A null, empty or whitespace-only path throws rather than adding a blank entry.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        // A path already listed in any casing is ignored, and the current selection stays where it
        // was.
        if (Favourites.Contains(path, StringComparer.OrdinalIgnoreCase))
        {
            return;
        }

        Favourites.Add(path);
        SelectedFavourite = path;
    }

    public void RemoveSelectedFavourite()
    {
        string? selected = _selectedFavourite;
        if (selected == null)
        {
            return;
        }

        // Remove uses the collection's default string equality. If the selected value is not in
        // the list, nothing is removed, but the selection is still cleared.
        Favourites.Remove(selected);
        SelectedFavourite = null;
    }

    public IReadOnlyList<string> FontFamilies { get; }

    public string FontFamily
    {
        get => _fontFamily;
        set => SetProperty(ref _fontFamily, value, nameof(FontFamily));
    }

    public double FontSize
    {
        get => _fontSize;
        // The value is clamped before SetProperty compares it, so 40 is stored as 32 and 3 as 6. A
        // new value that clamps to the current one raises no change.
        set => SetProperty(ref _fontSize, Math.Clamp(value, 6d, 32d), nameof(FontSize));
    }

    public int TabSize
    {
        get => _tabSize;
        // Clamped to 1 through 16, so 0 becomes 1 and 20 becomes 16.
        set => SetProperty(ref _tabSize, Math.Clamp(value, 1, 16), nameof(TabSize));
    }

    public IReadOnlyList<string> NavigationFontFamilies { get; }

    public string NavigationFontFamily
    {
        get => _navigationFontFamily;
        // A null from the binding selects the interface entry at index 0, which ToSettings saves
        // as null.
        set => SetProperty(ref _navigationFontFamily, value ?? NavigationFontFamilies[0], nameof(NavigationFontFamily));
    }

    public double NavigationFontSize
    {
        get => _navigationFontSize;
        set => SetProperty(ref _navigationFontSize, Math.Clamp(value, 6d, 32d), nameof(NavigationFontSize));
    }

    public IReadOnlyList<string> ObjectCompareTypes { get; }

    public string ObjectCompareType
    {
        get => _objectCompareType;
        set => SetProperty(ref _objectCompareType, value, nameof(ObjectCompareType));
    }

    public bool SyncNames
    {
        get => _syncNames;
        set => SetProperty(ref _syncNames, value, nameof(SyncNames));
    }

    public bool KeyFeatures
    {
        get => _keyFeatures;
        set => SetProperty(ref _keyFeatures, value, nameof(KeyFeatures));
    }

    public bool NormaliseAttributeCase
    {
        get => _normaliseAttributeCase;
        set => SetProperty(ref _normaliseAttributeCase, value, nameof(NormaliseAttributeCase));
    }

    public bool NormaliseUnquotedCase
    {
        get => _normaliseUnquotedCase;
        set => SetProperty(ref _normaliseUnquotedCase, value, nameof(NormaliseUnquotedCase));
    }

    public bool IgnoreWhitespace
    {
        get => _ignoreWhitespace;
        set => SetProperty(ref _ignoreWhitespace, value, nameof(IgnoreWhitespace));
    }

    public double ResyncThreshold
    {
        get => _resyncThreshold;
        // Clamped to the range 0 to 1, so 1.5 is stored as 1 and -0.2 as 0.
        set => SetProperty(ref _resyncThreshold, Math.Clamp(value, 0d, 1d), nameof(ResyncThreshold));
    }

    public IReadOnlyList<string> XmlCompareTypes { get; }

    public string XmlCompareType
    {
        get => _xmlCompareType;
        set => SetProperty(ref _xmlCompareType, value, nameof(XmlCompareType));
    }

    public bool IgnoreAttributeSequence
    {
        get => _ignoreAttributeSequence;
        set => SetProperty(ref _ignoreAttributeSequence, value, nameof(IgnoreAttributeSequence));
    }

    public bool IgnoreNamespaceDefinition
    {
        get => _ignoreNamespaceDefinition;
        set => SetProperty(ref _ignoreNamespaceDefinition, value, nameof(IgnoreNamespaceDefinition));
    }

    public bool IgnoreNamespacePrefix
    {
        get => _ignoreNamespacePrefix;
        set => SetProperty(ref _ignoreNamespacePrefix, value, nameof(IgnoreNamespacePrefix));
    }

    public bool IgnoreXmlComments
    {
        get => _ignoreXmlComments;
        set => SetProperty(ref _ignoreXmlComments, value, nameof(IgnoreXmlComments));
    }

    public bool IgnoreCData
    {
        get => _ignoreCData;
        set => SetProperty(ref _ignoreCData, value, nameof(IgnoreCData));
    }

    public bool IgnoreElementSequence
    {
        get => _ignoreElementSequence;
        set => SetProperty(ref _ignoreElementSequence, value, nameof(IgnoreElementSequence));
    }

    public bool ParseJsFunctions
    {
        get => _parseJsFunctions;
        set => SetProperty(ref _parseJsFunctions, value, nameof(ParseJsFunctions));
    }

    public bool StrictJs
    {
        get => _strictJs;
        set => SetProperty(ref _strictJs, value, nameof(StrictJs));
    }

    /// <summary>
    /// Called only from the constructor. Each value goes through its public setter, so stored
    /// numbers are clamped (a saved tab size of 40 reads as 16) and label properties receive
    /// display labels from DisplayOf or Choose. Setting ApplicationScheme and SyntaxTheme here
    /// already runs the reseed against empty tables, which creates the grid rows; ReadSyntaxColours
    /// then replaces the tables and reloads the grid.
    /// </summary>
    private void Read(PrineVikSettings settings)
    {
        ConfirmOnExit = settings.General.ConfirmOnExit;
        LoadLastSelection = settings.General.LoadLastFileSelection;
        LoadLastThreeWay = settings.General.LoadLastThreeWayCompare;
        WarnIdentical = settings.General.WarnWhenFilesAreIdentical;
        OnlyChangedOnOpen = settings.General.ShowOnlyChangedItemsOnOpen;
        // The enum value is turned into its name and matched case-insensitively against the pairs.
        // A name that matches no pair shows the first pair's label.
        StartupSheet = DisplayOf(_startupChoices, settings.General.StartupSheet.ToString());

        ApplicationScheme = DisplayOf(_schemeChoices, settings.Colours.ApplicationScheme);
        // The theme goes through ThemeName and Choose, so it is matched on its label instead of
        // its enum name as DisplayOf does.
        SyntaxTheme = Choose(SyntaxThemes, ThemeName(settings.Colours.SyntaxTheme));
        NewHighlight = settings.Colours.NewHighlight;
        ModifiedHighlight = settings.Colours.ModifiedHighlight;
        DeletedHighlight = settings.Colours.DeletedHighlight;
        EmptyHighlight = settings.Colours.EmptyHighlight;
        ExclusionHighlight = settings.Colours.ExclusionHighlight;
        HighlightLineModification = settings.Colours.HighlightLineModification;
        FullLineCompare = settings.Colours.FullModifiedLineCompare;
        // This comes after the scheme and theme are set, so the reload it ends with builds the
        // palette from the values just read.
        ReadSyntaxColours(settings.Colours);

        // A null folder becomes empty for the text box. ToSettings passes it through Blank, which
        // turns empty or whitespace back into null.
        SelectionFolder = settings.Folders.SelectionFolder ?? string.Empty;
        CommandFolder = settings.Folders.CommandFileFolder ?? string.Empty;
        // Favourites are added in stored order, keeping any duplicates.
        foreach (string favourite in settings.Folders.Favourites)
        {
            Favourites.Add(favourite);
        }

        FontFamily = settings.Editor.FontFamily;
        FontSize = settings.Editor.FontSize;
        TabSize = settings.Editor.TabSize;
        // A null, empty or whitespace-only stored font shows the interface entry, which ToSettings
        // writes back as null.
        NavigationFontFamily = string.IsNullOrWhiteSpace(settings.Navigation.FontFamily) ? NavigationFontFamilies[0] : settings.Navigation.FontFamily;
        NavigationFontSize = settings.Navigation.FontSize;

        // The same name-to-label mapping as StartupSheet. An unknown name shows the first pair's
        // label, which ToSettings then saves as that first pair's value.
        ObjectCompareType = DisplayOf(_objectCompareChoices, settings.PowerBuilder.ObjectCompareType.ToString());
        SyncNames = settings.PowerBuilder.SyncModifiedFunctionNames;
        KeyFeatures = settings.PowerBuilder.IncludeDataWindowKeyFeatures;
        NormaliseAttributeCase = settings.PowerBuilder.NormaliseDataWindowAttributeCase;
        NormaliseUnquotedCase = settings.PowerBuilder.NormaliseDataWindowUnquotedCase;

        IgnoreWhitespace = settings.TextCompare.IgnoreWhitespace;
        // A stored threshold outside 0 to 1 is clamped here, so the clamped value is what
        // ToSettings writes back.
        ResyncThreshold = settings.TextCompare.ResyncDistanceThreshold;

        XmlCompareType = DisplayOf(_xmlCompareChoices, settings.Xml.CompareType.ToString());
        IgnoreAttributeSequence = settings.Xml.IgnoreAttributeSequence;
        IgnoreNamespaceDefinition = settings.Xml.IgnoreNamespaceDefinition;
        IgnoreNamespacePrefix = settings.Xml.IgnoreNamespacePrefix;
        IgnoreXmlComments = settings.Xml.IgnoreComments;
        IgnoreCData = settings.Xml.IgnoreCData;
        IgnoreElementSequence = settings.Xml.IgnoreElementSequence;

        ParseJsFunctions = settings.JavaScript.ParseFunctions;
        StrictJs = settings.JavaScript.StrictParsing;
    }

    /// <summary>
    /// The settings these choices would be saved as - every member read back into its settings type and the untouched remainder carried through unchanged.
    /// </summary>
    public PrineVikSettings ToSettings() => _original with
    {
        General = new GeneralSettings
        {
            ConfirmOnExit = ConfirmOnExit,
            LoadLastFileSelection = LoadLastSelection,
            LoadLastThreeWayCompare = LoadLastThreeWay,
            WarnWhenFilesAreIdentical = WarnIdentical,
            ShowOnlyChangedItemsOnOpen = OnlyChangedOnOpen,
            StartupSheet = Parse(_startupChoices.Find(choice => string.Equals(choice.Label, StartupSheet, StringComparison.Ordinal)).Name ?? string.Empty, _original.General.StartupSheet),
        },

        Colours = new ColourSettings
        {
            ApplicationScheme = SchemeOf(ApplicationScheme),
            SyntaxTheme = ThemeOf(SyntaxTheme),
            NewHighlight = NewHighlight,
            ModifiedHighlight = ModifiedHighlight,
            DeletedHighlight = DeletedHighlight,
            EmptyHighlight = EmptyHighlight,
            ExclusionHighlight = ExclusionHighlight,
            HighlightLineModification = HighlightLineModification,
            FullModifiedLineCompare = FullLineCompare,
            SyntaxColours = CollectSyntaxColours(),
            LanguageSyntaxColours = CollectLanguageColours(),
        },

        Folders = new FolderSettings
        {
            SelectionFolder = Blank(SelectionFolder),
            CommandFileFolder = Blank(CommandFolder),
            Favourites = [.. Favourites],
        },

        Editor = new EditorSettings
        {
            FontFamily = FontFamily,
            FontSize = (float)FontSize,
            TabSize = TabSize,
        },

        Navigation = _original.Navigation with
        {
            FontFamily = string.Equals(NavigationFontFamily, NavigationFontFamilies[0], StringComparison.Ordinal) ? null : NavigationFontFamily,
            FontSize = (float)NavigationFontSize,
        },

        PowerBuilder = new PowerBuilderSettings
        {
            ObjectCompareType = Parse(_objectCompareChoices.Find(choice => string.Equals(choice.Label, ObjectCompareType, StringComparison.Ordinal)).Name ?? string.Empty, _original.PowerBuilder.ObjectCompareType),
            SyncModifiedFunctionNames = SyncNames,
            IncludeDataWindowKeyFeatures = KeyFeatures,
            NormaliseDataWindowAttributeCase = NormaliseAttributeCase,
            NormaliseDataWindowUnquotedCase = NormaliseUnquotedCase,
        },

        TextCompare = new TextCompareSettings
        {
            IgnoreWhitespace = IgnoreWhitespace,
            ResyncDistanceThreshold = ResyncThreshold,
        },

        Xml = new XmlSettings
        {
            CompareType = Parse(_xmlCompareChoices.Find(choice => string.Equals(choice.Label, XmlCompareType, StringComparison.Ordinal)).Name ?? string.Empty, _original.Xml.CompareType),
            IgnoreAttributeSequence = IgnoreAttributeSequence,
            IgnoreNamespaceDefinition = IgnoreNamespaceDefinition,
            IgnoreNamespacePrefix = IgnoreNamespacePrefix,
            IgnoreComments = IgnoreXmlComments,
            IgnoreCData = IgnoreCData,
            IgnoreElementSequence = IgnoreElementSequence,
        },

        JavaScript = new JavaScriptSettings
        {
            ParseFunctions = ParseJsFunctions,
            StrictParsing = StrictJs,
        },
    };

    /// <summary>
    /// The token classes this table colours - every token class but the empty one.
    /// </summary>
    private static IEnumerable<TokenClass> ColourableTokens() => Enum.GetValues<TokenClass>().Where(token => token != TokenClass.Whitespace);

    private void ReadSyntaxColours(ColourSettings colours)
    {
        // The global table is kept under the empty scope, each language's table under its own name.
        _scopes.Clear();
        // Copying keeps edits inside the dialog until ToSettings runs. It also makes every table
        // case-insensitive, whatever comparer the stored dictionaries used.
        _scopes[string.Empty] = Copy(colours.SyntaxColours);
        foreach (var (language, table) in colours.LanguageSyntaxColours)
        {
            // Each language table is copied under its language name. A name that differs from an
            // earlier one only in case replaces that earlier table.
            _scopes[language] = Copy(table);
        }

        // The picker resets to its first entry, the current scope with it.
        _syntaxScope = string.Empty;
        // This sets the field directly instead of using the SyntaxLanguage setter. The setter
        // would first store the existing grid, whose rows are not marked overridden, into the
        // freshly read global table and so remove its entries. It would also skip the reload when
        // the picker already shows the first entry.
        SetProperty(ref _syntaxLanguage, SyntaxLanguages[0], nameof(SyntaxLanguage));
        LoadSyntaxScope();
    }

    /// <summary>
    /// A mutable case-insensitive copy of one scope's table.
    /// </summary>
    private static Dictionary<string, string> Copy(IReadOnlyDictionary<string, string> from)
    {
        Dictionary<string, string> copy = new(StringComparer.OrdinalIgnoreCase);
        foreach (var (name, value) in from)
        {
            // Into a case-insensitive table, so when the source holds both "a" and "A", the later
            // value in enumeration order wins.
            copy[name] = value;
        }

        return copy;
    }
    /// <summary>
    /// Loads the current scope into the colour grid - its stored values, each set with the seeds the scope defaults to.
    /// </summary>
    private void LoadSyntaxScope()
    {
        // A token either shows the value stored for this scope (an override) or the colour the theme gives it.
        string application = SchemeOf(ApplicationScheme);
        // Scope creates and registers an empty table when this language has none yet.
        var stored = Scope(_syntaxScope);
        // The palette receives only the chosen theme and a base table. It is also given
        // ThemeManager's dark/light answer for the stored scheme name, not the display label.
        ChangePalette palette = new(
            new ColourSettings
            {
                // A language scope's defaults follow the global table; the global scope's follow the theme alone.
                SyntaxTheme = ThemeOf(SyntaxTheme),
                SyntaxColours = _syntaxScope.Length == 0 ? EmptyOverrides() : Scope(string.Empty),
            },
            ThemeManager.WouldBeDark(application));
        // Rows are created only when the grid is empty, which happens on the first load. Later
        // loads reuse the rows in ColourableTokens order.
        if (SyntaxColours.Count == 0)
        {
            foreach (TokenClass token in ColourableTokens())
            {
                SyntaxColours.Add(new SyntaxColourOverride(token, Format(palette.Syntax(token))));
            }
        }

        foreach (SyntaxColourOverride row in SyntaxColours)
        {
            // The table's comparer makes this lookup case-insensitive.
            bool overridden = stored.TryGetValue(row.Token.ToString(), out string? stale);
            row.ThemeColour = Format(palette.Syntax(row.Token));
            row.IsOverridden = overridden;
            // The null-forgiving operator is used only when TryGetValue found the entry.
            row.Value = overridden ? stale! : row.ThemeColour;
            // StoreSyntaxScope writes and removes under SettingsKey: the spelling found in the
            // table when the row is overridden, otherwise the token's own name.
            row.SettingsKey = overridden ? KeyFor(stored, row.Token) : row.Token.ToString();
        }
    }

    /// <summary>
    /// Stores the current grid onto the scope it was loaded from.
    /// </summary>
    private void StoreSyntaxScope()
    {
        // An overridden token's colour is stored, any other token's entry dropped.
        Dictionary<string, string> stored = Scope(_syntaxScope);
        foreach (SyntaxColourOverride row in SyntaxColours)
        {
            // An overridden row writes its value, replacing any existing entry under the same key
            // in any casing.
            if (row.IsOverridden)
            {
                stored[row.SettingsKey] = row.Value;
                continue;
            }

            // Removing rows that are not overridden means resetting a row to its theme colour
            // drops its entry. Removing a key that is not there does nothing.
            stored.Remove(row.SettingsKey);
        }
    }

    /// <summary>
    /// A scope's colour table, made on demand - the empty scope the global defaults.
    /// </summary>
    private Dictionary<string, string> Scope(string language)
    {
        // The table returned is the live one held in _scopes, so callers' writes persist.
        if (_scopes.TryGetValue(language, out Dictionary<string, string>? found))
        {
            return found;
        }

        Dictionary<string, string> created = new(StringComparer.OrdinalIgnoreCase);
        // Registering the new table is what lets StoreSyntaxScope's writes to a new language reach
        // CollectLanguageColours.
        _scopes[language] = created;
        return created;
    }

    /// <summary>
    /// The name a token's colour is kept under - the name it was stored under, or the token's own name when none matches.
    /// </summary>
    private static string KeyFor(Dictionary<string, string> scope, TokenClass token)
    {
        foreach (var (stored, _) in scope)
        {
            // A linear scan that returns the first key, in enumeration order, matching the token's
            // name in any casing.
            if (string.Equals(stored, token.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return stored;
            }
        }

        // With no stored key, the token's own name is used.
        return token.ToString();
    }

    /// <summary>
    /// Reloads the grid after a colour the rows' seeds follow changed - scheme or syntax theme.
    /// </summary>
    private void ReseedSyntaxDefaults()
    {
        // The grid is stored first so overrides survive the reload. Only rows without an override
        // change colour.
        StoreSyntaxScope();
        LoadSyntaxScope();
    }

    /// <summary>
    /// The global table's stored overrides read back - the global scope's entries plus any original entry whose name is no token class.
    /// </summary>
    private IReadOnlyDictionary<string, string> CollectSyntaxColours()
    {
        // Stores the grid first so edits to the scope on screen are included even when that scope
        // is the global one.
        StoreSyntaxScope();
        Dictionary<string, string> result = new(StringComparer.OrdinalIgnoreCase);
        foreach ((string name, string value) in Scope(string.Empty))
        {
            result[name] = value;
        }

        // Entries this build cannot name are carried through unchanged.
        foreach (var (name, value) in _original.Colours.SyntaxColours)
        {
            // Enum.TryParse also accepts numeric text, so a name such as "3" counts as a token
            // class and is not carried by this loop.
            if (!Enum.TryParse(name, ignoreCase: true, out TokenClass _))
            {
                // For names that are no token class, the original value is written over whatever
                // the global scope holds.
                result[name] = value;
            }
        }

        return result;
    }

    /// <summary>
    /// The per-language tables read back - every non-empty language scope, the empty scope left to the global table.
    /// </summary>
    private IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> CollectLanguageColours()
    {
        StoreSyntaxScope();
        Dictionary<string, IReadOnlyDictionary<string, string>> result = new(StringComparer.OrdinalIgnoreCase);
        foreach (var (language, table) in _scopes)
        {
            // Empty tables are left out, so a language whose overrides have all been reset is not
            // written at all.
            if (language.Length != 0 && table.Count != 0)
            {
                // Each table is copied, so the returned settings do not share the dialog's mutable
                // dictionaries.
                result[language] = new Dictionary<string, string>(table, StringComparer.OrdinalIgnoreCase);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns a new empty table on every call. LoadSyntaxScope uses it as the global scope's base,
    /// so the global defaults come from the theme alone.
    /// </summary>
    private static Dictionary<string, string> EmptyOverrides() => new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A colour as its #RRGGBB settings value.
    /// </summary>
    private static string Format(Rgb colour) =>
        string.Create(CultureInfo.InvariantCulture, $"#{colour.R:X2}{colour.G:X2}{colour.B:X2}");

    /// <summary>
    /// A settings string as a nullable: blank collapses to null, anything else stored trimmed.
    /// </summary>
    private static string? Blank(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// The entry a stored name stands for, or the first entry when the name is none of theirs.
    /// </summary>
    private static string Choose(IReadOnlyList<string> options, string wanted) => options.FirstOrDefault(option => string.Equals(option, wanted, StringComparison.OrdinalIgnoreCase)) ?? options[0];

    /// <summary>
    /// Matches case-insensitively. An empty or unknown name returns the fallback, while numeric
    /// text parses even when no member has that value.
    /// </summary>
    private static T Parse<T>(string name, T fallback) where T : struct, Enum =>
        Enum.TryParse(name, ignoreCase: true, out T parsed) ? parsed : fallback;

    /// <summary>
    /// Every system font family's name, the monospaced families first and the proportional ones after, each group sorted by name.
    /// </summary>
    private static IReadOnlyList<string> LoadFonts()
    {
        List<string> monospaced = [];
        List<string> proportional = [];
        foreach (System.Windows.Media.FontFamily family in System.Windows.Media.Fonts.SystemFontFamilies)
        {
            // Source is the family's name as the font system reports it. A family with an empty
            // name is skipped.
            string name = family.Source;
            if (name.Length != 0)
            {
                (IsMonospaced(family) ? monospaced : proportional).Add(name);
            }
        }

        // The groups are sorted separately and then joined, which keeps the monospaced families
        // ahead of the proportional ones.
        monospaced.Sort(StringComparer.CurrentCultureIgnoreCase);
        proportional.Sort(StringComparer.CurrentCultureIgnoreCase);
        return [.. monospaced, .. proportional];
    }

    /// <summary>
    /// Whether a family's faces advance every character the same - the 'i' and the 'W' landing on the same advance the criterion, read from the first face with a glyph table.
    /// </summary>
    private static bool IsMonospaced(System.Windows.Media.FontFamily family)
    {
        try
        {
            // The first face that has a glyph typeface and glyphs for both characters decides the
            // answer. Later faces are not examined.
            foreach (System.Windows.Media.Typeface typeface in family.GetTypefaces())
            {
                if (typeface.TryGetGlyphTypeface(out System.Windows.Media.GlyphTypeface glyphs)
                    && glyphs.CharacterToGlyphMap.TryGetValue('i', out ushort narrow)
                    && glyphs.CharacterToGlyphMap.TryGetValue('W', out ushort wide))
                {
                    // Advance widths are given relative to the em size, so 0.001 of an em is the
                    // tolerance for calling the two widths equal.
                    return Math.Abs(glyphs.AdvanceWidths[narrow] - glyphs.AdvanceWidths[wide]) < 0.001;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or FileFormatException or NotSupportedException)
        {
            // A family without a readable face is no monospaced family.
        }

        // Also reached when no face has both glyphs, so such a family is grouped with the
        // proportional fonts.
        return false;
    }

    /// <summary>
    /// The fonts are loaded once, when the first dialog is constructed, and the list is shared by
    /// every later instance in the process. With the default Lazy mode, an exception from LoadFonts
    /// is cached and thrown again on each later access.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<string>> InstalledFonts = new(() => LoadFonts());
}
