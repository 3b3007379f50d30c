/*
 * Turns XML source into a tree of HierarchyNode objects for comparison, or falls back to plain
 * text when structural parsing is off, nesting is too deep, or the XML is malformed. Parse first
 * runs a streaming depth check and then loads an XDocument with line information. It builds a
 * synthetic root node that holds an optional declaration node and the recursively built element
 * nodes. Each element node carries display lines, compare lines normalised by ParseOptions, and,
 * when XmlSourceLocator finds the element in the raw text, a source fragment and an XmlSourceSpan.
 * XmlSourceLocator turns XDocument line and position info into character offsets through a
 * line-start table, then scans tags by hand to find ends, content spans and namespace bindings.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing.Xml;

public sealed class XmlDocumentParser : ISourceParser
{
    /// <summary>
    /// XmlReader gives the root element Depth 0, so fallback starts when an element sits at Depth
    /// 200, the 201st nested level.
    /// </summary>
    public const int MaxElementDepth = 200;

    public static XmlDocumentParser Instance { get; } = new();

    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.Xml];

    public ITokenizer Tokenizer => MarkupTokenizer.Xml;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(options);

        // With structural parsing disabled, the whole source is handled as text with the XML
        // tokenizer, and neither the depth check nor the XML parse runs.
        if (!options.ParseXmlStructure)
        {
            return PlainTextParser.Instance.AsText(source, fileType, MarkupTokenizer.Xml);
        }

        // The depth check runs before XDocument.Parse, so deeply nested input is never loaded into
        // the tree that BuildElement walks recursively.
        if (NestsTooDeep(source.Text))
        {
            return PlainTextParser.Instance.Fallback(
                source,
                fileType,
                MarkupTokenizer.Xml,
                $"XML nests elements more than {MaxElementDepth} deep; compared as text.");
        }

        XDocument document;
        try
        {
            // PreserveWhitespace keeps text nodes as written, so OwnText and the display lines see
            // the original spacing. SetLineInfo supplies the line and position that
            // SourceStartLine and XmlSourceLocator depend on.
            document = XDocument.Parse(source.Text, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
        }
        catch (XmlException exception)
        {
            return PlainTextParser.Instance.Fallback(
                source,
                fileType,
                MarkupTokenizer.Xml,
                $"XML is not well formed at line {exception.LineNumber}, position {exception.LinePosition}; compared as text.");
        }

        // XDocument.Parse throws when there is no root element, so a successful parse here always
        // has one.
        var root = document.Root!;
        // The synthetic root covers the whole text: start 0, end and close start both at the text
        // length, and it is not self-closing.
        var fragmentRoot = new HierarchyNode(NodeKind.Root, root.Name.LocalName, "root") { XmlSpan = new XmlSourceSpan(0, source.Text.Length, source.Text.Length, false) };
        // The locator is built once per parse, so every element lookup reuses the same line-start
        // table.
        var locator = new XmlSourceLocator(source.Text);

        if (document.Declaration is { } declaration)
        {
            // The display line comes from XDeclaration.ToString(), which is rebuilt from the
            // parsed values. The source fragment, when found, is copied from the raw text.
            var declarationNode = new HierarchyNode(NodeKind.TextBlock, "Declaration", "declaration");
            declarationNode.AddLine(declaration.ToString());
            if (locator.TryDeclaration(out var declarationOrder, out var declarationFragment))
            {
                declarationNode.AddSourceFragment(declarationOrder, declarationFragment);
                // The end offset is the start plus the distance to the next "?>" plus 2, so the
                // span includes "?>". For example, a declaration at 0 whose "?>" sits 36
                // characters in gives an end of 38.
                declarationNode.XmlSpan = new XmlSourceSpan(
                    declarationOrder,
                    declarationOrder + source.Text[declarationOrder..].IndexOf("?>", StringComparison.Ordinal) + 2,
                    0,
                    false);
            }

            fragmentRoot.Add(declarationNode);
        }

        // The root element gets an empty parent path and index 0, so its path has the form
        // "/name[0]".
        fragmentRoot.Add(BuildElement(root, options, locator, string.Empty, 0));

        var hierarchy = new ParsedDocument
        {
            FileType = fileType,
            ObjectName = root.Name.LocalName,
            Source = source,
            Root = fragmentRoot,
            Tokenizer = MarkupTokenizer.Xml
        };

        return hierarchy;
    }

    /// <summary>
    /// Streams the text through XmlReader without building a tree, and returns true at the first
    /// element whose depth reaches MaxElementDepth.
    /// </summary>
    private static bool NestsTooDeep(string text)
    {
        // DTDs are parsed as in the full parse, so a document containing a DTD is checked too. No
        // resolver is set, so this check loads no external entities.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
        try
        {
            using var stringReader = new StringReader(text);
            using var reader = XmlReader.Create(stringReader, settings);
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Depth >= MaxElementDepth)
                {
                    return true;
                }
            }
        }
        catch (XmlException)
        {
            // The XDocument parse below reports the syntax problem with its own diagnostics.
        }

        return false;
    }

    /// <summary>
    /// Builds the node for one element and then, recursively, for its child elements. path is the
    /// parent's path and index is the element's occurrence number among siblings with the same
    /// name, so the second item under the root list gets "/list[0]/item[1]".
    /// </summary>
    private static HierarchyNode BuildElement(XElement element, ParseOptions options, XmlSourceLocator locator, string path, int index)
    {
        var name = DisplayName(element.Name, options);
        // The name is lowercased, so paths match regardless of case. When namespaces are kept, the
        // name has the "{uri}local" form.
        var nodePath = $"{path}/{name.ToLowerInvariant()}[{index}]";
        var node = new HierarchyNode(NodeKind.Element, name, nodePath)
        {
            Signature = StartTag(element, options, false),
            SourceStartLine = ((IXmlLineInfo)element).LineNumber
        };

        // When the raw element is found, the fragment includes all descendants and the end line is
        // counted from the raw text. Otherwise SourceEndLine stays 0 until the end of this method.
        if (locator.TryElement(element, out var elementOrder, out var elementEndLine, out var elementFragment))
        {
            node.SourceEndLine = elementEndLine;
            node.SourceIncludesDescendants = true;
            node.AddSourceFragment(elementOrder, elementFragment);
            node.XmlSpan = locator.ElementSpan(element);
        }

        // An element with both child elements and real text is kept as a single leaf. Its display
        // line is the whole serialised element, and it is compared through MixedComparable rather
        // than through child nodes.
        if (HasMixedContent(element, options))
        {
            // Works on a copy, so adding the xmlns attribute does not change the parsed document.
            var mixed = new XElement(element);
            // A no-namespace element without its own xmlns attribute gets an explicit empty one,
            // so the serialised text carries xmlns="".
            if (mixed.Name.Namespace == XNamespace.None && mixed.Attribute("xmlns") is null)
            {
                mixed.Add(new XAttribute("xmlns", string.Empty));
            }

            node.AddLine(mixed.ToString(SaveOptions.DisableFormatting), MixedComparable(element, options));
            return node;
        }

        // The copy holds only the name and attributes with no content, so it serialises as a
        // self-closing tag.
        var tagOnly = new XElement(element.Name, element.Attributes());
        if (element.Name.Namespace == XNamespace.None && tagOnly.Attribute("xmlns") is null)
        {
            tagOnly.Add(new XAttribute("xmlns", string.Empty));
        }

        var tagXml = tagOnly.ToString(SaveOptions.DisableFormatting);
        // Removes the trailing "/>" and any spaces and appends ">", so `<item id="1" />` becomes
        // `<item id="1">`.
        var startTag = tagXml[..tagXml.LastIndexOf("/>", StringComparison.Ordinal)].TrimEnd() + ">";
        // The name is the first whitespace-separated token between "<" and ">", so it keeps
        // whatever prefix the serialiser wrote, for example "x:item".
        var tagName = startTag[1..^1].Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)[0];
        var closingTag = "</" + tagName + ">";
        node.AddLine(startTag);

        // The display lines between the tags are comments, CDATA, processing instructions and
        // non-whitespace text. Child elements are left out because they become child nodes.
        foreach (var child in element.Nodes())
        {
            if (child is not XElement && (child is not XText text || child is XCData || !string.IsNullOrWhiteSpace(text.Value)))
            {
                node.AddLine(child.ToString(SaveOptions.DisableFormatting));
            }
        }

        node.AddLine(closingTag);

        // Compare lines replace the display lines for matching. They hold the normalised start
        // tag, the trimmed own text, comments and CDATA unless ignored, and always any processing
        // instructions. They end with a closing tag built from DisplayName rather than from the
        // serialised prefix.
        var compareLines = new List<string>(1);
        compareLines.Add(StartTag(element, options, true));
        var ownText = OwnText(element, options);
        if (ownText.Length > 0)
        {
            compareLines.Add(ownText);
        }

        foreach (var child in element.Nodes())
        {
            switch (child)
            {
                case XComment comment when !options.IgnoreXmlComments:
                    compareLines.Add("<!--" + comment.Value + "-->");
                    break;
                case XCData data when !options.IgnoreXmlCData:
                    compareLines.Add("<![CDATA[" + data.Value + "]]>");
                    break;
                case XProcessingInstruction instruction:
                    compareLines.Add(instruction.ToString());
                    break;
            }
        }

        compareLines.Add("</" + DisplayName(element.Name, options) + ">");
        node.ReplaceCompareLines(compareLines);

        // Counting by lowercased display name gives children a, b, a the indexes 0, 0 and 1.
        var duplicateCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // When element sequence is ignored, the children are visited in canonical order, so their
        // indexes follow that order rather than document order.
        foreach (var child in Siblings(element, options))
        {
            var childName = DisplayName(child.Name, options).ToLowerInvariant();
            duplicateCounts.TryGetValue(childName, out var childIndex);
            duplicateCounts[childName] = childIndex + 1;
            node.Add(BuildElement(child, options, locator, nodePath, childIndex));
        }

        // If the locator did not find the element, the node ends on its start line.
        if (node.SourceEndLine == 0)
        {
            node.SourceEndLine = node.SourceStartLine;
        }

        return node;
    }

    /// <summary>
    /// Returns the child elements either in document order or sorted ordinally by their Canonical
    /// key.
    /// </summary>
    private static IEnumerable<XElement> Siblings(XElement element, ParseOptions options)
    {
        return options.IgnoreXmlElementSequence
            ? element.Elements().OrderBy(e => Canonical(e, options), StringComparer.Ordinal)
            : element.Elements();
    }

    /// <summary>
    /// Builds a sort key from the normalised start tag, the own text, and the sorted canonical keys
    /// of the child elements, recursively. It has no closing tags, and two elements that differ
    /// only in child order get the same key.
    /// </summary>
    private static string Canonical(XElement element, ParseOptions options)
    {
        var builder = new StringBuilder();
        builder.Append(StartTag(element, options, true)).Append(OwnText(element, options));
        foreach (var child in element.Elements().Select(e => Canonical(e, options)).Order(StringComparer.Ordinal))
        {
            builder.Append(child);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Serialises an element with normalised start and closing tags, and leaves out ignored
    /// comments and CDATA. Text nodes keep their document positions.
    /// </summary>
    private static string MixedComparable(XElement element, ParseOptions options)
    {
        var builder = new StringBuilder(StartTag(element, options, true));
        // Reordering applies only when this element is not itself mixed. That can happen for a
        // nested child reached through recursion.
        var useElements = options.IgnoreXmlElementSequence && !HasMixedContent(element, options);
        using var elements = Siblings(element, options).GetEnumerator();
        foreach (var node in element.Nodes())
        {
            switch (node)
            {
                case XElement child:
                    // Each element slot, taken in document order, is filled with the next element
                    // in canonical order. The element order is normalised while the surrounding
                    // text stays in place.
                    if (useElements && elements.MoveNext()) child = elements.Current;
                    builder.Append(MixedComparable(child, options));
                    break;
                case XComment comment when options.IgnoreXmlComments:
                    break;
                case XCData data when options.IgnoreXmlCData:
                    break;
                default:
                    // Text, processing instructions, and any comments or CDATA that are kept are
                    // appended in serialised form.
                    builder.Append(node.ToString(SaveOptions.DisableFormatting));
                    break;
            }
        }

        return builder.Append("</").Append(DisplayName(element.Name, options)).Append('>').ToString();
    }

    /// <summary>
    /// &lt;p&gt;Hi &lt;b&gt;x&lt;/b&gt;&lt;/p&gt; counts as mixed. &lt;p&gt; &lt;b&gt;x&lt;/b&gt;
    /// &lt;/p&gt; does not, because whitespace-only text and CDATA are not counted.
    /// </summary>
    private static bool HasMixedContent(XElement element, ParseOptions options)
    {
        return element.HasElements
            && element.Nodes().OfType<XText>().Any(text => text is not XCData && !string.IsNullOrWhiteSpace(text.Value));
    }

    /// <summary>
    /// Uses "{uri}local" unless namespace prefixes are ignored or the name has no namespace. A
    /// prefixed declaration such as xmlns:x therefore shows its name inside the xmlns namespace
    /// URI.
    /// </summary>
    private static string DisplayName(XName name, ParseOptions options)
    {
        return options.IgnoreXmlNamespacePrefix || name.Namespace == XNamespace.None
            ? name.LocalName
            : "{" + name.NamespaceName + "}" + name.LocalName;
    }

    /// <summary>
    /// With normalise false, as for Signature, attributes keep their document order and namespace
    /// declarations stay. With normalise true, as for comparison, declarations can be dropped and
    /// attributes sorted ordinally by display name. Values are written from attribute.Value as they
    /// are.
    /// </summary>
    private static string StartTag(XElement element, ParseOptions options, bool normalise)
    {
        var attributes = element.Attributes();
        if (normalise && options.IgnoreXmlNamespaceDefinition)
        {
            attributes = attributes.Where(a => !a.IsNamespaceDeclaration);
        }

        if (normalise && options.IgnoreXmlAttributeSequence)
        {
            attributes = attributes.OrderBy(a => DisplayName(a.Name, options), StringComparer.Ordinal);
        }

        var builder = new StringBuilder();
        builder.Append('<').Append(DisplayName(element.Name, options));
        foreach (var attribute in attributes)
        {
            builder.Append(' ').Append(DisplayName(attribute.Name, options)).Append("=\"").Append(attribute.Value).Append('"');
        }

        builder.Append('>');
        return builder.ToString();
    }

    /// <summary>
    /// Joins the direct text nodes, including whitespace-only ones, and trims only the ends.
    /// &lt;a&gt; x &lt;b/&gt; y &lt;/a&gt; gives "x  y" with two spaces in the middle.
    /// </summary>
    private static string OwnText(XElement element, ParseOptions options)
    {
        var builder = new StringBuilder();
        foreach (var node in element.Nodes())
        {
            if (node is XText text)
            {
                if (text is XCData data)
                {
                    if (!options.IgnoreXmlCData) builder.Append(data.Value);
                }
                else builder.Append(((XText)node).Value);
            }
        }

        return builder.ToString().Trim();
    }

    /// <summary>
    /// Works on the original string so that spans and fragments match the exact source characters.
    /// </summary>
    internal sealed class XmlSourceLocator
    {
        private readonly string _text;
        private readonly int[] _lineStarts;

        /// <summary>
        /// A CRLF pair counts as one line break, and a lone CR or LF counts as one each.
        /// "a\r\nb\nc" gives the line starts 0, 3 and 5.
        /// </summary>
        public XmlSourceLocator(string text)
        {
            _text = text;
            var starts = new List<int> { 0 };
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r')
                {
                    if (i + 1 < text.Length && text[i + 1] == '\n') i++;
                    starts.Add(i + 1);
                }
                else if (text[i] == '\n')
                {
                    starts.Add(i + 1);
                }
            }

            _lineStarts = starts.ToArray();
        }

        /// <summary>
        /// Finds the first "&lt;?xml", case-insensitively, and the next "?&gt;". The fragment
        /// includes both markers.
        /// </summary>
        public bool TryDeclaration(out int order, out IReadOnlyList<string> lines)
        {
            order = _text.IndexOf("<?xml", StringComparison.OrdinalIgnoreCase);
            var end = order < 0 ? -1 : _text.IndexOf("?>", order, StringComparison.Ordinal);
            if (order < 0 || end < 0)
            {
                lines = [];
                return false;
            }

            lines = Fragment(order, end + 2);
            return true;
        }

        /// <summary>
        /// The reported position points into the start tag, so the cursor walks back on that line
        /// to the "&lt;". If only whitespace comes before it on the line, the fragment starts at
        /// the line start and keeps the indentation.
        /// </summary>
        public bool TryElement(XElement element, out int order, out int endLine, out IReadOnlyList<string> lines)
        {
            IXmlLineInfo target = element;
            // A line number beyond the table gives -1, and the method then returns false.
            var lineStart = target.HasLineInfo() && target.LineNumber <= _lineStarts.Length ? _lineStarts[target.LineNumber - 1] : -1;
            var cursor = lineStart < 0 ? -1 : lineStart + Math.Max(0, target.LinePosition - 1);
            while (cursor > lineStart && _text[cursor] != '<')
            {
                cursor--;
            }

            order = cursor >= 0 && cursor >= lineStart && _text[cursor] == '<' ? OnlyWhitespace(lineStart, cursor) ? lineStart : cursor : -1;
            // end is the offset just past the element's final ">".
            var end = order < 0 ? -1 : ElementEnd(cursor);
            if (order < 0 || end <= order)
            {
                endLine = target.HasLineInfo() ? target.LineNumber : 0;
                lines = [];
                return false;
            }

            // The end line adds the count of '\n' characters in the fragment to the start line. A
            // lone CR does not raise it.
            endLine = target.LineNumber;
            for (var position = order; position < end; position++)
            {
                if (_text[position] == '\n') endLine++;
            }

            lines = Fragment(order, end);
            return true;
        }

        /// <summary>
        /// Returns null when there is no line info or a tag cannot be closed. Otherwise it records
        /// the outer bounds, the end of the opening tag, the start of the closing tag, the own
        /// content spans and the namespace bindings.
        /// </summary>
        internal XmlSourceSpan ElementSpan(XElement element)
        {
            IXmlLineInfo target = element;
            if (!target.HasLineInfo() || target.LineNumber > _lineStarts.Length)
            {
                return null!;
            }

            var cursor = _lineStarts[target.LineNumber - 1] + Math.Max(0, target.LinePosition - 1);
            while (cursor > 0 && _text[cursor] != '<')
            {
                cursor--;
            }

            var end = ElementEnd(cursor);
            var openingEnd = TagEnd(cursor);
            if (end < 0 || openingEnd < 0)
            {
                return null!;
            }

            var selfClosing = IsSelfClosing(openingEnd);
            // The search runs backwards over the element's range from just before its end, so it
            // finds the "</" of the closing tag where ElementEnd stopped.
            var closeStart = selfClosing ? openingEnd : _text.LastIndexOf("</", end - 1, end - cursor, StringComparison.Ordinal);
            // inherited starts with the ancestors' bindings, minus any prefix this element
            // redeclares. declarations is the full set in scope at this element.
            var inherited = NamespaceBindings(element.Parent);
            var declarations = NamespaceBindings(element);
            foreach (var declaration in element.Attributes().Where(a => a.IsNamespaceDeclaration))
            {
                // The default namespace is keyed by the empty string, and prefixed declarations by
                // their prefix.
                inherited.Remove(declaration.Name.LocalName == "xmlns" ? string.Empty : declaration.Name.LocalName);
            }

            return new XmlSourceSpan(cursor, end, closeStart, selfClosing)
            {
                OpeningEnd = openingEnd,
                OwnContent = selfClosing ? [] : OwnContentSpans(element, openingEnd + 1, closeStart),
                Namespaces = declarations,
                InheritedNamespaces = inherited
            };
        }

        /// <summary>
        /// Walks the direct child nodes in order, starting just after the opening tag. Each child's
        /// end is estimated from its kind, and text ends at the next "&lt;". Only nodes that
        /// BuildElement shows as display lines get a span.
        /// </summary>
        private IReadOnlyList<(int Start, int End)> OwnContentSpans(XElement element, int cursor, int contentEnd)
        {
            var spans = new List<(int Start, int End)>();
            foreach (var child in element.Nodes())
            {
                var end = child switch
                {
                    XElement => ElementEnd(cursor),
                    XComment => _text.IndexOf("-->", cursor, StringComparison.Ordinal) + 3,
                    XCData => _text.IndexOf("]]>", cursor, StringComparison.Ordinal) + 3,
                    XProcessingInstruction => _text.IndexOf("?>", cursor, StringComparison.Ordinal) + 2,
                    _ => _text.IndexOf('<', cursor)
                };
                // A missing marker makes IndexOf return -1, so the end becomes 2 or 1, which is
                // below cursor. Such ends, and ends past the content, are clamped to contentEnd.
                if (end < cursor || end > contentEnd) end = contentEnd;
                if (child is not XElement && (child is not XText text || text is XCData || !string.IsNullOrWhiteSpace(((XText)child).Value)))
                {
                    spans.Add((cursor, end));
                }

                cursor = end;
            }

            return spans;
        }

        /// <summary>
        /// Applies declarations from the root down, so nearer ones overwrite outer ones. A null
        /// element, such as the root's parent, gives only the empty default binding.
        /// </summary>
        private static Dictionary<string, string> NamespaceBindings(XElement? element)
        {
            var bindings = new Dictionary<string, string>(StringComparer.Ordinal) { [string.Empty] = string.Empty };
            if (element is null) return bindings;
            foreach (var ancestor in element.AncestorsAndSelf().Reverse())
            {
                foreach (var declaration in ancestor.Attributes().Where(a => a.IsNamespaceDeclaration))
                {
                    bindings[declaration.Name.LocalName == "xmlns" ? string.Empty : declaration.Name.LocalName] = declaration.Value;
                }
            }

            return bindings;
        }

        /// <summary>
        /// An empty range counts as whitespace only.
        /// </summary>
        private bool OnlyWhitespace(int start, int end)
        {
            for (var position = start; position < end; position++)
            {
                if (!char.IsWhiteSpace(_text[position])) return false;
            }

            return true;
        }

        /// <summary>
        /// Starting at a "&lt;", this returns the offset just past the matching close, or -1 if the
        /// text ends first. Comments, CDATA and processing instructions are skipped whole, and
        /// other "&lt;!" tags change no depth. For "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;" the self-closing
        /// b leaves depth at 1, and "&lt;/a&gt;" returns 11. Closing tags are counted without
        /// checking names.
        /// </summary>
        private int ElementEnd(int start)
        {
            var tagEnd = TagEnd(start);
            if (tagEnd < 0) return -1;
            if (IsSelfClosing(tagEnd)) return tagEnd + 1;
            var depth = 1;
            var cursor = tagEnd + 1;
            while (cursor < _text.Length)
            {
                var next = _text.IndexOf('<', cursor);
                if (next < 0) return -1;
                if (_text.AsSpan(next).StartsWith("<!--", StringComparison.Ordinal))
                {
                    var end = _text.IndexOf("-->", next + 4, StringComparison.Ordinal);
                    if (end < 0) return -1;
                    cursor = end + 3;
                    continue;
                }

                if (_text.AsSpan(next).StartsWith("<![CDATA[", StringComparison.Ordinal))
                {
                    var end = _text.IndexOf("]]>", next + 9, StringComparison.Ordinal);
                    if (end < 0) return -1;
                    cursor = end + 3;
                    continue;
                }

                if (_text.AsSpan(next).StartsWith("<?", StringComparison.Ordinal))
                {
                    var end = _text.IndexOf("?>", next + 2, StringComparison.Ordinal);
                    if (end < 0) return -1;
                    cursor = end + 2;
                    continue;
                }

                var nextEnd = TagEnd(next);
                if (nextEnd < 0) return -1;
                if (_text.AsSpan(next).StartsWith("</", StringComparison.Ordinal))
                {
                    depth--;
                    if (depth == 0) return nextEnd + 1;
                }
                else if (!_text.AsSpan(next).StartsWith("<!", StringComparison.Ordinal) && !IsSelfClosing(nextEnd))
                {
                    depth++;
                }

                cursor = nextEnd + 1;
            }

            return -1;
        }

        /// <summary>
        /// Finds the first "&gt;" outside a quoted value, and only the matching quote character
        /// ends a quote. `&lt;a x="1&gt;2"&gt;` returns the last "&gt;".
        /// </summary>
        private int TagEnd(int start)
        {
            char quote = default;
            for (var position = start + 1; position < _text.Length; position++)
            {
                var character = _text[position];
                if (quote != default)
                {
                    if (character == quote) quote = default;
                }
                else if (character is '"' or '\'')
                {
                    quote = character;
                }
                else if (character == '>')
                {
                    return position;
                }
            }

            return -1;
        }

        /// <summary>
        /// A tag is self-closing when the last non-whitespace character before its "&gt;" is "/".
        /// </summary>
        private bool IsSelfClosing(int tagEnd)
        {
            var position = tagEnd - 1;
            while (position >= 0 && char.IsWhiteSpace(_text[position])) position--;
            return _text[position] == '/';
        }

        /// <summary>
        /// Splits the raw range into lines through SourceText, using the UTF-8 encoding setting.
        /// </summary>
        private IReadOnlyList<string> Fragment(int start, int end) => SourceText.FromString(_text[start..end], PbTextEncoding.Utf8).Lines;
    }
}
