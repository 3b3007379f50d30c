/*
 * Parses a saved query. After the object preamble, blank lines are trimmed from both ends, and the
 * remaining text must begin with `pbselect` or `select`, ignoring case; otherwise the file falls
 * back to plain text. The statement becomes one `Query` node, which gets clause children only when
 * `PbSelectHierarchy` recognises a SELECT. A file holding only a preamble and blanks yields a root
 * with no statement and no fallback.
 */
using System;
using System.Collections.Generic;

using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary>A saved query: its SELECT is analysed with the DataWindow grammar.</summary>
public sealed class QueryParser : ISourceParser
{
    public static QueryParser Instance { get; } = new();

    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.Query];
    public ITokenizer Tokenizer => DataWindowTokenizer.Instance;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        var preamble = PbSourcePreamble.Read(source.Lines);
        var root = new HierarchyNode(NodeKind.Root, preamble.ObjectName ?? "(query)", "root");
        if (preamble.ToNode(source.Lines) is { } node0)
            root.Add(node0);

        // Blank lines around the statement belong to nobody.
        var first = preamble.LineCount;
        // Leading blanks are skipped here too, so the statement node starts at its first non-blank
        // line.
        while (first < source.Lines.Count && source.Lines[first].Trim().Length == 0)
            first++;
        var last = source.Lines.Count - 1;
        while (last >= first && source.Lines[last].Trim().Length == 0)
            last--;

        if (first <= last)
        {
            var map = new SourceMap(source.Lines, first, last);
            // The first kept line may still be indented, so leading whitespace is trimmed before
            // the keyword check.
            var text = map.Text.TrimStart();
            if (!text.StartsWith("pbselect", StringComparison.OrdinalIgnoreCase) && !text.StartsWith("select", StringComparison.OrdinalIgnoreCase))
                return PlainTextParser.Instance.Fallback(source, fileType, Tokenizer, "No query statement was found; compared as text.");

            var node = map.Statement(NodeKind.TextBlock, "Query", "statement:query", first, last);
            // If no SELECT is recognised, the node keeps only its lines.
            if (PbSelectHierarchy.Select(PbCallSyntax.Read(map.Text)) is { } select)
                PbSelectHierarchy.AddClauses(node, select, new PbSelectHierarchy.Source(map.Slice, map.Order, first + 1, last + 1));
            root.Add(node);
        }

        return new ParsedDocument
        {
            FileType = fileType,
            ObjectName = preamble.ObjectName,
            ObjectComment = preamble.Comment,
            Source = source,
            Root = root,
            Tokenizer = Tokenizer,
            SourceSpansAreExact = true,
        };
    }
}
