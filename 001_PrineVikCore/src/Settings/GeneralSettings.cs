/*
 * Immutable record of general startup and exit preferences; every switch except ConfirmOnExit
 * defaults to true, and StartupSheet defaults to None.
 */
namespace PrineVik.Core.Settings;

/// <summary>The General tab of the preferences.</summary>
public sealed record GeneralSettings
{
    public bool ConfirmOnExit { get; init; }

    public bool LoadLastFileSelection { get; init; } = true;

    public bool LoadLastThreeWayCompare { get; init; } = true;

    public bool WarnWhenFilesAreIdentical { get; init; } = true;

    public bool ShowOnlyChangedItemsOnOpen { get; init; } = true;

    public StartupSheet StartupSheet { get; init; } = StartupSheet.None;
}
