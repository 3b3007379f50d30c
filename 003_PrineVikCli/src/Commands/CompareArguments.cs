using System.Globalization;
using PrineVik.Cli.CommandLine;
using PrineVik.Core;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Parsing;
using CompareOptions = PrineVik.Core.Compare.CompareOptions;

namespace PrineVik.Cli.Commands;

// The compare commands take the same options for the same reasons; they are read in one
// place, so no two commands can drift apart in what a flag means. Errors are reported the
// same too: as an argument error, before anything is compared.
internal static class CompareArguments
{
    /// <summary>
    /// A flag that is absent leaves each setting off, except name syncing, which is on unless
    /// no-sync-names is given.
    /// </summary>
    public static CompareOptions CompareOptionsFrom(ArgumentList args) => new()
    {
        Diff = new DiffOptions
        {
            IgnoreWhitespace = args.HasFlag("ignore-whitespace", "w"),
            IgnoreCase = args.HasFlag("ignore-case"),
            ResyncThreshold = ParseThreshold(args.GetValue("resync-threshold")),
            InlineMode = ParseInlineMode(args.GetValue("inline"))
        },
        SyncModifiedFunctionNames = !args.HasFlag("no-sync-names")
    };

    // The parser's ignore rules, in one place. no-normalise-case turns off the data-window
    // case normalisation; the XML switches relax how XML sources are compared.
    public static ParseOptions ParserOptions(ArgumentList args)
    {
        // Each flag narrows ParseOptions.Default through a 'with' copy, so flags combine in any
        // order and an unflagged rule keeps its default.
        var options = ParseOptions.Default;
        if (args.HasFlag("no-normalise-case"))
            options = options with { NormaliseDataWindowAttributeCase = false, NormaliseDataWindowUnquotedCase = false };
        if (args.HasFlag("ignore-xml-attribute-order"))
            options = options with { IgnoreXmlAttributeSequence = true };
        if (args.HasFlag("ignore-xml-namespaces"))
            options = options with { IgnoreXmlNamespaceDefinition = true, IgnoreXmlNamespacePrefix = true };
        if (args.HasFlag("ignore-xml-comments"))
            options = options with { IgnoreXmlComments = true };
        return options;
    }

    private static double ParseThreshold(string? value)
    {
        // No value means the default threshold; a given value must lie in 0..1 inclusive and parse
        // with invariant culture, so "0,5" is rejected.
        if (value == null)
            return DiffOptions.Default.ResyncThreshold;
        // "NaN" parses, and NaN slips past both comparisons. Reject it.
        if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
            || !double.IsFinite(parsed) || parsed is < 0 or > 1)
            throw new ArgumentParseException("--resync-threshold must be between 0 and 1, got '" + value + "'.");
        return parsed;
    }

    /// <summary>
    /// Matching is case-insensitive, so "Char" and "CHARACTER" both pick Character; no value picks
    /// Token.
    /// </summary>
    private static InlineDiffMode ParseInlineMode(string? value) => value?.ToLowerInvariant() switch
    {
        null or "token" => InlineDiffMode.Token,
        "character" or "char" => InlineDiffMode.Character,
        "none" => InlineDiffMode.None,
        _ => throw new ArgumentParseException("Unknown inline mode '" + value + "'. Expected token, character or none.")
    };

    public static ObjectCompareMode ParseMode(string? value) => value?.ToLowerInvariant() switch
    {
        null or "parsed" => ObjectCompareMode.Parsed,
        "metadata" => ObjectCompareMode.Metadata,
        "binary" => ObjectCompareMode.Binary,
        _ => throw new ArgumentParseException("Unknown compare mode '" + value + "'. Expected parsed, binary or metadata.")
    };

    /// <summary>
    /// Detect is upper-cased before matching, so "f" and "F" are the same; no value means
    /// DetectMode.None.
    /// </summary>
    public static DetectMode ParseDetect(string? value) => value?.ToUpperInvariant() switch
    {
        null => DetectMode.None,
        "F" => DetectMode.FirstExtension,
        "H" => DetectMode.Header,
        _ => throw new ArgumentParseException("Unknown detect mode '" + value + "'. Expected F or H.")
    };

    public static Dictionary<string, string> ParsePairs(ArgumentList args)
    {
        // Old and new names are compared ignoring case, so "W_Main=x" and "w_main=y" count as the
        // same old side.
        var pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // A name may stand on the new side only once, just as on the old side.
        var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // "old=new"
        foreach (var raw in args.GetValues("pair"))
        {
            var equals = raw.IndexOf('=', StringComparison.Ordinal);
            // The '=' must have text on both sides: "=b", "a=" and "ab" are all rejected; only the
            // first '=' splits, so "a=b=c" maps a to "b=c".
            if (equals <= 0 || equals == raw.Length - 1)
                throw new ArgumentParseException("--pair expects old=new, got '" + raw + "'.");
            var key = raw[..equals];
            var value = raw[(equals + 1)..];
            if (!pairs.TryAdd(key, value))
                throw new ArgumentParseException("--pair names '" + key + "' as the old side more than once; a pairing has to be unambiguous.");
            // The new side is checked after the old side was added; on failure an exception ends
            // the whole parse, so the partly filled dictionary is never returned.
            if (!keys.Add(value))
                throw new ArgumentParseException("--pair names '" + value + "' as the new side more than once; a pairing has to be unambiguous.");
        }
        return pairs;
    }

    /// <summary>
    /// Any status not named here, including unchanged, reads as "unchanged".
    /// </summary>
    public static string StatusText(ChangeStatus status) => status switch
    {
        ChangeStatus.New => "new",
        ChangeStatus.Modified => "modified",
        ChangeStatus.Deleted => "deleted",
        ChangeStatus.RenamedUnchanged => "renamed-unchanged",
        ChangeStatus.RenamedModified => "renamed-modified",
        _ => "unchanged"
    };

    /// <summary>
    /// Converted to UTC and cut to whole seconds, e.g. 2:30 at +02:00 prints as 00:30 with a Z;
    /// null stays null.
    /// </summary>
    public static string? Utc(DateTimeOffset? value) =>
        value?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
}
