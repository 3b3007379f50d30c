/*
 * Splits DataWindow source that follows the preamble into statements, each ended by a matching
 * parenthesis or a semicolon, and sorts them into a node tree. The tree holds one header node,
 * bands with their controls, a table node with its columns, stand-alone objects and other
 * statements. For DataWindow file types each statement also gets hidden property nodes whose
 * normalised "name = value" lines replace their parent's compare lines, so attribute order does
 * not affect comparison. When nothing is found, or retained unrecognised text shares a line with
 * another node, the result falls back to one plain-text content block.
 */
using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing.DataWindow;

/// <summary>
/// Parses exported PowerBuilder DataWindow source into syntax-highlighted source, structure and semantic comparison details.
/// </summary>
public sealed class DataWindowParser : ISourceParser
{
    public static DataWindowParser Instance { get; } = new();
    /// <summary>
    /// Matched against a statement's Keyword, the head text before its first dot, so a head such as
    /// "header.1" counts as a band.
    /// </summary>
    private static readonly HashSet<string> BandKeywords = new(StringComparer.OrdinalIgnoreCase) { "header", "detail", "summary", "footer", "trailer" };
    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.DataWindow];
    public ITokenizer Tokenizer => DataWindowTokenizer.Instance;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(options);
        // Statement reading starts after the preamble's lines, and statement line numbers continue
        // from there.
        var preamble = PbSourcePreamble.Read(source.Lines);
        var root = new HierarchyNode(NodeKind.Root, preamble.ObjectName ?? "(datawindow)", "root");
        var preambleNode = preamble.ToNode(source.Lines);
        if (preambleNode is not null) root.Add(preambleNode);
        var diagnostics = new List<ParseDiagnostic>();
        var statements = ReadStatements(source, preamble.LineCount, diagnostics);
        // Unrecognised text also becomes a statement, so this holds only when nothing but
        // whitespace or NUL characters follows the preamble.
        if (statements.Count == 0)
            return PlainTextParser.Instance.Fallback(source, fileType, Tokenizer, "No DataWindow statements were recognised.");

        Build(root, statements, options, fileType);
        // Hidden property nodes are excluded because they reuse their owner's lines and would
        // always overlap it.
        var content = root.DescendantsAndSelf()
            .Where(n => n.HasContent && n.SourceStartLine > 0 && !n.IsSemanticDetail)
            .ToList();
        if (content.Any(text => text.Key.StartsWith("text:", StringComparison.Ordinal)
            && content.Any(other => !ReferenceEquals(text, other)
                && other.SourceStartLine <= text.SourceEndLine && text.SourceStartLine <= other.SourceEndLine)))
        {
            var fallback = PlainTextParser.Instance.Fallback(source, fileType, Tokenizer, "Retained DataWindow text overlaps a statement's source span; compared as text.");
            // Each line after the preamble keeps its raw text and is compared with trailing
            // whitespace removed.
            var content_ = new HierarchyNode(NodeKind.TextBlock, "Content", "content") { SourceStartLine = preamble.LineCount + 1, SourceEndLine = source.LineCount };
            foreach (var line in source.Lines.Skip(preamble.LineCount)) content_.AddLine(line, line.TrimEnd());
            // The fallback's own "content" child is swapped for this block while its other
            // children are kept.
            fallback.Root.ReplaceChildren([.. fallback.Root.Children.Where(n => n.Key != "content"), content_]);
            return fallback.WithDiagnostics(diagnostics);
        }
        return new ParsedDocument { FileType = fileType, ObjectName = preamble.ObjectName, ObjectComment = preamble.Comment, Source = source, Root = root, Tokenizer = DataWindowTokenizer.Instance, SourceSpansAreExact = true, Diagnostics = diagnostics };
    }

    /// <summary>
    /// SourceOrder is the character offset of the statement in the joined post-preamble text, not a
    /// line number; IsText marks unrecognised text.
    /// </summary>
    private sealed record Statement(string Head, IReadOnlyList<string> Lines, int StartLine, int EndLine, int SourceOrder, bool IsText = false)
    {
        public string Keyword { get { var i = Head.IndexOf('.', StringComparison.Ordinal); return i < 0 ? Head : Head[..i]; } }
        public string Text => string.Join('\n', Lines);
    }

    private static List<Statement> ReadStatements(SourceText source, int firstLine, List<ParseDiagnostic> diagnostics)
    {
        var result = new List<Statement>();
        // Joining with '\n' makes every offset below a position in this single string, and each
        // '\n' marks exactly one source line.
        var text = string.Join('\n', source.Lines.Skip(firstLine));
        var end = text.Length;
        while (end > 0 && (text[end - 1] == '\0' || char.IsWhiteSpace(text[end - 1]))) end--;
        // The tail is cut only when it contains a NUL, e.g. "...;\n\0\0" becomes "...;"; a purely
        // whitespace tail is left for the skip loop.
        if (text.AsSpan(end).Contains('\0')) text = text[..end];
        var index = 0;
        var line = firstLine + 1;
        while (index < text.Length)
        {
            while (index < text.Length && char.IsWhiteSpace(text[index]))
            {
                if (text[index] == '\n') line++;
                index++;
            }
            if (index >= text.Length) break;
            var start = index;
            var startLine = line;
            var headEnd = index;
            while (headEnd < text.Length && (char.IsLetterOrDigit(text[headEnd]) || text[headEnd] is '.' or '_')) headEnd++;
            // No identifier character here: the rest of the line becomes a text statement and
            // index stops on the '\n', which the next whitespace skip counts.
            if (headEnd == start)
            {
                while (index < text.Length && text[index] != '\n') index++;
                result.Add(new("Unrecognised text", [text[start..index]], startLine, startLine, start, true));
                diagnostics.Add(new("parse.unrecognised-line", $"Unrecognised DataWindow text at line {startLine}; compared as text.", startLine));
                continue;
            }
            // Trailing dots are dropped, so "table." gives the head "table".
            var head = text[start..headEnd].TrimEnd('.');
            var next = headEnd;
            while (next < text.Length && text[next] is '\t' or ' ') next++;
            int statementEnd;
            // An unmatched parenthesis makes the statement run to the end of the text, so
            // everything after it joins one statement.
            if (next < text.Length && text[next] == '(')
            {
                var close = DwScanner.MatchingParenthesis(text, next);
                if (close < 0)
                {
                    diagnostics.Add(new("parse.unterminated-statement", $"Unterminated DataWindow statement starting at line {startLine}.", startLine));
                    statementEnd = text.Length;
                }
                else statementEnd = close + 1;
            }
            else
            {
                // The semicolon may lie lines later; everything up to and including it belongs to
                // this statement.
                var semicolon = text.IndexOf(';', next);
                if (semicolon < 0)
                {
                    diagnostics.Add(new("parse.unterminated-statement", $"Unterminated DataWindow statement starting at line {startLine}.", startLine));
                    statementEnd = text.Length;
                }
                else statementEnd = semicolon + 1;
            }
            var body = text[start..statementEnd].TrimEnd();
            var lines = body.Split('\n').Select(value => value.TrimEnd('\r')).ToArray();
            var endLine = startLine + body.Count(c => c == '\n');
            result.Add(new(head, lines, startLine, endLine, start));
            // Newlines are counted over the whole consumed span so the next statement's start line
            // stays correct.
            foreach (var c in text[index..statementEnd]) if (c == '\n') line++;
            index = statementEnd;
        }
        return result;
    }

    private static void Build(HierarchyNode root, List<Statement> statements, ParseOptions options, PbFileType fileType)
    {
        var header = new HierarchyNode(NodeKind.TypeDefinition, "DataWindow Properties", "dwproperties");
        var bands = new HierarchyNode(NodeKind.Group, "Bands", "group:bands");
        var table = new HierarchyNode(NodeKind.Table, "Data Source (Table)", "table");
        var objects = new HierarchyNode(NodeKind.Group, "Objects", "group:objects");
        var other = new HierarchyNode(NodeKind.Group, "Other", "group:other");
        // Keyed by full head, case-insensitively, so band="Detail" finds the "detail" band; only
        // bands read earlier in the source can receive controls.
        var bandsByName = new Dictionary<string, HierarchyNode>(StringComparer.OrdinalIgnoreCase);
        // One "Controls" group per band, created on first use and attached to that band.
        var controlsByBand = new Dictionary<HierarchyNode, HierarchyNode>();
        var textBlock = 0;
        var builderStatements = statements;
        var builderIsDataWindow = fileType == PbFileType.DataWindow;
        foreach (var statement in builderStatements)
        {
            if (statement.IsText)
            { other.Add(MakeNode(NodeKind.TextBlock, statement.Head, $"text:{++textBlock}", statement, options with { NormaliseDataWindowAttributeCase = false, NormaliseDataWindowUnquotedCase = false })); continue; }
            // Read gives a name-to-value lookup used for name, band and level; ReadAll gives the
            // positioned attribute list used for property nodes.
            var attributes = AttributeReader.Read(statement.Text);
            if (BandKeywords.Contains(statement.Keyword))
            {
                var band = MakeNode(NodeKind.Band, statement.Head, "band:" + statement.Head.ToLowerInvariant(), statement, options);
                // Property nodes are added only when fileType is DataWindow.
                if (builderIsDataWindow)
                    AddProperties(band, statement.Head, AttributeReader.ReadAll(statement.Text), statement.SourceOrder, options);
                bands.Add(band);
                bandsByName[statement.Head] = band;
            }
            else if (string.Equals(statement.Keyword, "table", StringComparison.OrdinalIgnoreCase))
            {
                BuildTable(table, statement, options);
            }
            else if (string.Equals(statement.Keyword, "datawindow", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(statement.Keyword, "release", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(statement.Keyword, "datapipeline", StringComparison.OrdinalIgnoreCase))
            {
                // All datawindow, release and datapipeline statements merge into the single header
                // node, whose span widens to cover each of them.
                AppendLines(header, statement, options);
                if (builderIsDataWindow)
                {
                    var headerAttributes = AttributeReader.ReadAll(statement.Text);
                    // When no attribute is parsed, the whole trimmed statement becomes one
                    // property line.
                    if (headerAttributes.Count > 0) AddProperties(header, statement.Head, headerAttributes, statement.SourceOrder, options);
                    else AddSemanticLine(header, statement.Head, statement.Text.Trim(), statement.SourceOrder, options);
                }
            }
            else if (attributes.TryGetValue("name", out var name) || attributes.ContainsKey("band"))
            {
                // Without a name the keyword is used, so two unnamed "text" objects both get the
                // key "object:text".
                var objectName = name ?? statement.Keyword;
                var node = MakeNode(NodeKind.DataWindowObject, $"{objectName} ({statement.Keyword})", "object:" + objectName.ToLowerInvariant(), statement, options);
                node.Signature = statement.Lines[0].Trim();
                if (builderIsDataWindow)
                    AddProperties(node, statement.Head, AttributeReader.ReadAll(statement.Text), statement.SourceOrder, options);
                // A band that is missing or not yet seen sends the object to the Objects group.
                if (attributes.GetValueOrDefault("band") is { } parentName && bandsByName.TryGetValue(parentName, out HierarchyNode? parent))
                {
                    if (!controlsByBand.TryGetValue(parent, out var controls))
                    {
                        controls = new(NodeKind.Group, "Controls", "group:" + parentName.ToLowerInvariant() + ":controls");
                        controlsByBand[parent] = controls;
                        parent.Add(controls);
                    }
                    controls.Add(node);
                }
                else objects.Add(node);
            }
            else
            {
                // Group statements are keyed by their level, e.g. level=1 gives
                // "statement:group:1"; any other statement is keyed by its lowercased head.
                var key = statement.Keyword.Equals("group", StringComparison.OrdinalIgnoreCase) && AttributeReader.Read(statement.Text).TryGetValue("level", out var level)
                    ? "statement:group:" + level.Trim().ToLowerInvariant()
                    : "statement:" + statement.Head.ToLowerInvariant();
                var node = MakeNode(NodeKind.TextBlock, statement.Head, key, statement, options);
                if (builderIsDataWindow)
                {
                    var semant = AttributeReader.ReadAll(statement.Text);
                    if (semant.Count > 0) AddProperties(node, statement.Head, semant, statement.SourceOrder, options);
                    else AddSemanticLine(node, statement.Head, statement.Text.Trim(), statement.SourceOrder, options);
                }
                other.Add(node);
            }
        }
        // The summary receives every non-text statement with its normalised text.
        if (options.IncludeDataWindowKeyFeatures && fileType == PbFileType.DataWindow)
            root.Add(DataWindowOverview.Summarise(statements.Where(s => !s.IsText).Select(s => (s.Head, Normalise(s.Text, options)))));
        if (header.HasContent)
            root.Add(header);
        // Controls and objects are sorted by key, so their source order does not change tree
        // order; bands and other statements keep source order.
        foreach (var control in controlsByBand.Values) control.SortChildrenByKey();
        objects.SortChildrenByKey();
        root.Add(bands); root.Add(table); root.Add(objects); root.Add(other);
        root.PruneEmptyGroups();
        // The table node is removed when no table statement filled it.
        if (!table.HasContent && !table.HasChildren) RemoveEmptyTable(root, table);
        // Runs after the tree is complete so each node sees its children's final compare lines.
        if (builderIsDataWindow) ApplySemanticComparison(root);
    }
    private static void RemoveEmptyTable(HierarchyNode root, HierarchyNode table)
    {
        var children = root.Children.Where(c => !ReferenceEquals(c, table)).ToList();
        // Equal counts mean the table was not a root child, so nothing is replaced.
        if (children.Count == root.Children.Count) return;
        root.ReplaceChildren(children);
    }

    private static void BuildTable(HierarchyNode table, Statement statement, ParseOptions options)
    {
        // Span fields are assigned, not widened, so with several table statements the last one
        // sets the span while lines and fragments accumulate.
        table.SourceStartLine = statement.StartLine; table.SourceEndLine = statement.EndLine; table.SourceOrder = statement.SourceOrder;
        table.SourceIncludesDescendants = true;
        table.AddSourceFragment(statement.SourceOrder, statement.Lines);
        var text = statement.Text;
        var attributes = AttributeReader.ReadAll(text);
        var columns = attributes.Where(attribute => string.Equals(attribute.Name, "column", StringComparison.OrdinalIgnoreCase)).ToList();
        var cursor = 0;
        var retained = new System.Text.StringBuilder();
        var properties = new HierarchyNode(NodeKind.Group, "Table Properties", "group:table-properties");
        var databaseColumns = new HierarchyNode(NodeKind.Group, "Database Columns", "group:database-columns");
        foreach (var column in columns)
        {
            var start = column.Start;
            var length = column.End - column.Start;
            // Text between columns is kept for the table's own lines; the cursor only moves
            // forward, so columns are taken in the order ReadAll returns them.
            retained.Append(text, cursor, start - cursor);
            cursor = column.End;
            var columnText = text.Substring(start, length);
            var attributesForColumn = AttributeReader.Read(columnText);
            // An unnamed column is named by position among columns added so far, e.g. the third
            // becomes "column3".
            var name = attributesForColumn.GetValueOrDefault("name", $"column{databaseColumns.Children.Count + 1}");
            // The column's first line is the statement's start line plus the newlines before the
            // column's offset.
            var startLine = statement.StartLine + text[..start].Count(c => c == '\n');
            var node = new HierarchyNode(NodeKind.TableColumn, name, "column:" + name.ToLowerInvariant())
            {
                Signature = attributesForColumn.TryGetValue("dbname", out var dbName) ? dbName : columnText.Trim(),
                SourceStartLine = startLine,
                SourceEndLine = startLine + columnText.Count(c => c == '\n'),
                SourceOrder = statement.SourceOrder + column.Start
            };
            foreach (var line in columnText.Split('\n'))
            {
                var clean = line.TrimEnd();
                if (clean.Trim().Length > 0) node.AddLine(clean, Normalise(clean, options));
            }
            AddProperties(node, "column", AttributeReader.ReadAll(columnText), node.SourceOrder, options);
            databaseColumns.Add(node);
        }
        retained.Append(text, cursor, text.Length - cursor);
        foreach (var line in retained.ToString().Split('\n'))
        {
            var clean = line.TrimEnd();
            // The table node's own lines are the statement text with every column cut out, blank
            // lines dropped.
            if (clean.Trim().Length > 0) table.AddLine(clean, Normalise(clean, options));
        }
        // Non-column attributes go under "Table Properties", which ApplySemanticComparison reads
        // for the table's compare lines.
        AddProperties(properties, statement.Head, attributes.Where(attribute => !string.Equals(attribute.Name, "column", StringComparison.OrdinalIgnoreCase)), statement.SourceOrder, options);
        if (properties.HasChildren) table.Add(properties);
        if (databaseColumns.HasChildren) table.Add(databaseColumns);
    }

    private static void AddProperties(HierarchyNode owner, string statementHead, IEnumerable<DataWindowAttribute> attributes, int sourceOrder, ParseOptions options)
    {
        foreach (var attribute in attributes)
        {
            // For example head "column" and attribute "Type" give the key "property:column:type";
            // a repeated attribute repeats the key.
            var key = "property:" + statementHead.ToLowerInvariant() + ":" + attribute.Name.ToLowerInvariant();
            var property = new HierarchyNode(NodeKind.TextBlock, attribute.Name, key) { IsSemanticDetail = true, IncludeInNavigationAndCounts = false, SourceOrder = sourceOrder + attribute.Start };
            var sourceText = attribute.Text;
            var nameCase = options.NormaliseDataWindowAttributeCase ? attribute.Name.ToLowerInvariant() : attribute.Name;
            var semanticValue = attribute.RawValue;
            // A value with matching quotes at both ends, such as "Arial", keeps its case; an
            // unquoted value such as Yes becomes yes when the option is on.
            if (!(attribute.RawValue.Length >= 2 && (attribute.RawValue[0] is '"' or '\'') && attribute.RawValue[^1] == attribute.RawValue[0])
                && options.NormaliseDataWindowUnquotedCase)
                semanticValue = semanticValue.ToLowerInvariant();
            // The compare form is rebuilt as "name = value", so spacing around '=' in the source
            // does not affect comparison.
            var compareText = nameCase + " = " + semanticValue;
            var sourceLines = sourceText.Split('\n');
            var compareLines = compareText.Split('\n');
            foreach (var sourceLine in sourceLines)
                property.AddLine(sourceLine.TrimEnd('\r'), null);
            property.ReplaceCompareLines(compareLines.Select(compareLine => compareLine.TrimEnd('\r')));
            owner.Add(property);
        }
    }

    private static void AddSemanticLine(HierarchyNode owner, string name, string text, int sourceOrder, ParseOptions options)
    {
        // The key uses only the name, without the "property:head:attribute" form that
        // AddProperties builds.
        var property = new HierarchyNode(NodeKind.TextBlock, name, "property:" + name.ToLowerInvariant())
        { IsSemanticDetail = true, IncludeInNavigationAndCounts = false, SourceOrder = sourceOrder };
        foreach (var line in text.Split('\n'))
            property.AddLine(line.TrimEnd('\r'), Normalise(line.TrimEnd('\r'), options));
        owner.Add(property);
    }

    private static void ApplySemanticComparison(HierarchyNode node)
    {
        // Children are processed first, so nested nodes get their semantic compare lines before
        // their parents.
        foreach (var child in node.Children) ApplySemanticComparison(child);
        if (!node.HasContent) return;
        var details = node.Children.Where(child => child.IsSemanticDetail);
        // For a table only the table-properties group counts, so column properties stay on their
        // column nodes.
        if (node.Kind == NodeKind.Table)
            details = node.Children.FirstOrDefault(child => child.Key == "group:table-properties")?.Children.Where(child => child.IsSemanticDetail) ?? [];
        var detailList = details.ToList();
        if (detailList.Count == 0) return;
        // Sorting by key, then by compare text, makes attribute order irrelevant; source lines are
        // left as they were.
        node.ReplaceCompareLines(detailList.OrderBy(child => child.Key, StringComparer.OrdinalIgnoreCase).ThenBy(child => child.CompareText(), StringComparer.Ordinal).SelectMany(child => child.CompareLines));
    }

    private static HierarchyNode MakeNode(NodeKind kind, string name, string key, Statement statement, ParseOptions options)
    {
        var node = new HierarchyNode(kind, name, key) { SourceStartLine = statement.StartLine, SourceEndLine = statement.EndLine, SourceOrder = statement.SourceOrder };
        AppendLines(node, statement, options);
        return node;
    }

    private static void AppendLines(HierarchyNode node, Statement statement, ParseOptions options)
    {
        // A start line of 0 means unset; otherwise the span only widens, as when the header
        // absorbs several statements.
        if (node.SourceStartLine == 0 || statement.StartLine < node.SourceStartLine) node.SourceStartLine = statement.StartLine;
        if (statement.EndLine > node.SourceEndLine) node.SourceEndLine = statement.EndLine;
        if (statement.SourceOrder < node.SourceOrder) node.SourceOrder = statement.SourceOrder;
        node.AddSourceFragment(statement.SourceOrder, statement.Lines);
        foreach (var sourceLine in statement.Lines)
        {
            var line = sourceLine.TrimEnd();
            node.AddLine(line, Normalise(line, options));
        }
    }

    internal static string Normalise(string line, ParseOptions options)
    {
        // With both options off the line is returned unchanged and not tokenised.
        if (!options.NormaliseDataWindowAttributeCase && !options.NormaliseDataWindowUnquotedCase) return line;
        var state = TokenizerState.Initial;
        // Each line is tokenised from the initial state, so no tokenizer state carries across
        // lines.
        var tokens = DataWindowTokenizer.Instance.Tokenize(line, ref state);
        var result = new System.Text.StringBuilder(line.Length);
        foreach (var token in tokens)
        {
            var value = token.Text(line);
            // Attribute names follow the attribute-case option, keywords and attribute values
            // follow the unquoted-case option, and every other token class keeps its case.
            var lower = token.Class switch { TokenClass.Attribute => options.NormaliseDataWindowAttributeCase, TokenClass.Keyword or TokenClass.AttributeValue => options.NormaliseDataWindowUnquotedCase, _ => false };
            result.Append(lower ? value.ToLowerInvariant() : value);
        }
        return result.ToString();
    }
}
