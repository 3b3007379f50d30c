/*
 * Reads a data pipeline as a sequence of calls and turns each call into a statement node. After
 * the object preamble, the remaining lines, minus trailing blanks, are joined into a `SourceMap`,
 * and `PbCallSyntax.Read` splits that text into calls. If there is no text or no `PIPELINE` call,
 * the whole file falls back to plain text. Each call's attributes become settings,
 * `SOURCE`/`DESTINATION` calls also list their `COLUMN` calls, and a `RETRIEVE` call's quoted
 * SELECT is parsed as clauses. Offsets in the joined text are turned into lines through `LineOf`
 * and into object-wide positions through `Order`.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary>
/// Compares a PowerBuilder data pipeline by the intent of each statement, sharing the
/// DataWindow grammar with the SELECT inside a RETRIEVE.
/// </summary>
public sealed class PipelineParser : ISourceParser
{
    public static PipelineParser Instance { get; } = new();

    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.Pipeline];
    public ITokenizer Tokenizer => DataWindowTokenizer.Instance;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        var preamble = PbSourcePreamble.Read(source.Lines);
        var root = new HierarchyNode(NodeKind.Root, preamble.ObjectName ?? "(pipeline)", "root");
        if (preamble.ToNode(source.Lines) is { } node0)
            root.Add(node0);

        // Drop trailing blank lines: they belong to no statement, so a whitespace-only
        // change in that region is not a real change.
        var first = preamble.LineCount;
        var last = source.Lines.Count - 1;
        while (last >= first && source.Lines[last].Trim().Length == 0)
            last--;

        // If nothing remains after the preamble, there is no map, and the file falls back to plain
        // text below.
        var map = first <= last ? new SourceMap(source.Lines, first, last) : null;
        var calls = map is not null ? PbCallSyntax.Read(map.Text) : null;
        // Other calls are not enough on their own: without a `PIPELINE` call the whole file is
        // compared as text.
        if (map is null || calls is null || !calls.Any(c => c.Name.Equals("PIPELINE", StringComparison.OrdinalIgnoreCase)))
            return PlainTextParser.Instance.Fallback(source, fileType, Tokenizer, "No pipeline definition was found; compared as text.");
        foreach (var call in calls)
        {
            var startLine = map.LineOf(call.Start);
            // `End` is exclusive, as `Slice(Start, End)` shows, so `End - 1` is the call's last
            // character and gives its last line.
            var endLine = map.LineOf(call.End - 1);
            // The context's line range is one-based, while `startLine` and `endLine` are
            // zero-based.
            var context = new PbSelectHierarchy.Source(map.Slice, map.Order, startLine + 1, endLine + 1);
            HierarchyNode node;
            switch (call.Name.ToUpperInvariant())
            {
                case "PIPELINE":
                    node = map.Statement(NodeKind.TextBlock, "Pipeline", "statement:pipeline", startLine, endLine);
                    AddSettings(node, call, context, except: null);
                    break;
                case "SOURCE" or "DESTINATION":
                    var role = call.Name.ToLowerInvariant();
                    // The key is just `source` or `destination`, so the node is matched by its
                    // role. The table name goes only into the label and is left out of the
                    // settings.
                    node = map.Statement(NodeKind.Table, $"{(role == "source" ? "Source" : "Destination")}: {call["name"]}",
                        role, startLine, endLine);
                    AddSettings(node, call, context, except: "name");
                    AddColumns(node, call, context);
                    break;
                case "RETRIEVE":
                    node = map.Statement(NodeKind.TextBlock, "Retrieve", "statement:retrieve", startLine, endLine);
                    AddRetrieve(node, call, map, context);
                    break;
                default:
                    // An unknown call keeps its own name, lowercased into the key; for example,
                    // `FOO(...)` gets the key `statement:foo`.
                    node = map.Statement(NodeKind.TextBlock, call.Name, "statement:" + call.Name.ToLowerInvariant(), startLine, endLine);
                    AddSettings(node, call, context, except: null);
                    break;
            }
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

    /// <summary>Each named call attribute becomes a child of the owning statement.</summary>
    private static void AddSettings(HierarchyNode node, PbCall call, PbSelectHierarchy.Source source, string? except)
    {
        foreach (var attribute in call.Attributes)
        {
            // Attributes with an empty name are skipped. `except` is compared ignoring case, and a
            // null `except` excludes nothing.
            if (attribute.Name.Length == 0 || string.Equals(attribute.Name, except, StringComparison.OrdinalIgnoreCase))
                continue;
            node.Add(PbSelectHierarchy.Detail(NodeKind.TextBlock, attribute.Name, "property:" + attribute.Name.ToLowerInvariant(),
                source.Slice(attribute.Start, attribute.End), source.Order(attribute.Start), source));
        }
    }

    /// <summary>Each <c>COLUMN(...)</c> becomes a leaf the hierarchy can report on.</summary>
    private static void AddColumns(HierarchyNode node, PbCall table, PbSelectHierarchy.Source source)
    {
        foreach (var column in table.Calls.Where(c => c.Name.Equals("COLUMN", StringComparison.OrdinalIgnoreCase)))
        {
            var name = column["name"] ?? string.Empty;
            // The type goes into the label but not the key. Name `id` with type `long` gives the
            // label `id (long)` and the key `column:id`, so a type change shows as a change to the
            // same column.
            var type = column["type"] is { Length: > 0 } t ? $" ({t})" : string.Empty;
            node.Add(PbSelectHierarchy.Detail(NodeKind.TableColumn, name + type, "column:" + name.ToLowerInvariant(),
                source.Slice(column.Start, column.End), source.Order(column.Start), source));
        }
    }

    /// <summary>
    /// Analyzes a RETRIEVE as a SELECT, relabelling every location back to the pipeline
    /// file. The SELECT lives inside a quoted string, so its text is unescaped first and
    /// each offset maps back through the escape table.
    /// </summary>
    private static void AddRetrieve(HierarchyNode node, PbCall retrieve, SourceMap map, PbSelectHierarchy.Source source)
    {
        var statement = retrieve.Attributes.FirstOrDefault(a => a.Name.Equals("statement", StringComparison.OrdinalIgnoreCase));
        // Only a double-quoted value of at least two characters is analysed. Otherwise the
        // Retrieve node keeps just its lines.
        if (statement is null || statement.Value.Length < 2 || statement.Value[0] != '"')
            return;

        // The value ends at the attribute's end, so subtracting its length gives the offset in the
        // map text where the quoted value begins.
        var valueStart = statement.End - statement.Value.Length;
        var (text, offsets) = PbCallSyntax.Unescape(statement.Value);
        // Translates an offset in the unescaped SELECT into an offset in the map text. If
        // `offsets[5]` is 7 and the value starts at 40, offset 5 maps to 47.
        int Map(int offset) => valueStart + offsets[offset];
        string Slice(int start, int end) => map.Slice(Map(start), Map(end));
        int Order(int offset) => map.Order(Map(offset));

        // If no SELECT is recognised, the node gets no clause children.
        if (PbSelectHierarchy.Select(PbCallSyntax.Read(text)) is not { } select)
            return;
        // The clauses reuse the RETRIEVE call's line range, while their slices and orders go
        // through the escape mapping.
        PbSelectHierarchy.AddClauses(node, select, new PbSelectHierarchy.Source(Slice, Order, source.StartLine, source.EndLine));
    }
}
