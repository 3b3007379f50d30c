using PrineVik.Core.Model;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary>
/// The single entry point: file type → parser. Every parser is total — on a
/// structural failure it falls back to <see cref="PlainTextParser"/> for the whole
/// file, so diff never throws or drops a file.
/// </summary>
public static class ParserRegistry
{
    /// <summary>
    /// The shipping per-file-type tokenizer.
    /// </summary>
    public static Syntax.ITokenizer TokenizerFor(PbFileType fileType) => fileType switch
    {
        PbFileType.Html => Syntax.MarkupTokenizer.Html,
        PbFileType.Unknown or PbFileType.PlainText => Syntax.PlainTextTokenizer.Instance,
        _ => For(fileType).Tokenizer
    };

    /// <summary>
    /// Tokenizer lookup by <c>--language</c> name. Returns <c>null</c> for an
    /// unrecognised name so the CLI can exit 2.
    /// </summary>
    public static Syntax.ITokenizer? TokenizerByName(string language)
    {
        ArgumentNullException.ThrowIfNull(language);
        // Matching ignores case, so "XML" and "xml" pick the same tokenizer.
        return language.ToLowerInvariant() switch
        {
            "powerscript" or "pb" or "pbscript" => Syntax.PowerScriptTokenizer.Instance,
            "dw" or "datawindow" => Syntax.DataWindowTokenizer.Instance,
            "xml" or "xaml" => Syntax.MarkupTokenizer.Xml,
            "html" => Syntax.MarkupTokenizer.Html,
            "js" or "javascript" => Syntax.JavaScriptTokenizer.Instance,
            "ini" => Syntax.IniTokenizer.Instance,
            "text" or "none" or "plain" => Syntax.PlainTextTokenizer.Instance,
            _ => null
        };
    }

    /// <summary>Names accepted by <c>--language</c>, for CLI help text.</summary>
    public static IReadOnlyList<string> LanguageNames =>
        ["powerscript", "datawindow", "xml", "html", "javascript", "ini", "text"];

    /// <summary>
    /// Every PowerScript object kind shares one parser, and any type not listed here, including
    /// Unknown, gets the plain-text parser.
    /// </summary>
    public static ISourceParser For(PbFileType fileType) => fileType switch
    {
        PbFileType.Application or PbFileType.Function or PbFileType.Menu or
        PbFileType.Structure or PbFileType.UserObject or PbFileType.Window
            => PowerScript.PowerScriptObjectParser.Instance,

        PbFileType.DataWindow => DataWindow.DataWindowParser.Instance,
        PbFileType.Query => QueryParser.Instance,
        PbFileType.Pipeline => PipelineParser.Instance,
        PbFileType.Project => ProjectParser.Instance,
        PbFileType.Xml => Xml.XmlDocumentParser.Instance,
        PbFileType.JavaScript => JavaScript.JavaScriptParser.Instance,
        PbFileType.Ini => IniParser.Instance,
        PbFileType.Resource => ResourceParser.Instance,
        PbFileType.Workspace or PbFileType.Target => SaveFormatParser.Instance,
        PbFileType.Solution or PbFileType.SolutionProject => SolutionFileParser.Instance,
        PbFileType.PowerGen => PowerGenParser.Instance,
        _ => PlainTextParser.Instance
    };

    /// <summary>Parse decoded/typed source. Never throws on real-world input.</summary>
    public static ParsedDocument Parse(
        SourceText source,
        PbFileType fileType,
        ParseOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(source);
        options ??= ParseOptions.Default;

        var parser = For(fileType);
        ParsedDocument document;
        try
        {
            // Any exception thrown here is caught below, so the parser's own errors never reach
            // the caller.
            document = parser.Parse(source, fileType, options);
        }
        catch (Exception ex)
        {
            // Contain the damage. The whole file degrades to one
            // plain-text node rather than the process dying.
            document = PlainTextParser.Instance.Fallback(
                source, fileType, TokenizerFor(fileType),
                $"{fileType} parser failed ({ex.GetType().Name}); compared as text.");
        }

        // Runs after the fallback too, so child keys are unique whichever parser produced the
        // document.
        document.Root.MakeChildKeysUnique();

        // Checked against the raw source rather than the parsed tree, so a conflict is reported
        // even when parsing fell back to text.
        if (ConflictMarkers.Detect(source) is { } conflict)
        {
            document = document.WithDiagnostics([conflict]);
        }

        return document;
    }

    /// <summary>File-based entry (CLI path arguments). Detects by extension.</summary>
    public static ParsedDocument ParseFile(string path, ParseOptions? options = null,
        DetectMode detect = DetectMode.None)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        // The raw bytes go to the detector as well as to the decoder, so detection can look at
        // content when the mode allows it.
        var bytes = File.ReadAllBytes(path);
        var fileType = FileTypeDetector.Detect(path, bytes, detect);
        return Parse(SourceText.FromBytes(bytes), fileType, options);
    }

    /// <summary>Archive/stream entry (<paramref name="name"/> = simple file name).</summary>
    public static ParsedDocument ParseBytes(
        ReadOnlySpan<byte> bytes,
        string name,
        ParseOptions? options = null,
        DetectMode detect = DetectMode.None)
    {
        // An empty name is rejected because detection goes by the file name.
        ArgumentException.ThrowIfNullOrEmpty(name);
        var fileType = FileTypeDetector.Detect(name, bytes, detect);
        return Parse(SourceText.FromBytes(bytes), fileType, options);
    }
}
