/*
 * Parses a PowerGen project file made of `$Tag = value` lines and refuses any file whose first
 * line is not `$PowerGenVersion`. An `$ApplicationName` line opens an application node. Every
 * later node becomes its child, and its key is prefixed with that application's key. A run of
 * consecutive `$Library` lines is gathered under one library-list node, and each library also
 * becomes its own detail child under that list. Other tags become setting nodes, and lines that
 * match no tag are kept as plain text lines. `libraries` is the only state carried from line to
 * line, and every line that is not a `$Library` line resets it.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary><c>$Tag = value</c> lines; the library list is a reorderable child.</summary>
public sealed partial class PowerGenParser : ISourceParser
{
    public static PowerGenParser Instance { get; } = new();

    /// <summary>
    /// Display titles for known tags, looked up case-insensitively by `Title`.
    /// </summary>
    private static readonly Dictionary<string, string> Titles = new(StringComparer.OrdinalIgnoreCase)
    {
        ["PowerGenVersion"] = "Project file format", ["ProjectName"] = "Project",
        ["DefaultApplication"] = "Default application", ["DefaultLibrary"] = "Default library",
        ["ApplicationLibrary"] = "Application library", ["EXEPath"] = "Executable",
        ["CodeSigning"] = "Code signing", ["ICOPath"] = "Icon", ["PBRPath"] = "Resource file",
        ["PBDPath"] = "Dynamic libraries", ["SourceControl"] = "Source control",
    };

    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.PowerGen];
    public ITokenizer Tokenizer => PowerGenTokenizer.Instance;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        if (!BuildFileFormat.FirstLine(source).StartsWith("$PowerGenVersion", StringComparison.OrdinalIgnoreCase))
            return BuildFileFormat.Refuse(source, fileType, Tokenizer, "it does not open with a $PowerGenVersion= line");

        var root = new HierarchyNode(NodeKind.Root, "(PowerGen project)", "root");
        HierarchyNode? application = null, libraries = null;
        for (var i = 0; i < source.Lines.Count; i++)
        {
            var raw = source.Lines[i].TrimEnd();
            var text = raw.Trim();
            // NUL padding counts as blank. A blank line ends the current library run, so a later
            // `$Library` starts a new list node.
            if (text.Trim('\0').Length == 0) { libraries = null; continue; } // blank/NUL body line
            var match = Tag().Match(text);
            if (!match.Success)
            {
                libraries = null;
                // A body line that is no `$Tag =` record is kept as a line of its own, so a
                // change on it stays visible.
                (application ?? root).Add(Line(NodeKind.TextBlock, text, Scope(application) + "line:" + text.ToLowerInvariant(), raw, i));
                continue;
            }

            var tag = match.Groups["tag"].Value;
            var fields = Fields(match.Groups["value"].Value);
            if (tag.Equals("ApplicationName", StringComparison.OrdinalIgnoreCase))
            {
                // `Fields` always returns at least one entry, so `fields[0]` exists even for an
                // empty value.
                var name = fields[0];
                // This key, plus `/`, becomes the scope prefix of every later node. For example, a
                // setting's key becomes `application:app/setting:exepath`.
                application = Line(NodeKind.Application, "Application " + name, "application:" + name.ToLowerInvariant(), raw, i);
                root.Add(application);
                libraries = null;
            }
            else if (tag.Equals("Library", StringComparison.OrdinalIgnoreCase))
            {
                // The list node is created on the first `$Library` of a run and reused for the
                // rest of that run.
                if (libraries is null)
                {
                    libraries = new HierarchyNode(NodeKind.Setting, "Library list ($Library)", Scope(application) + "setting:libraries")
                    {
                        SourceStartLine = i + 1,
                        SourceIncludesDescendants = true,
                    };
                    (application ?? root).Add(libraries);
                }

                // Keep every file line addressable.
                libraries.AddLine(raw, null, i + 1, i + 1);
                libraries.SourceEndLine = i + 1;
                var records = new List<string>();
                // The compare lines are rebuilt from every line so far, each with whitespace
                // collapsed outside quotes. Once the run ends, the list therefore holds all
                // library lines in file order, so a reordering shows as a change to the list.
                records.AddRange(libraries.Lines.Select(l => CollapseBlanks(l.Trim())));
                libraries.ReplaceCompareLines(records);

                var path = fields[0];
                // Keyed by path within the application scope, so the same library is matched
                // across versions even if it moves in the list.
                var library = new HierarchyNode(NodeKind.Library, Describe(path, fields), Scope(application) + "library:" + path.ToLowerInvariant())
                {
                    Signature = text,
                    IsSemanticDetail = true,
                    IncludeInNavigationAndCounts = false,
                    SourceStartLine = i + 1,
                    SourceEndLine = i + 1,
                };
                library.AddLine(raw, CollapseBlanks(text));
                libraries.Add(library);
            }
            else
            {
                libraries = null;
                var node = Line(NodeKind.Setting, Title(tag), Scope(application) + "setting:" + tag.ToLowerInvariant(), raw, i);
                (application ?? root).Add(node);
            }
        }
        return new ParsedDocument { FileType = fileType, Source = source, Root = root, Tokenizer = Tokenizer, SourceSpansAreExact = true };
    }

    /// <summary>Splits fields on commas that are outside a double-quoted path.</summary>
    internal static IReadOnlyList<string> Fields(string value)
    {
        // Quotes toggle the quoted state and are dropped. The value `"a,b.pbl",r.pbr,,1` gives
        // `a,b.pbl`, `r.pbr`, an empty field and `1`.
        var parts = new List<string>();
        var sb = new StringBuilder();
        var quoted = false;
        foreach (var c in value)
        {
            if (c == '"') quoted = !quoted;
            else if (c == ',' && !quoted) { parts.Add(sb.ToString().Trim()); sb.Clear(); }
            else sb.Append(c);
        }
        // The last field is added even when empty, which is why the result is never empty.
        parts.Add(sb.ToString().Trim());
        return parts;
    }

    /// <summary>Adds link type and resources to a library label: the path alone hides an EXE/resource change.</summary>
    private static string Describe(string path, IReadOnlyList<string> fields)
    {
        var detail = new List<string>();
        // The fourth field selects the link type, and the resources come after it. Fields
        // `lib.pbl`, `app.pbr`, `x`, `1` give `lib.pbl (PBD, resources app.pbr)`.
        if (fields.Count > 3 && int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var type))
            detail.Add(type switch { 0 => "in the EXE", 1 or 2 => "PBD", 3 or 4 => "DLL", _ => $"option {type}" });
        if (fields.Count > 1 && fields[1].Length > 0) detail.Add("resources " + fields[1]);
        return detail.Count == 0 ? path : path + " (" + string.Join(", ", detail) + ")";
    }

    private static string Scope(HierarchyNode? application) => application is null ? string.Empty : application.Key + "/";
    /// <summary>
    /// For example, `EXEPath` becomes `Executable ($EXEPath)` and an unknown `Foo` becomes `$Foo`.
    /// </summary>
    private static string Title(string tag) => Titles.TryGetValue(tag, out var t) ? t + " ($" + tag + ")" : "$" + tag;

    private static HierarchyNode Line(NodeKind kind, string name, string key, string line, int index)
    {
        // The raw line is displayed, while the compare line collapses whitespace outside quotes,
        // so spacing-only edits compare equal.
        var node = new HierarchyNode(kind, name, key) { Signature = line.Trim(), SourceStartLine = index + 1, SourceEndLine = index + 1 };
        node.AddLine(line, CollapseBlanks(line.Trim()));
        return node;
    }

    private static string CollapseBlanks(string text) => BuildFileFormat.CollapseWhitespaceOutsideQuotes(text);
    /// <summary>
    /// The tag must start with a letter or underscore. The value captures everything after `=`,
    /// including leading spaces, which `Fields` later trims.
    /// </summary>
    [GeneratedRegex(@"^\$(?<tag>[A-Za-z_][A-Za-z0-9_]*)\s*=(?<value>.*)$")]
    private static partial Regex Tag();
}
