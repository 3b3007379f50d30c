namespace PrineVik.Core.Settings;

/// <summary>
/// The user's PRINEVIK preferences, accumulated on the Options / Preferences dialog - one record per
/// tab, so each settings area is independently loadable and savable.
/// </summary>
public sealed record PrineVikSettings
{
    /// <summary>The version of the settings schema.</summary>
    public int SchemaVersion { get; init; } = 2;

    /// <summary>The General tab.</summary>
    public GeneralSettings General { get; init; } = new GeneralSettings();

    /// <summary>The Colours tab.</summary>
    public ColourSettings Colours { get; init; } = new ColourSettings();

    /// <summary>The Folders tab - selection & command file handling.</summary>
    public FolderSettings Folders { get; init; } = new FolderSettings();

    /// <summary>The Editor tab - font and tab size of the source editor.</summary>
    public EditorSettings Editor { get; init; } = new EditorSettings();

    /// <summary>The Navigation tab.</summary>
    public NavigationSettings Navigation { get; init; } = new NavigationSettings();

    /// <summary>The PowerBuilder tab.</summary>
    public PowerBuilderSettings PowerBuilder { get; init; } = new PowerBuilderSettings();

    /// <summary>The Text Compare tab.</summary>
    public TextCompareSettings TextCompare { get; init; } = new TextCompareSettings();

    /// <summary>The XML tab.</summary>
    public XmlSettings Xml { get; init; } = new XmlSettings();

    /// <summary>The JavaScript tab.</summary>
    public JavaScriptSettings JavaScript { get; init; } = new JavaScriptSettings();
}
