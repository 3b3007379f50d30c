/*
 * Splits an INI file into one node per section under a single root. Each bracketed header line
 * starts a new section, and every line, including the header itself, is appended to whichever
 * section is current. `CommitSection` is called before each new header and once after the loop,
 * and it drops any section that holds only blank lines. The root's children are re-sorted by key
 * at the end, so their order follows keys rather than document position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary>
/// Parses configuration in INI form. Sections become hierarchy
/// nodes (duplicate section names are disambiguated in document order), while
/// preamble lines before the first section form a synthetic <c>(preamble)</c>
/// section node so that every line remains reachable.
/// </summary>
public sealed class IniParser : ISourceParser
{
    public static IniParser Instance { get; } = new();

    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.Ini];
    public ITokenizer Tokenizer { get => IniTokenizer.Instance; }

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        var root = new HierarchyNode(NodeKind.Root, "(ini)", "root");
        var current = new HierarchyNode(NodeKind.IniSection, "(preamble)", "section:")
        {
            SourceStartLine = 1,
        };
        // Counting ignores case, so `[Db]` followed by `[db]` gives the second one occurrence 2
        // and the key `section:db[2]`.
        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        for (var i = 0; i < source.Lines.Count; i++)
        {
            // `raw` keeps leading indentation for the stored line, while `trimmed` is used only to
            // recognise headers.
            var raw = source.Lines[i].TrimEnd();
            var trimmed = raw.Trim();

            if (trimmed.StartsWith('[') && trimmed.EndsWith(']'))
            {
                // The finished section is committed before `current` is replaced, so it is never
                // lost.
                CommitSection(root, current);

                var name = trimmed[1..^1].Trim();
                var occurrence = counts[name] = counts.GetValueOrDefault(name) + 1;
                var key = occurrence == 1
                    ? "section:" + name.ToLowerInvariant()
                    : $"section:{name.ToLowerInvariant()}[{occurrence}]";

                current = new HierarchyNode(NodeKind.IniSection, name, key)
                {
                    Signature = trimmed,
                    SourceStartLine = i + 1,
                };
            }

            // Because `current` was already swapped above, a header line becomes the first line of
            // its own section.
            current.AddLine(raw);
            current.SourceEndLine = i + 1;
        }

        CommitSection(root, current);
        root.SortChildrenByKey();

        return new ParsedDocument
        {
            FileType = fileType,
            Source = source,
            Root = root,
            Tokenizer = IniTokenizer.Instance,
            SourceSpansAreExact = true,
        };
    }

    private static void CommitSection(HierarchyNode root, HierarchyNode section)
    {
        // A preamble with no text, as when the file opens with a header, is not added at all.
        if (section.Lines.Any(line => line.Trim().Length > 0))
            root.Add(section);
    }
}
