/*
 * Turns a parsed node tree back into text. Write picks one of two paths. A tree whose root carries
 * an XML span is rebuilt by WriteXml, which recurses through WriteXmlTree and joins element lines
 * around their children without adding line breaks. Any other tree is flattened in
 * DescendantsAndSelf order, with each line followed by the given newline. ContentLines separately
 * yields every non-blank line of all nodes, trimmed.
 */
using System.Text;

namespace PrineVik.Core.Model;

public static class DocumentWriter
{
    public static string Write(ParsedDocument document, bool blankLineBetweenNodes = true)
    {
        ArgumentNullException.ThrowIfNull(document);
        return Write(document.Root, document.Source.NewLine, blankLineBetweenNodes);
    }

    public static string Write(HierarchyNode root, string newLine, bool blankLineBetweenNodes = true)
    {
        ArgumentNullException.ThrowIfNull(root);
        ArgumentNullException.ThrowIfNull(newLine);
        // The XML path ignores newLine and blankLineBetweenNodes, and joins the node lines exactly
        // as stored.
        if (root.XmlSpan is not null)
        {
            return WriteXml(root, child => WriteXmlTree(child));
        }

        StringBuilder output = new();
        bool first = true;
        foreach (var node in root.DescendantsAndSelf())
        {
            if (!node.HasContent)
            {
                continue;
            }

            // The separator goes before every content node except the first, so the output never
            // starts with a blank line. Nodes without content are skipped and add no separator.
            if (!first && blankLineBetweenNodes)
            {
                output.Append(newLine);
            }

            first = false;
            foreach (string line in node.Lines)
            {
                output.Append(line).Append(newLine);
            }
        }

        return output.ToString();
    }

    internal static string WriteXmlTree(HierarchyNode node)
        => WriteXml(node, child => WriteXmlTree(child));

    internal static string WriteXml(HierarchyNode node, Func<HierarchyNode, string> writeChild)
    {
        // An element with no lines yields an empty string. An element with exactly one line is
        // emitted as that line alone, and its children are not written.
        if (node.Kind == NodeKind.Element && node.Lines.Count == 0)
        {
            return string.Empty;
        }

        if (node.Kind == NodeKind.Element && node.Lines.Count == 1)
        {
            return node.Lines[0];
        }

        // For an element, the last line is held back as its closing line. For other kinds, every
        // line is written before the children.
        int leadingLineCount = node.Kind == NodeKind.Element ? Math.Max(0, node.Lines.Count - 1) : node.Lines.Count;
        StringBuilder output = new();
        for (int index = 0; index < leadingLineCount; index++)
        {
            output.Append(node.Lines[index]);
        }

        foreach (var child in node.Children)
        {
            output.Append(writeChild(child));
        }

        if (node.Kind == NodeKind.Element && node.Lines.Count > 0)
        {
            string firstLine = node.Lines[0];
            int spaceIndex = firstLine.IndexOfAny([' ', '\t', '\r', '\n', '>']);
            // When the first line opens a tag and the last line closes one, the closing tag is
            // rebuilt from the opening tag's name. For example, the first line "<item id="1">"
            // gives spaceIndex 5 and "</item>". Otherwise the stored last line is used.
            if (firstLine.StartsWith('<') && spaceIndex > 1 && node.Lines[^1].StartsWith("</", StringComparison.Ordinal))
            {
                output.Append("</").Append(firstLine.AsSpan(1, spaceIndex - 1)).Append('>');
                return output.ToString();
            }

            output.Append(node.Lines[^1]);
        }

        return output.ToString();
    }

    public static IEnumerable<string> ContentLines(ParsedDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);
        foreach (var node in document.AllNodes())
        {
            foreach (string line in node.Lines)
            {
                if (line.Trim().Length > 0)
                {
                    yield return line.Trim();
                }
            }
        }
    }
}

public sealed record HierarchyNodeDto(
    string Kind,
    string Name,
    string Key,
    string Signature,
    int StartLine,
    int EndLine,
    int LineCount,
    string ContentHash,
    IReadOnlyList<string> Lines,
    IReadOnlyList<HierarchyNodeDto> Children);

public sealed record ParseDiagnosticDto(string Code, string Message);
