namespace PrineVik.Core.Settings;

/// <summary>The Editor tab of the preferences.</summary>
public sealed record EditorSettings
{
    public string? FontFamily { get; init; } = "Consolas";

    public float FontSize { get; init; } = 10f;

    /// <summary>
    /// Counted in columns; 3 means a tab spans three spaces.
    /// </summary>
    public int TabSize { get; init; } = 3;
}
