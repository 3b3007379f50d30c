/*
 * Builds hierarchy detail nodes for a PowerBuilder PBSELECT call, reads the export header lines at
 * the top of a source file, and joins continued lines and normalises whitespace. Select folds the
 * calls that follow a PBSELECT into it, and AddClauses then sorts each nested clause into a group
 * node chosen through the Clauses table. Describe names each clause, and Detail builds its node,
 * using CollapseWhitespaceOutsideStrings for each line's comparison text. The Source record
 * supplies the text slicing and ordering functions that every detail node takes its text and
 * position from. PbSourcePreamble.Read works out how many header lines there are, and ToNode turns
 * those lines into a node.
 */
using PrineVik.Core.Model;

namespace PrineVik.Core.Parsing;

internal static class PbSelectHierarchy
{
    /// <summary>
    /// Routing table searched case-insensitively by clause name, first match winning; COLUMN and
    /// COMPUTE share the "group:columns" key, so both land in one Columns group.
    /// </summary>
    private static readonly (string Name, string Key, string Title, NodeKind Kind)[] Clauses =
    [
        ("TABLE", "group:tables", "Tables", NodeKind.Table),
        ("COLUMN", "group:columns", "Columns", NodeKind.TableColumn),
        ("COMPUTE", "group:columns", "Columns", NodeKind.TableColumn),
        ("JOIN", "group:joins", "Joins", NodeKind.TextBlock),
        ("WHERE", "group:where", "Where", NodeKind.TextBlock),
        ("GROUP", "group:group-by", "Group By", NodeKind.TextBlock),
        ("HAVING", "group:having", "Having", NodeKind.TextBlock),
        ("ORDER", "group:order-by", "Order By", NodeKind.TextBlock),
        ("ARG", "group:arguments", "Arguments", NodeKind.TextBlock),
    ];

    /// <summary>
    /// Returns null when the list is empty or its first call is not named PBSELECT in any casing;
    /// otherwise returns a copy of that call whose nested calls are followed by every later
    /// top-level call, so a PBSELECT with 2 nested calls and 3 calls after it yields 5.
    /// </summary>
    public static PbCall? Select(IReadOnlyList<PbCall> calls)
    {
        if (calls is not { Count: >= 1 }) return null;
        var select = calls[0];
        if (select is not { Name: var name } || !string.Equals(name, "PBSELECT", StringComparison.OrdinalIgnoreCase))
            return null;
        var semantic = select with { Calls = [.. select.Calls.Concat(calls.Skip(1))] };
        return semantic;
    }

    /// <summary>
    /// VERSION clauses go straight under owner, and every other clause goes into a group node;
    /// attribute nodes are added after all clauses.
    /// </summary>
    public static void AddClauses(HierarchyNode owner, PbCall select, Source source)
    {
        var groups = new Dictionary<string, HierarchyNode>();
        foreach (var clause in select.Calls)
        {
            if (string.Equals(clause.Name, "VERSION", StringComparison.OrdinalIgnoreCase))
            {
                owner.Add(Detail(NodeKind.TextBlock, $"Version {First(clause)}".TrimEnd(), "property:version", source.Slice(clause.Start, clause.End), source.Order(clause.Start), source));
                continue;
            }
            // An unmatched name makes FirstOrDefault return the default tuple, whose Name is null,
            // which is what the next three lines test to pick the "Other Clauses" fallback.
            var route = Clauses.FirstOrDefault(c => string.Equals(c.Name, clause.Name, StringComparison.OrdinalIgnoreCase));
            var groupKey = route.Name is null ? "group:other-clauses" : route.Key;
            var groupTitle = route.Name is null ? "Other Clauses" : route.Title;
            var kind = route.Name is null ? NodeKind.TextBlock : route.Kind;
            // Groups are created the first time their key appears, so they are added to owner in
            // the order of each key's first clause.
            if (!groups.TryGetValue(groupKey, out var group))
            {
                // Group nodes carry the whole source's line range rather than any single clause's
                // range.
                group = new(NodeKind.Group, groupTitle, groupKey) { IsSemanticDetail = true, IncludeInNavigationAndCounts = false, SourceStartLine = source.StartLine, SourceEndLine = source.EndLine };
                groups[groupKey] = group;
                owner.Add(group);
            }
            var (name, key) = Describe(clause);
            group.Add(Detail(kind, name, key, source.Slice(clause.Start, clause.End), source.Order(clause.Start), source));
        }
        foreach (var attribute in select.Attributes)
        {
            // Falls back to the attribute's text when it has no name; the key is lowercased, so
            // names differing only in case get the same key.
            var name = attribute.Name.Length > 0 ? attribute.Name : attribute.Text;
            var key = $"property:{name.ToLowerInvariant()}";
            owner.Add(Detail(NodeKind.TextBlock, name, key, source.Slice(attribute.Start, attribute.End), source.Order(attribute.Start), source));
        }
    }

    /// <summary>
    /// Builds the display name and key for each clause kind. For example, a JOIN with LEFT "a.id",
    /// OP "=" and RIGHT "b.id" gives "a.id = b.id" and key "join:a.id|b.id"; a missing part is
    /// interpolated as empty text.
    /// </summary>
    private static (string Name, string Key) Describe(PbCall clause)
    {
        switch (clause.Name.ToUpperInvariant())
        {
            case "TABLE":
            case "GROUP":
            case "ORDER":
            case "COLUMN":
            {
                // The NAME lookup is used when it is not null; otherwise the first attribute's
                // text is used, or an empty string when there are no attributes.
                var name = clause["NAME"] ?? First(clause);
                return (name, $"{clause.Name.ToLowerInvariant()}:{name.ToLowerInvariant()}");
            }
            case "COMPUTE":
            {
                var name = clause["NAME"] ?? First(clause);
                return (name, $"compute:{name.ToLowerInvariant()}");
            }
            case "JOIN":
            {
                var displayName = $"{clause["LEFT"]} {clause["OP"]} {clause["RIGHT"]}".Trim();
                return (displayName, $"join:{clause["LEFT"]?.ToLowerInvariant()}|{clause["RIGHT"]?.ToLowerInvariant()}");
            }
            case "WHERE":
            case "HAVING":
            {
                var expression =
                    $"{clause["EXP1"]} {clause["OP"]} {clause["EXP2"]}".Trim();
                // LOGIC is appended after a space only when it is non-empty, so EXP1 "x", OP "=",
                // EXP2 "1" and LOGIC "and" read "x = 1 and".
                var logic = clause["LOGIC"] is { Length: > 0 } value ? $" {value}" : string.Empty;
                return (expression + logic, $"{clause.Name.ToLowerInvariant()}:{clause["EXP1"]?.ToLowerInvariant()}");
            }
            case "ARG":
            {
                var name = clause["NAME"] ?? First(clause);
                var typeText = clause["TYPE"] is { Length: > 0 } value ? $" ({value})" : string.Empty;
                return (name + typeText, $"arg:{name.ToLowerInvariant()}");
            }
            default:
            {
                var first = First(clause);
                // A clause FOO whose first attribute is Bar gives "FOO Bar" with key
                // "clause:foo:bar"; with no attributes it gives "FOO" with key "clause:foo:".
                return (first.Length == 0 ? clause.Name : $"{clause.Name} {first}", $"clause:{clause.Name.ToLowerInvariant()}:{first.ToLowerInvariant()}");
            }
        }
    }

    private static string First(PbCall call) => call.Attributes.Count > 0 ? call.Attributes[0].Text : string.Empty;

    /// <summary>
    /// Splits the text on '\n' and strips a trailing '\r', adding each line twice: as shown and in
    /// a trimmed, whitespace-collapsed form for comparison.
    /// </summary>
    internal static HierarchyNode Detail(NodeKind kind, string name, string key, string text, int order, Source source)
    {
        var node = new HierarchyNode(kind, name, key) { IsSemanticDetail = true, IncludeInNavigationAndCounts = false, SourceOrder = order, SourceStartLine = source.StartLine, SourceEndLine = source.EndLine };
        foreach (var line in text.Split('\n'))
        {
            var display = line.TrimEnd('\r');
            var trimmed = display.Trim();
            node.AddLine(display, SourceLines.CollapseWhitespaceOutsideStrings(trimmed));
        }
        return node;
    }

    /// <summary>
    /// Slice maps a start and end offset to source text, and Order maps a start offset to a sort
    /// position; StartLine and EndLine are copied onto every node built from this source.
    /// </summary>
    internal sealed record Source(Func<int, int, string> Slice, Func<int, int> Order, int StartLine, int EndLine);
}

/// <summary>The export header lines that precede a PowerBuilder source object:
/// a $PBExportHeader$ line with an optional $PBExportComments$ line, or a single
/// //objectcomments line that carries a solution-object comment.</summary>
public readonly record struct PbSourcePreamble(string? ObjectName, string? Comment, int LineCount, bool IsHexAscii, bool IsSolution = false)
{
    /// <summary>
    /// An empty list gives a preamble of zero lines; a blank object name after the header is stored
    /// as null.
    /// </summary>
    public static PbSourcePreamble Read(IReadOnlyList<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        if (lines.Count == 0) return new(null, null, 0, false);
        // A leading hex/ascii marker is noted and stripped before the header is read.
        var first = lines[0];
        var isHex = false;
        if (PrineVik.Core.Text.PbSourceFile.HasHexAsciiMarker(first))
        {
            isHex = true;
            first = first["HA".Length..];
        }
        const string header = "$PBExportHeader$";
        if (!first.StartsWith(header, StringComparison.OrdinalIgnoreCase))
            return ReadSolution(first);
        var objectName = first[header.Length..].Trim();
        const string comments = "$PBExportComments$";
        var count = 1;
        string? comment = null;
        // The comments line is recognised only directly after the header, and it raises LineCount
        // to 2.
        if (lines.Count > 1 && lines[1].StartsWith(comments, StringComparison.OrdinalIgnoreCase))
        {
            comment = PrineVik.Core.Text.PbSourceFile.Unescape(lines[1][comments.Length..]);
            count = 2;
        }
        return new(objectName.Length == 0 ? null : objectName, comment, count, isHex);
    }

    /// <summary>
    /// Accepts "//objectcomments" alone or followed by a space, and the comment starts after that
    /// space; "//objectcommentsX" gives an empty, zero-line preamble.
    /// </summary>
    private static PbSourcePreamble ReadSolution(string first)
    {
        const string comments = "//objectcomments";
        if (!first.StartsWith(comments, StringComparison.OrdinalIgnoreCase) ||
            first.Length != comments.Length && first[comments.Length] != ' ')
            return new(null, null, 0, false);
        var unescaped = first.Length > comments.Length ? first[(comments.Length + 1)..] : string.Empty;
        return new(null, PrineVik.Core.Text.PbSourceFile.Unescape(unescaped), 1, false, IsSolution: true);
    }

    /// <summary>
    /// Returns null when no header lines were read; it copies at most LineCount lines, trimmed at
    /// the end, and stops early when the list is shorter.
    /// </summary>
    public HierarchyNode? ToNode(IReadOnlyList<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        if (LineCount == 0) return null;
        var node = new HierarchyNode(NodeKind.ExportHeader, "Export Header", "exportheader") { Signature = ObjectName, SourceStartLine = 1, SourceEndLine = LineCount };
        for (var i = 0; i < LineCount && i < lines.Count; i++)
            node.AddLine(lines[i].TrimEnd());
        if (IsSolution)
            node.ReplaceCompareLines(string.IsNullOrEmpty(Comment) ? [] : ["$PBExportComments$" + PrineVik.Core.Text.PbSourceFile.Escape(Comment)]);
        return node;
    }
}

/// <summary>Source-line helpers: joining continued lines into one statement and
/// normalising whitespace for comparison.</summary>
public static class SourceLines
{
    /// <summary>
    /// For each statement the loop index advances past every line it consumes, so the outer loop
    /// resumes after the last joined line and Start and End record the first and last line indexes
    /// used.
    /// </summary>
    public static List<(string Text, int Start, int End)> JoinContinuations(
        IReadOnlyList<string> lines, int start, int endExclusive)
    {
        ArgumentNullException.ThrowIfNull(lines);
        var result = new List<(string Text, int Start, int End)>();
        for (var i = start; i < endExclusive; i++)
        {
            var first = i;
            var text = lines[i].TrimEnd();
            while (i + 1 < endExclusive)
            {
                if (Syntax.PowerScriptTokenizer.ContinuesOnNextLine(text))
                {
                    text = text.TrimEnd();
                    // Drops the last character, then joins the next line with a single space after
                    // trimming both sides.
                    text = text[..^1].TrimEnd() + " " + lines[++i].Trim();
                    continue;
                }
                if (!Syntax.PowerScriptTokenizer.ContinuesStringOnNextLine(text)) break;
                text = text.TrimEnd();
                // Inside a string the last character is dropped and the next line is appended with
                // no added space, keeping its leading whitespace.
                text = text[..^1] + lines[++i].TrimEnd();
            }
            result.Add((text, first, i));
        }
        return result;
    }
    /// <summary>Replaces each trivia token outside PowerBuilder quoted literals with a
    /// single space, drops leading trivia and trims the end.</summary>

    public static string CollapseWhitespaceOutsideStrings(string line)
    {
        ArgumentNullException.ThrowIfNull(line);
        // Each call starts from the initial tokenizer state, so a literal left open on an earlier
        // line is not carried into this one.
        var state = Syntax.TokenizerState.Initial;
        var tokens = Syntax.PowerScriptTokenizer.Instance.Tokenize(line, ref state);
        var builder = new System.Text.StringBuilder(line.Length);
        foreach (var token in tokens)
        {
            if (token.Class == Syntax.TokenClass.Whitespace)
            {
                if (builder.Length > 0) builder.Append(' ');
                continue;
            }
            builder.Append(token.Text(line));
        }
        return builder.ToString().TrimEnd();
    }
}
