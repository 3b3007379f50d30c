/*
 * Implements two commands that share one loader: parse and tokens. Both resolve an address to a
 * disk file or a single library entry and parse it into a document. parse prints the document's
 * metadata, its node tree drawn with ASCII branches, and its diagnostics, or prints the hierarchy
 * as raw JSON. tokens runs a tokeniser over each line of either that document or one inline line,
 * then prints or serialises every token.
 */
using System.Globalization;
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Core.Model;
using PrineVik.Core.Parsing;
using PrineVik.Core.Pbl;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Cli.Commands;

/// <summary>
/// <c>parse</c> dumps one entry's hierarchy, and <c>tokens</c> dumps its lexical classes.
/// </summary>
public static class ParseCommands
{
    /// <summary>
    /// Parses one entry and prints its hierarchy — the tree recognised, with each leaf's detected
    /// encoding and line count, and its warnings.
    /// </summary>
    public static int Parse(ArgumentList args, CliOutput output)
    {
        // Positional[1] holds the file or entry address, so at least two positional values are
        // required.
        if (args.Positional.Count < 2)
        {
            throw new ArgumentParseException(
                "'parse' needs a file or a container entry, e.g. prinevik-cli parse w_main.srw");
        }

        var address = EntryAddress.Parse(InputGuard.RequireObject(args.Positional[1], "run 'prinevik-cli list' to see what a library holds"));
        var detect = CompareArguments.ParseDetect(args.GetValue("detect"));
        // --lines adds each node's own lines under it, in both the tree and the JSON.
        var structureLines = args.HasFlag("lines");
        // Only parse honours the normalisation and XML flags; tokens loads with
        // ParseOptions.Default.
        var options = BuildOptions(args);

        var (document, label) = Load(address, options, detect);

        if (output.IsJson)
        {
            // The JSON text has its line endings forced to "\n" and is written raw, so a trailing
            // newline is added by hand.
            output.Raw(HierarchyJson.Serialize(document, structureLines).ReplaceLineEndings("\n"));
            output.Raw("\n");
        }
        else
        {
            output.Line("Source      " + label);
            output.Line($"Type        {document.FileType}");
            output.Line($"Encoding    {document.Source.Encoding}");
            // N0 adds group separators in the current culture, so 12345 lines prints as "12,345"
            // under an English culture.
            output.Line($"Lines       {document.Source.LineCount:N0}");
            if (document.ObjectName is not null)
            {
                output.Line("Object      " + document.ObjectName);
            }

            // An empty comment string is treated like no comment and prints nothing.
            if (document.ObjectComment is not null && document.ObjectComment.Length > 0)
            {
                output.Line("Comment     " + document.ObjectComment);
            }
            if (document.UsedFallback)
            {
                output.Line("Fallback    " + document.FallbackReason);
            }

            output.Line("");
            output.Line(document.Root.Name);
            WriteChildren(output, document.Root, string.Empty, structureLines);

            foreach (var diagnostic in document.Diagnostics)
            {
                output.Line($"warning: [{diagnostic.Code}] {diagnostic.Message}");
            }
        }

        return CommandCatalog.Success.Code;
    }

    /// <summary>
    /// Each child gets "|- ", or "`- " if it is last, and its subtree is indented with "|  ", or
    /// three spaces after the last child. For children A and B, A's children print under "|  " and
    /// B's under "   ". The line count is shown only for nodes with content.
    /// </summary>
    private static void WriteChildren(CliOutput output, HierarchyNode parent, string indent, bool includeLines)
    {
        for (var index = 0; index < parent.Children.Count; index++)
        {
            var child = parent.Children[index];
            var last = index == parent.Children.Count - 1;
            var count = child.HasContent ? $"  [{child.Lines.Count} lines]" : string.Empty;
            output.Line(indent + (last ? "`- " : "|- ") + child.Name + count);

            var childIndent = indent + (last ? "   " : "|  ");
            if (includeLines)
            {
                foreach (var line in child.Lines)
                {
                    // Content lines sit four spaces beyond the child's indent, so they stand apart
                    // from the deeper branch markers.
                    output.Line(childIndent + "    " + line);
                }
            }

            WriteChildren(output, child, childIndent, includeLines);
        }
    }

    /// <summary>
    /// Shows how a tokeniser classifies the text line by line, carrying its state forward
    /// from one line to the next.
    /// </summary>
    public static int Tokens(ArgumentList args, CliOutput output)
    {
        var inline = args.GetValue("line");
        var languageName = args.GetValue("lang");
        // A file and --line both name the text to tokenise, so giving both is rejected.
        if (inline is not null && args.Positional.Count > 1)
        {
            throw new ArgumentParseException("'tokens' takes a file or --line, not both.");
        }

        SourceText text;
        ITokenizer tokenizer;
        if (inline is not null)
        {
            // An inline line has no document to pick a tokeniser from, so --lang is mandatory
            // here.
            if (languageName is null)
            {
                throw new ArgumentParseException("--line requires --lang; one of: "
                    + string.Join(", ", ParserRegistry.LanguageNames));
            }

            // Inline text is wrapped as UTF-8 source text, so it goes through the same per-line
            // loop as a file.
            text = SourceText.FromString(inline, PbTextEncoding.Utf8);
            tokenizer = Tokenizer(languageName);
        }
        else
        {
            if (args.Positional.Count < 2)
            {
                throw new ArgumentParseException("'tokens' needs a file, or --line with --lang.");
            }

            var address = EntryAddress.Parse(InputGuard.RequireObject(args.Positional[1], "tokenise one entry of it"));
            var detect = CompareArguments.ParseDetect(args.GetValue("detect"));
            var (document, _) = Load(address, ParseOptions.Default, detect);
            text = document.Source;
            // --lang, if given, overrides the tokeniser that came with the parsed document.
            tokenizer = languageName is null ? document.Tokenizer : Tokenizer(languageName);
        }

        var tokenLines = new List<TokenLineDto>();
        // The state is passed by ref and never reset inside the loop, so each line starts from
        // whatever state the previous line left.
        var state = TokenizerState.Initial;
        for (var index = 0; index < text.Lines.Count; index++)
        {
            var tokens = tokenizer.Tokenize(text.Lines[index], ref state)
                .Select(t => new TokenDto(t.Class.ToString(), t.Start, t.Length, t.Text(text.Lines[index])))
                .ToList();
            // Stored line numbers are 1-based: the first line of the text is 1.
            tokenLines.Add(new TokenLineDto(index + 1, tokens));
        }

        if (output.IsJson)
        {
            output.Json(new TokensResult(1, tokenizer.Language, tokenLines.Count, tokenLines), CliJsonContext.Default.TokensResult);
            return CommandCatalog.Success.Code;
        }

        output.Line("Language " + tokenizer.Language);
        output.Line("");
        foreach (var line in tokenLines)
        {
            foreach (var token in line.Tokens)
            {
                // The line number is right-aligned in 5 columns and the token start in 4, with the
                // class left-aligned in 15 before the token text.
                output.Line($"{line.Line.ToString(CultureInfo.InvariantCulture),5}  {token.Column,4}  {token.Class,-15} {token.Text}");
            }
        }

        return CommandCatalog.Success.Code;
    }

    /// <summary>
    /// Parses a PBL entry or a disk file into a document, returning the document and a label
    /// naming its source.
    /// </summary>
    private static (ParsedDocument Document, string Label) Load(EntryAddress address, ParseOptions options, DetectMode detect)
    {
        // The label is the disk path for a plain file, or the full address string for a library
        // entry.
        InputGuard.RequireFile(address.ContainerPath);
        if (!address.IsContainerEntry)
        {
            return (ParserRegistry.ParseFile(address.ContainerPath, options, detect), address.ContainerPath);
        }

        using var container = OpenContainer(address.ContainerPath);
        var entries = address.Resolve(container);
        if (entries.Count == 0)
        {
            throw new EntryNotFoundException(address.EntryPattern, address.ContainerPath);
        }

        // An address matching several entries is rejected rather than picking one, as parse shows
        // a single document.
        if (entries.Count > 1)
        {
            throw new ArgumentParseException(
                $"'{address}' selects {entries.Count} entries; parse takes one.");
        }

        var entry = entries[0];
        // Source entries are exported to source text, and other kinds are read as stored.
        byte[] payload = entry.Kind == PblEntryKind.Source
            ? PbExport.ExportSource(container, entry)
            : container.ReadPayload(entry);
        return (ParserRegistry.ParseBytes(payload, entry.Name, options, detect), address.ToString());
    }

    private static PblContainer OpenContainer(string path)
    {
        // A PblException is reported as NOT_A_CONTAINER with the library's own message kept in
        // parentheses.
        try
        {
            return PblContainer.Open(path);
        }
        catch (PblException ex)
        {
            throw new CliInputException("NOT_A_CONTAINER",
                $"{path}: not a PowerBuilder library ({ex.Message}).");
        }
    }

    /// <summary>
    /// A null from the registry means the name is unknown, and the error lists every accepted
    /// language name.
    /// </summary>
    private static ITokenizer Tokenizer(string language)
        => ParserRegistry.TokenizerByName(language)
            ?? throw new ArgumentParseException($"Unknown language '{language}'. "
                + $"Expected one of: {string.Join(", ", ParserRegistry.LanguageNames)}");

    /// <summary>
    /// Each flag applies a non-destructive with copy on top of the previous options, so flags
    /// combine, and with none set the defaults return unchanged.
    /// </summary>
    private static ParseOptions BuildOptions(ArgumentList args)
    {
        var options = ParseOptions.Default;
        if (args.HasFlag("no-normalise-case"))
        {
            options = options with { NormaliseDataWindowAttributeCase = false, NormaliseDataWindowUnquotedCase = false };
        }

        if (args.HasFlag("no-key-features"))
        {
            options = options with { IncludeDataWindowKeyFeatures = false };
        }

        if (args.HasFlag("ignore-xml-attribute-order"))
        {
            options = options with { IgnoreXmlAttributeSequence = true };
        }

        if (args.HasFlag("ignore-xml-namespaces"))
        {
            options = options with { IgnoreXmlNamespaceDefinition = true, IgnoreXmlNamespacePrefix = true };
        }

        if (args.HasFlag("ignore-xml-comments"))
        {
            options = options with { IgnoreXmlComments = true };
        }

        return options;
    }
}
