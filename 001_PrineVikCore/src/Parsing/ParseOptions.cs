/*
 * Carries the parse-time folding switches as an immutable record, with each flag fixed when the
 * object is created. FromSettings maps one settings object onto every flag. Default keeps the
 * property initialisers: the DataWindow case and key-feature flags and JavaScript function parsing
 * start true, and the XML and strict-parsing flags start false.
 */
namespace PrineVik.Core.Parsing;

/// <summary>
/// What to fold during parsing for noise-free comparison.
/// Built once from <see cref="Settings.PrineVikSettings"/> via <see cref="FromSettings"/>.
/// </summary>
public sealed record ParseOptions
{
    /// <summary>
    /// Default true: case in DataWindow syntax keywords is noise.
    /// </summary>
    public bool NormaliseDataWindowAttributeCase { get; init; } = true;

    /// <summary>Default true: unquoted !SE identifiers are case-insensitive.</summary>
    public bool NormaliseDataWindowUnquotedCase { get; init; } = true;

    public bool IncludeDataWindowKeyFeatures { get; init; } = true;

    public bool ParseXmlStructure { get; init; }

    public bool IgnoreXmlAttributeSequence { get; init; }

    public bool IgnoreXmlNamespaceDefinition { get; init; }

    public bool IgnoreXmlNamespacePrefix { get; init; }

    public bool IgnoreXmlComments { get; init; }

    public bool IgnoreXmlCData { get; init; }

    public bool IgnoreXmlElementSequence { get; init; }

    public bool ParseJavaScriptFunctions { get; init; } = true;

    public bool StrictJavaScriptParsing { get; init; }

    public static ParseOptions FromSettings(Settings.PrineVikSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // Each flag copies its settings field one-to-one except ParseXmlStructure. That flag is
        // true only when the XML compare type is Parsed, and any other compare type leaves
        // structural XML parsing off.
        return new ParseOptions
        {
            NormaliseDataWindowAttributeCase = settings.PowerBuilder.NormaliseDataWindowAttributeCase,
            NormaliseDataWindowUnquotedCase = settings.PowerBuilder.NormaliseDataWindowUnquotedCase,
            IncludeDataWindowKeyFeatures = settings.PowerBuilder.IncludeDataWindowKeyFeatures,
            ParseXmlStructure = settings.Xml.CompareType == Settings.XmlCompareType.Parsed,
            IgnoreXmlAttributeSequence = settings.Xml.IgnoreAttributeSequence,
            IgnoreXmlNamespaceDefinition = settings.Xml.IgnoreNamespaceDefinition,
            IgnoreXmlNamespacePrefix = settings.Xml.IgnoreNamespacePrefix,
            IgnoreXmlComments = settings.Xml.IgnoreComments,
            IgnoreXmlCData = settings.Xml.IgnoreCData,
            IgnoreXmlElementSequence = settings.Xml.IgnoreElementSequence,
            ParseJavaScriptFunctions = settings.JavaScript.ParseFunctions,
            StrictJavaScriptParsing = settings.JavaScript.StrictParsing,
        };
    }

    /// <summary>
    /// Created once and shared. Because every property is init-only, callers cannot alter it, and
    /// it holds the same values as a fresh new ParseOptions().
    /// </summary>
    public static ParseOptions Default { get; } = new ParseOptions();
}
