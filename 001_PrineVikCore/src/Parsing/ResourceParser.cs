/*
 * Turns a resource list, one resource per non-blank line, into a tree of root, group and resource
 * nodes. Describe sorts each line into a group: a library-plus-object line goes to the DataWindow
 * group, and anything else is sorted by file extension. Groups are created as their first entry
 * appears. Once all lines are read, each group is sorted by key and attached to the root in the
 * fixed order of Groups. Text with control characters is refused as binary before any node is
 * built.
 */
namespace PrineVik.Core.Parsing;

using System.Text.RegularExpressions;
using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

public sealed partial class ResourceParser : ISourceParser
{
    /// <summary>
    /// Fixes the display order of the groups. Describe returns only these keys, so the First lookup
    /// in Parse always finds a title.
    /// </summary>
    private static readonly (string Key, string Title)[] Groups =
    [
        ("group:datawindows", "DataWindow objects"),
        ("group:pictures", "Pictures"),
        ("group:icons", "Icons"),
        ("group:pointers", "Pointers"),
        ("group:other", "Other resources"),
    ];

    /// <summary>
    /// The comparer ignores case, so ".PNG" and ".png" both land in the picture group.
    /// </summary>
    private static readonly HashSet<string> Pictures = new(
        [".bmp", ".gif", ".jpg", ".jpeg", ".png", ".rle", ".wmf", ".svg", ".emf", ".tif", ".tiff"],
        StringComparer.OrdinalIgnoreCase);

    public static ResourceParser Instance { get; } = new();

    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.Resource];
    public ITokenizer Tokenizer => ResourceTokenizer.Instance;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        // Trailing NULs, line breaks and spaces are trimmed first, so end padding is not counted.
        // Any other character below 0x20 except tab, LF, CR and form feed refuses the file.
        if (source.Text.TrimEnd('\0', '\r', '\n', ' ').Any(
                c => c < 0x20 && c is not ('\t' or '\n' or '\r' or '\f')))
        {
            return BuildFileFormat.Refuse(source, fileType, Tokenizer, "its content is binary");
        }
        var root = new HierarchyNode(NodeKind.Root, "(resources)", "root");
        var containers = new Dictionary<string, HierarchyNode>();
        for (var i = 0; i < source.Lines.Count; i++)
        {
            var line = source.Lines[i].TrimEnd();
            var entry = line.Trim();
            // Blank or NUL-only lines are skipped, but the index i still advances, so later spans
            // keep their true line numbers.
            if (entry.Trim('\0').Length == 0)
            {
                continue;
            }
            var (groupKey, title) = Describe(entry);
            if (!containers.TryGetValue(groupKey, out var group))
            {
                group = new HierarchyNode(NodeKind.Group, Groups.First(g => g.Key == groupKey).Title, groupKey);
                containers[groupKey] = group;
            }
            // The key is lowercased, so entries differing only in case share a key. Spans are
            // 1-based, taken from the 0-based index i.
            var node = new HierarchyNode(NodeKind.Resource, title, "resource:" + entry.ToLowerInvariant())
            {
                Signature = entry,
                SourceStartLine = i + 1,
                SourceEndLine = i + 1,
                SourceOrder = i,
            };
            node.AddLine(line, entry);
            group.Add(node);
        }
        foreach (var group in Groups)
        {
            if (containers.TryGetValue(group.Key, out var node))
            {
                // Sorting by key lists resources alphabetically by their lowercased entry rather
                // than in file order.
                node.SortChildrenByKey();
                root.Add(node);
            }
        }
        return new ParsedDocument
        {
            FileType = fileType,
            Source = source,
            Root = root,
            Tokenizer = Tokenizer,
            // Every resource's own source line is recorded as its span.
            SourceSpansAreExact = true,
        };
    }

    private static (string Key, string Title) Describe(string entry)
    {
        var dataWindow = DataWindowEntry().Match(entry);
        if (dataWindow.Success)
        {
            // For example, "C:\libs\app.pbl(d_orders)" gives library "app.pbl", because
            // GetFileName drops the directory, and the title "d_orders (app.pbl)".
            var library = Path.GetFileName(dataWindow.Groups["library"].Value.Trim());
            return ("group:datawindows", dataWindow.Groups["object"].Value.Trim() + " (" + library + ")");
        }
        // An entry without an extension yields "", which matches no case and falls to group:other.
        var extension = Path.GetExtension(entry);
        var kind = extension.ToLowerInvariant() switch
        {
            ".ico" => "group:icons",
            ".cur" or ".ani" => "group:pointers",
            _ when Pictures.Contains(extension) => "group:pictures",
            _ => "group:other",
        };
        return (kind, entry);
    }

    /// <summary>
    /// Requires the whole line to be a name ending in .pbl or .pbd, in any case, followed by an
    /// object name in parentheses with no nested parentheses. Spaces around the object name are
    /// excluded by the lazy match.
    /// </summary>
    [GeneratedRegex(@"^(?<library>.+\.pb[ld])\s*\(\s*(?<object>[^()]+?)\s*\)$", RegexOptions.IgnoreCase)]
    private static partial Regex DataWindowEntry();
}
