/*
 * Immutable record of the navigation pane's font; properties are fixed at initialisation, and
 * FontSize starts at DefaultFontSize unless set.
 */
using System.Text.Json.Serialization;

namespace PrineVik.Core.Settings;

/// <summary>Persisted state of the navigation pane.</summary>
public sealed record NavigationSettings
{
    public const float DefaultFontSize = 9f;

    public string? FontFamily
    {
        get => field;
        init;
    }

    public float FontSize
    {
        get => field;
        init;
    } = DefaultFontSize;
}
