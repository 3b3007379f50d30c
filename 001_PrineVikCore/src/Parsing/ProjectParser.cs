/*
 * Turns a project file into one node per keyword line. After the object preamble, each line with a
 * `KEYWORD:` prefix opens a new entry node. The lines that follow without a keyword are appended
 * to that entry, and text before the first keyword goes into a `(preamble)` text block. `Describe`
 * names and keys each entry: libraries by path, objects by name and type, and everything else by
 * keyword. A file with no keyword lines falls back to plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary>One node per <c>KEYWORD:value</c> line, keyed by keyword.</summary>
public sealed class ProjectParser : ISourceParser
{
    public static ProjectParser Instance { get; } = new();

    /// <summary>
    /// Display titles for keyword codes, looked up case-insensitively and used only for entries
    /// that are neither libraries nor objects.
    /// </summary>
    private static readonly Dictionary<string, string> Titles = new(StringComparer.OrdinalIgnoreCase)
    {
        ["EXE"] = "Executable", ["CMP"] = "Compiler options", ["COM"] = "Company",
        ["DES"] = "Description", ["CPY"] = "Copyright", ["PRD"] = "Product name",
        ["PVS"] = "Product version", ["PVN"] = "Product version number", ["FVS"] = "File version",
        ["FVN"] = "File version number", ["MAN"] = "Manifest", ["PBD"] = "Library",
    };

    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.Project];
    public ITokenizer Tokenizer => ProjectTokenizer.Instance;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        var preamble = PbSourcePreamble.Read(source.Lines);
        var root = new HierarchyNode(NodeKind.Root, preamble.ObjectName ?? "(project)", "root");
        if (preamble.ToNode(source.Lines) is { } node0)
            root.Add(node0);

        HierarchyNode? current = null;
        var entries = 0;
        for (var i = preamble.LineCount; i < source.Lines.Count; i++)
        {
            var raw = source.Lines[i].TrimEnd();
            var key = KeyOf(raw);
            if (key is not null)
            {
                // The value is everything after the keyword's colon, so `EXE:app.exe` gives the
                // value `app.exe`.
                var (name, child) = Describe(key, raw[(key.Length + 1)..]);
                current = new HierarchyNode(NodeKind.ProjectEntry, name, child) { Signature = raw, SourceStartLine = i + 1 };
                root.Add(current);
                entries++;
            }
            else if (current is null)
            {
                // Text before the first keyword: keep it addressable, because an
                // unrecognized line must not be silently dropped.
                current = new HierarchyNode(NodeKind.TextBlock, "(preamble)", "preamble") { SourceStartLine = i + 1 };
                root.Add(current);
            }
            // A keyword line is the first line of its own node, and continuation lines extend it.
            // The end line is updated on every line.
            current.AddLine(raw);
            current.SourceEndLine = i + 1;
        }

        // Only keyword lines are counted, so a file holding just a preamble block still falls
        // back.
        if (entries == 0)
            return PlainTextParser.Instance.Fallback(source, fileType, Tokenizer, "No project entries were found; compared as text.");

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

    /// <summary>
    /// Names an entry from its keyword and value: a library is its path, not <c>PBD</c>; an object
    /// is its name and type.
    /// </summary>
    private static (string Name, string Key) Describe(string code, string value)
    {
        var title = Titles.TryGetValue(code, out var t) ? t + " (" + code + ")" : code;

        var fields = value.Split(',');
        if (code.Equals("PBD", StringComparison.OrdinalIgnoreCase))
        {
            // `Split` always returns at least one element, so `fields[0]` exists even for `PBD:`.
            var path = fields[0].Trim();
            return ($"Library {path} ({code})", "project:pbd:" + path.ToLowerInvariant());
        }

        if (code.Equals("OBJ", StringComparison.OrdinalIgnoreCase) && fields.Length >= 3)
        {
            var name = fields[1].Trim();
            var type = fields[2].Trim();
            // For example, `OBJ:lib.pbl,w_main,w` gives the name `Object w_main (OBJ)` and the key
            // `project:obj:w_main.w`. An OBJ line with fewer than three fields drops to the
            // generic key below.
            return ($"Object {name} ({code})", "project:obj:" + name.ToLowerInvariant() + "." + type.ToLowerInvariant());
        }

        // Every line with the same code shares the key `project:<code>`.
        return (title, "project:" + code.ToLowerInvariant());
    }

    /// <summary>The keyword of a <c>KEYWORD:value</c> line, or <c>null</c> when the line has none.</summary>
    private static string? KeyOf(string line)
    {
        var colon = line.IndexOf(':');
        // The keyword needs at least two characters. A colon at index 1, as in a drive letter like
        // `C:\x`, or no colon at all, means no keyword.
        if (colon < 2)
            return null;

        var code = line[..colon];
        // Letters, digits and underscores are accepted, so a space or dot before the colon makes
        // the line plain text.
        var allLetters = code.All(c => char.IsLetterOrDigit(c) || c == '_');
        return allLetters ? code : null;
    }
}
