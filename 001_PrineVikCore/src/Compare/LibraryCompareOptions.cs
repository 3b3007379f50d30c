using PrineVik.Core.Parsing;

namespace PrineVik.Core.Compare;

/// <summary>
/// The options a library comparison runs with.
/// </summary>
public sealed record LibraryCompareOptions
{
    /// <summary>How each object's content is derived for comparison.</summary>
    public ObjectCompareMode Mode { get; init; } = ObjectCompareMode.Parsed;

    /// <summary>How the file is divided into comparable entries.</summary>
    public CompareGranularity Granularity { get; init; }

    /// <summary>Parse options for <see cref="ObjectCompareMode.Parsed"/>.</summary>
    public ParseOptions Parse { get; init; } = ParseOptions.Default;

    /// <summary>Comparison options passed through to the differ.</summary>
    public CompareOptions Compare { get; init; } = CompareOptions.Default;

    /// <summary>Pairs of renamed objects, matched case-insensitively by default.</summary>
    public IReadOnlyDictionary<string, string> RenamedPairs { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The default options.</summary>
    public static LibraryCompareOptions Default { get; } = new();
}
