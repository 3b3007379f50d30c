namespace PrineVik.Core.Parsing;

using System.Text.RegularExpressions;
using PrineVik.Core.Model;
using PrineVik.Core.Parsing.Xml;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

public sealed partial class SolutionFileParser : ISourceParser
{
    public static SolutionFileParser Instance { get; } = new();

    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.Solution, PbFileType.SolutionProject];
    public ITokenizer Tokenizer => MarkupTokenizer.Xml;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(options);
        System.Xml.Linq.XDocument document;
        try
        {
            document = System.Xml.Linq.XDocument.Parse(source.Text);
        }
        catch (System.Xml.XmlException exception)
        {
            return BuildFileFormat.Refuse(source, fileType, Tokenizer,
                $"it is not well-formed XML at line {exception.LineNumber}, position {exception.LinePosition}");
        }
        // The XML has already parsed at this point, so Root is not null. The check below still has
        // to confirm the root is the expected element.
        var root = document.Root!;
        if (fileType == PbFileType.Solution
            ? root.Name.LocalName != "Solution"
            : root.Name.LocalName != "Project" || !root.Elements("Type").Any(t =>
                string.Equals((string?)t.Attribute("Name"), "pb", StringComparison.OrdinalIgnoreCase)))
        {
            return BuildFileFormat.Refuse(source, fileType, Tokenizer,
                fileType == PbFileType.Solution
                    ? "it requires a <Solution> root element"
                    : "it requires a <Project> root element with <Type Name=\"pb\"/>");
        }
        var tree = new HierarchyNode(
            NodeKind.Root,
            fileType == PbFileType.Solution ? "(solution)" : "(project)",
            "root");
        HierarchyNode? block = null;
        HierarchyNode? libraries = null;
        string? rootElement = null;
        // Only the well-formed check uses the XML parse. The tree itself is built from single
        // lines so each fact keeps its exact source line.
        for (var i = 0; i < source.Lines.Count; i++)
        {
            var original = source.Lines[i].TrimEnd();
            var text = original.Trim();
            // Blank lines are skipped even inside the library list, so they never become list
            // lines.
            if (text.Length == 0)
            {
                continue;
            }
            // Inside the library list every line belongs to the list itself,
            // and each element's Path becomes a library fact. The list keeps
            // the order it was written in.
            if (libraries is not null)
            {
                libraries.AddLine(original, null, i + 1, i + 1);
                libraries.SourceEndLine = i + 1;
                if (text.StartsWith("</Libraries", StringComparison.OrdinalIgnoreCase))
                {
                    Finish(libraries);
                    libraries = null;
                    continue;
                }
                var childMatch = Element().Match(text);
                var path = childMatch.Success ? Attribute(childMatch, "Path") : null;
                if (path is not null)
                {
                    libraries.Add(Detail(NodeKind.Library, path, "library:" + path.ToLowerInvariant(), path, i));
                }
                continue;
            }
            if (text.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase))
            {
                tree.Add(Line(NodeKind.TextBlock, "XML declaration", "xml-declaration", original, i));
                continue;
            }
            // Any close tag ends the current block, so nesting deeper than one open block is
            // tracked only as the last block opened.
            if (text.StartsWith("</", StringComparison.Ordinal))
            {
                if (block is not null)
                {
                    block.Add(End(block, original, i));
                }
                block = null;
                continue;
            }
            var element = Element().Match(text);
            if (!element.Success)
            {
                // An element split across lines, or a CDATA or comment section,
                // is markup this line grammar does not handle, so the whole file
                // is parsed as XML instead.
                return XmlDocumentParser.Instance.Parse(source, fileType, options);
            }
            var name = element.Groups["name"].Value;
            var selfClosing = element.Groups["close"].Success;
            // The first element is taken as the document root and recorded as a single line, never
            // as a block.
            if (rootElement is null)
            {
                rootElement = name;
                tree.Add(Line(NodeKind.TextBlock, name, "element:" + name.ToLowerInvariant(), original, i));
                continue;
            }
            switch (name)
            {
                case "Projects" or "DeployConfigurations":
                    var container = Line(
                        NodeKind.Setting, BlockTitle(name, element), "block:" + name.ToLowerInvariant(), original, i);
                    tree.Add(container);
                    // A self-closing container has no members, so it does not become the block.
                    block = selfClosing ? null : container;
                    break;
                case "Libraries" when !selfClosing:
                    // The library list header carries the application entry,
                    // which is surfaced as its own fact.
                    libraries = new HierarchyNode(
                        NodeKind.Setting, "Library list (Libraries)", "setting:libraries")
                    {
                        Signature = text,
                        SourceStartLine = i + 1,
                        SourceEndLine = i + 1,
                        SourceIncludesDescendants = true,
                    };
                    libraries.AddLine(original, null, i + 1, i + 1);
                    var appEntry = Attribute(element, "AppEntry");
                    if (appEntry is not null)
                    {
                        libraries.Add(Detail(
                            NodeKind.Setting, "Application library (AppEntry) " + appEntry,
                            "setting:appentry", appEntry, i));
                    }
                    tree.Add(libraries);
                    block = null;
                    break;
                // A Project or DeployConfiguration element with children inside a block does not
                // fit the one-line grammar, so the whole file falls back to XML. This case comes
                // before the matching-block cases below so it takes precedence.
                case "Project" or "DeployConfiguration" when !selfClosing && block is not null:
                    return XmlDocumentParser.Instance.Parse(source, fileType, options);
                // Without a Path attribute the trimmed line serves as the name and the key, so two
                // such lines with the same text share one key.
                case "Project" when block?.Key == "block:projects":
                    var path = Attribute(element, "Path") ?? text;
                    block.Add(Line(NodeKind.ProjectReference, path, "project:" + path.ToLowerInvariant(), original, i));
                    break;
                case "DeployConfiguration" when block?.Key == "block:deployconfigurations":
                    var configuration = Attribute(element, "Name") ?? text;
                    var deployPath = Attribute(element, "Path");
                    var suffix = deployPath is null ? string.Empty : " (" + deployPath + ")";
                    block.Add(Line(NodeKind.ProjectReference, configuration + suffix, "deploy:" + configuration.ToLowerInvariant(), original, i));
                    break;
                default:
                    // An open element starts a nested block and stays the home
                    // for its children until its close tag; a self-closing
                    // element lands on the open block without replacing it.
                    var node = Line(NodeKind.Setting, SettingTitle(name, element), "setting:" + name.ToLowerInvariant(), original, i);
                    (block ?? tree).Add(node);
                    if (!selfClosing)
                    {
                        block = node;
                    }
                    break;
            }
        }
        // A file without any element, or with a library list that is never
        // closed, is parsed as XML instead.
        if (rootElement is null || libraries is not null)
        {
            return XmlDocumentParser.Instance.Parse(source, fileType, options);
        }
        return new ParsedDocument
        {
            FileType = fileType,
            Source = source,
            Root = tree,
            Tokenizer = Tokenizer,
            SourceSpansAreExact = true,
        };
    }

    /// <summary>
    /// Sets the library list's compare form from its printed lines, each in the
    /// canonical spelling of <see cref="Comparable"/>. The printed lines stay as
    /// written, so the side-by-side view shows the file as it was saved.
    /// </summary>
    private static void Finish(HierarchyNode libraries)
    {
        libraries.ReplaceCompareLines(
            libraries.Lines
                .Select(line => line.Trim())
                .Where(text => text.Length > 0)
                .Select(Comparable));
    }

    /// <summary>
    /// Rebuilds a list line from its name, attributes and closure with one space
    /// between the parts and this parser's spelling for self-closing elements,
    /// so a save that only changes the spacing inside an element is not a
    /// change of the file.
    /// </summary>
    private static string Comparable(string text)
    {
        var element = Element().Match(text);
        if (!element.Success)
        {
            return text;
        }
        var attributes = Attributes().Matches(element.Groups["attributes"].Value)
            .Select(attribute => attribute.Groups["name"].Value
                + "=\"" + attribute.Groups["value"].Value + "\"");
        // For example, '<Library  Path="a.pbl" />' becomes '<Library Path="a.pbl"/>'.
        return string.Join(' ', new[] { "<" + element.Groups["name"].Value }.Concat(attributes))
            + (element.Groups["close"].Success ? "/>" : ">");
    }

    private static string BlockTitle(string name, System.Text.RegularExpressions.Match element) =>
        name == "Projects"
            ? Attribute(element, "Default") is { } defaultConfiguration
                ? "Projects (default " + defaultConfiguration + ")"
                : "Projects"
            : Attribute(element, "OutputDirectory") is { } output
                ? "Deploy configurations (output " + output + ")"
                : "Deploy configurations";

    private static string SettingTitle(string name, System.Text.RegularExpressions.Match element)
    {
        var identity = Attribute(element, "Name") ?? Attribute(element, "Path") ?? Attribute(element, "Value");
        return identity is null ? name : name + " " + identity;
    }

    private static HierarchyNode End(HierarchyNode block, string line, int index)
    {
        // The block title now carries its settings, so the close names the
        // block without repeating them.
        var elementEnd = block.Name.IndexOf(" (", StringComparison.Ordinal);
        var node = Line(
            NodeKind.TextBlock, "End of " + (elementEnd > 0 ? block.Name[..elementEnd] : block.Name),
            block.Key + ":end", line, index);
        node.IncludeInNavigationAndCounts = false;
        return node;
    }

    private static HierarchyNode Line(NodeKind kind, string name, string key, string line, int index)
    {
        var node = new HierarchyNode(kind, name, key)
        {
            Signature = line.Trim(),
            SourceStartLine = index + 1,
            SourceEndLine = index + 1,
        };
        // Unlike the save-format parser, the compare form here is only trimmed, so spacing inside
        // an element still counts outside the library list.
        node.AddLine(line, line.Trim());
        return node;
    }

    /// <summary>
    /// A semantic fact surfaced from an element's attribute. It stays out of
    /// navigation and counts, which belong to the element it qualifies.
    /// </summary>
    private static HierarchyNode Detail(NodeKind kind, string name, string key, string value, int index)
    {
        var node = new HierarchyNode(kind, name, key)
        {
            Signature = value,
            IsSemanticDetail = true,
            IncludeInNavigationAndCounts = false,
            SourceStartLine = index + 1,
            SourceEndLine = index + 1,
        };
        node.AddLine(value, null);
        return node;
    }

    private static string? Attribute(System.Text.RegularExpressions.Match element, string name)
    {
        // The first attribute with the exact, case-sensitive name wins. Its value has HTML/XML
        // entities decoded, for example "&amp;" becomes "&".
        foreach (System.Text.RegularExpressions.Match match in Attributes().Matches(element.Groups["attributes"].Value))
        {
            if (string.Equals(match.Groups["name"].Value, name, StringComparison.Ordinal))
            {
                return System.Net.WebUtility.HtmlDecode(match.Groups["value"].Value);
            }
        }
        return null;
    }

    /// <summary>
    /// An element has to sit whole on one line with only double-quoted attributes. Close tags,
    /// comments and multi-line tags do not match.
    /// </summary>
    [GeneratedRegex(@"^<(?<name>[A-Za-z_][\w.\-]*)(?<attributes>(?:\s+[\w.\-:]+\s*=\s*""[^""]*"")*)\s*(?<close>/)?>$")]
    private static partial Regex Element();

    [GeneratedRegex(@"(?<name>[\w.\-:]+)\s*=\s*""(?<value>[^""]*)""")]
    private static partial Regex Attributes();
}
