/*
 * Immutable record of colour preferences: a scheme name, hex highlight colours for new, modified,
 * deleted, empty and excluded lines, line-comparison switches, a syntax theme, and syntax colour
 * maps. The two map properties fall back to a fresh empty dictionary when given null, so readers
 * never need a null check.
 */
using System;
using System.Collections.Generic;

namespace PrineVik.Core.Settings;

/// <summary>The Colours tab of the preferences.</summary>
public sealed record ColourSettings
{
    private readonly IReadOnlyDictionary<string, string> _syntaxColours = NoClasses;
    private readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> _languageSyntaxColours = NoLanguages;

    public string? ApplicationScheme { get; init; } = "System";

    public string? NewHighlight { get; init; } = "#DDF5DD";

    public string? ModifiedHighlight { get; init; } = "#FFF6D5";

    public string? DeletedHighlight { get; init; } = "#FBDDDD";

    public string? EmptyHighlight { get; init; } = "#F0F0F0";

    public string? ExclusionHighlight { get; init; } = "#E8E8F5";

    public bool HighlightLineModification { get; init; } = true;

    public bool FullModifiedLineCompare { get; init; }

    public SyntaxTheme SyntaxTheme { get; init; }

    /// <summary>Syntax colours by class name; never <c>null</c>.</summary>
    public IReadOnlyDictionary<string, string> SyntaxColours
    {
        get => _syntaxColours;
        // A supplied dictionary keeps its own key comparer; only the null fallback is
        // case-insensitive.
        init => _syntaxColours = value ?? NoClasses;
    }

    /// <summary>Syntax colours by language, then class name; never <c>null</c>.</summary>
    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> LanguageSyntaxColours
    {
        get => _languageSyntaxColours;
        init => _languageSyntaxColours = value ?? NoLanguages;
    }

    /// <summary>
    /// Each access builds a new dictionary, so every record gets its own empty instance, and its
    /// keys compare ordinally ignoring case, so "Keyword" and "keyword" find the same entry.
    /// </summary>
    private static Dictionary<string, string> NoClasses =>
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    private static Dictionary<string, IReadOnlyDictionary<string, string>> NoLanguages =>
        new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
}
