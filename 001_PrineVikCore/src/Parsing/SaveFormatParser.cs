/*
 * Reads workspace and target files written in the Save Format text layout into a tree under one
 * root. A file whose first line does not start with "Save Format" is refused. Every other
 * non-blank line is classified in a fixed order: format header, @begin, @end, numbered entry
 * inside an open block, key-value setting, and otherwise plain text. The local block holds the
 * open @begin block across lines, so entries attach to it until @end resets it. A LibList setting
 * is split into one library child per entry by AddLibraries.
 */
namespace PrineVik.Core.Parsing;

using System.Text.RegularExpressions;
using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

public sealed partial class SaveFormatParser : ISourceParser
{
    /// <summary>
    /// The lookup ignores case. Title shows the raw key after the friendly name, so "applib" reads
    /// "Application library (applib)". Unknown keys are shown as written.
    /// </summary>
    private static readonly Dictionary<string, string> Titles = new(StringComparer.OrdinalIgnoreCase)
    {
        ["DefaultTarget"] = "Default target",
        ["DefaultRemoteTarget"] = "Default remote target",
        ["DefaultExportEncode"] = "Default export encoding",
        ["appname"] = "Application",
        ["applib"] = "Application library",
        ["LibList"] = "Library list",
        ["type"] = "Target type",
    };

    public static SaveFormatParser Instance { get; } = new();

    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.Workspace, PbFileType.Target];
    public ITokenizer Tokenizer => SaveFormatTokenizer.Instance;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        var root = new HierarchyNode(
            NodeKind.Root,
            fileType == PbFileType.Workspace ? "(workspace)" : "(target)",
            "root");
        if (!BuildFileFormat.FirstLine(source).StartsWith("Save Format", StringComparison.OrdinalIgnoreCase))
        {
            return BuildFileFormat.Refuse(source, fileType, Tokenizer, "it does not open with a Save Format line");
        }
        // Null outside any block, in which case unmatched lines fall to the root.
        HierarchyNode? block = null;
        for (var i = 0; i < source.Lines.Count; i++)
        {
            var line = source.Lines[i].TrimEnd();
            var text = line.Trim();
            if (text.Trim('\0').Length == 0)
            {
                continue;
            }
            // All three patterns are tried on every line; the if chain below decides precedence,
            // so a "Save Format" line wins even if it also fits a setting.
            var begin = Begin().Match(text);
            var entry = Entry().Match(text);
            var setting = Setting().Match(text);
            if (text.StartsWith("Save Format", StringComparison.OrdinalIgnoreCase))
            {
                root.Add(Line(NodeKind.Setting, "Save format", "setting:save-format", line, i));
            }
            else if (begin.Success)
            {
                var name = begin.Groups["name"].Value;
                // For example, "@begin Targets" gives title "Targets" and key "block:targets". The
                // lowercased key is what EntryNode switches on.
                block = Line(NodeKind.Group, BlockTitle(name), "block:" + name.ToLowerInvariant(), line, i);
                // The block header is a container; its members are the compared
                // facts, so count them on their own and not the container.
                block.IncludeInNavigationAndCounts = false;
                // A second @begin without an @end simply replaces block; the earlier block stays
                // attached to the root.
                root.Add(block);
            }
            else if (text.StartsWith("@end", StringComparison.OrdinalIgnoreCase))
            {
                (block ?? root).Add(End(block, line, i));
                // After @end, lines go back to the root. An @end with no open block becomes a root
                // text node keyed "block:end".
                block = null;
            }
            else if (block is not null && entry.Success)
            {
                // Numbered entries count only inside a block. Outside one, "0 \"x\";" fails
                // Setting too, because a key must start with a letter or underscore, so it becomes
                // plain text.
                block.Add(EntryNode(block.Key, Unescape(entry.Groups["value"].Value), line, i));
            }
            else if (setting.Success)
            {
                var key = setting.Groups["key"].Value;
                var settingValue = Unescape(setting.Groups["value"].Value);
                var node = Line(NodeKind.Setting, Title(key), "setting:" + key.ToLowerInvariant(), line, i);
                // For example, LibList "a.pbl;b.pbl"; gives the node key "setting:liblist" with
                // two library children.
                if (string.Equals(key, "LibList", StringComparison.OrdinalIgnoreCase))
                {
                    AddLibraries(node, settingValue, i);
                }
                root.Add(node);
            }
            else
            {
                (block ?? root).Add(Line(
                    NodeKind.TextBlock, text, "line:" + text.ToLowerInvariant(), line, i));
            }
        }
        return new ParsedDocument
        {
            FileType = fileType,
            Source = source,
            Root = root,
            Tokenizer = Tokenizer,
            SourceSpansAreExact = true,
        };
    }

    /// <summary>
    /// In projects, "a&amp;b&amp;c" becomes "b (c)" with key "project:b", and a value with fewer
    /// than three parts is kept whole. Other blocks prefix the key with the block name, so
    /// block:foo gives "foo:value".
    /// </summary>
    private static HierarchyNode EntryNode(string blockKey, string value, string line, int index) => blockKey switch
    {
        "block:targets" => Line(NodeKind.Target, value, "target:" + value.ToLowerInvariant(), line, index),
        "block:unchecked" => Line(NodeKind.Target, value, "unchecked:" + value.ToLowerInvariant(), line, index),
        "block:projects" => value.Split('&') is { Length: >= 3 } parts
            ? Line(NodeKind.ProjectReference, parts[1] + " (" + parts[2] + ")", "project:" + parts[1].ToLowerInvariant(), line, index)
            : Line(NodeKind.ProjectReference, value, "project:" + value.ToLowerInvariant(), line, index),
        _ => Line(NodeKind.TextBlock, value, blockKey["block:".Length..] + ":" + value.ToLowerInvariant(), line, index),
    };

    internal static void AddLibraries(HierarchyNode list, string value, int index)
    {
        // Spaces around each name are trimmed and empty pieces dropped, so "a.pbl; ;b.pbl" yields
        // two libraries. A name listed twice yields two children with the same key.
        var libraries = value.Split(';')
            .Select(library => library.Trim())
            .Where(library => library.Length > 0)
            .ToArray();
        // Facts are stored in application-defined order; compare them without
        // imposing an order the application did not (feature 4.8).
        list.ReplaceCompareLines(libraries);
        foreach (var library in libraries)
        {
            // Every child shares the setting's line number and stays out of navigation and counts.
            var child = new HierarchyNode(NodeKind.Library, library, "library:" + library.ToLowerInvariant())
            {
                Signature = library,
                IsSemanticDetail = true,
                IncludeInNavigationAndCounts = false,
                SourceStartLine = index + 1,
                SourceEndLine = index + 1,
            };
            child.AddLine(library, null);
            list.Add(child);
        }
        list.SourceIncludesDescendants = true;
    }

    internal static HierarchyNode End(HierarchyNode? block, string line, int index)
    {
        // With an open block the name reads "End of Targets" and the key "block:targets:end";
        // without one it is the trimmed line and "block:end".
        var name = block is null ? line.Trim() : "End of " + block.Name;
        var node = Line(NodeKind.TextBlock, name, (block?.Key ?? "block") + ":end", line, index);
        node.IncludeInNavigationAndCounts = false;
        return node;
    }

    /// <summary>
    /// Builds a one-line node with a 1-based span, storing the raw line alongside its trimmed text
    /// run through CollapseBlanks.
    /// </summary>
    private static HierarchyNode Line(NodeKind kind, string name, string key, string line, int index)
    {
        var node = new HierarchyNode(kind, name, key)
        {
            Signature = line.Trim(),
            SourceStartLine = index + 1,
            SourceEndLine = index + 1,
        };
        node.AddLine(line, CollapseBlanks(line.Trim()));
        return node;
    }

    private static string Title(string key) =>
        Titles.TryGetValue(key, out var title) ? title + " (" + key + ")" : key;

    /// <summary>
    /// Matched case-insensitively; unknown block names are kept as written.
    /// </summary>
    private static string BlockTitle(string name) => name.ToLowerInvariant() switch
    {
        "targets" => "Targets",
        "unchecked" => "Targets not built",
        "projects" => "Projects",
        _ => name,
    };

    /// <summary>
    /// Only doubled backslashes collapse, so "C:\\lib\\a.pbl" becomes "C:\lib\a.pbl"; other escapes
    /// are left untouched.
    /// </summary>
    private static string Unescape(string value) => value.Replace(@"\\", @"\", StringComparison.Ordinal);

    private static string CollapseBlanks(string text) =>
        BuildFileFormat.CollapseWhitespaceOutsideQuotes(text, true);

    [GeneratedRegex(@"^@begin\s+(?<name>\S+)", RegexOptions.IgnoreCase)]
    private static partial Regex Begin();

    /// <summary>
    /// Digits, a quoted value and an optional semicolon. The greedy value runs to the last quote on
    /// the line, so inner quotes stay in the value.
    /// </summary>
    [GeneratedRegex(@"^(?<number>\d+)\s+""(?<value>.*)""\s*;?$")]
    private static partial Regex Entry();

    /// <summary>
    /// Keys must start with a letter or underscore, which keeps numbered entries from matching
    /// here.
    /// </summary>
    [GeneratedRegex(@"^(?<key>[A-Za-z_][A-Za-z0-9_]*)\s+""(?<value>.*)""\s*;?$")]
    private static partial Regex Setting();
}
