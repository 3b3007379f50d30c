/*
 * Splits a JavaScript source into a tree of function nodes plus a top-level text block, or into
 * one content block when function parsing is turned off. Parse tokenizes every line, and Locate
 * scans each line's significant tokens for a function start via MatchFunction and ArrowAt.
 * FindBodyEnd then follows brace depth to find where the body closes. Each located span claims its
 * lines, and every unclaimed line goes, in file order, to the top-level block. The scan skips
 * lines inside a located span, so a nested function stays inside its outer function's node.
 */
using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing.JavaScript;

/// <summary>
/// JavaScript <c>.js</c> parser. Functions are found by the <c>function</c> keyword or by
/// arrow assignments, and their bodies end at the matching <c>{}</c> pair. The result is a hierarchy:
/// <code>
/// File
/// ├── Top level        (consts, imports, other code outside functions)
/// └── Functions        (sorted by key)
///     ├── declare      (function declaration or assigned function expression)
///     ├── (anonymous)  (unnamed function expression)
///     └── dwAdd        (arrow function)
/// </code>
/// </summary>
public sealed class JavaScriptParser : ISourceParser
{
    /// <summary>
    /// Shared instance; the parser keeps no per-call state in fields.
    /// </summary>
    public static JavaScriptParser Instance { get; } = new();

    /// <summary>
    /// Name for unnamed function expressions; strict parsing compares against it to drop such
    /// spans.
    /// </summary>
    private const string Anonymous = "(anonymous)";

    public System.Collections.Generic.IReadOnlyCollection<PbFileType> SupportedTypes
        => [PbFileType.JavaScript];

    public ITokenizer Tokenizer => JavaScriptTokenizer.Instance;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(options);

        var root = new HierarchyNode(NodeKind.Root, "(javascript)", "root");

        if (!options.ParseJavaScriptFunctions)
        {
            var whole = new HierarchyNode(NodeKind.TextBlock, "Content", "content")
            {
                SourceStartLine = 1,
                SourceEndLine = source.Lines.Count,
            };
            whole.AddLines(source.Lines.Select(l => l.TrimEnd()));
            whole.AddSourceFragment(0, source.Lines);
            root.Add(whole);
            return Document(source, fileType, root);
        }

        var tokens = JavaScriptTokenizer.Instance.TokenizeAll(source.Lines);
        var functions = Locate(source.Lines, tokens, options.StrictJavaScriptParsing);

        var group = new HierarchyNode(NodeKind.Group, "Functions", "group:functions");

        // Marks each zero-based line claimed by a function span, so the top-level pass takes
        // exactly the rest.
        var attached = new bool[source.Lines.Count];
        foreach (var f in functions)
        {
            // The key lowercases the name, so names that differ only in case share a key.
            var node = new HierarchyNode(NodeKind.JsFunction, f.Name, "jsfunction:" + f.Name.ToLowerInvariant())
            {
                Signature = source.Lines[f.StartLine].Trim(),
                SourceStartLine = f.StartLine + 1,
                SourceEndLine = f.EndLine + 1,
            };
            // Spans are zero-based and inclusive; the bound check keeps the loop inside the file.
            for (int i = f.StartLine; i <= f.EndLine && i < source.Lines.Count; i++)
            {
                node.AddLine(source.Lines[i].TrimEnd(), null);
                attached[i] = true;
            }
            node.AddSourceFragment(f.StartLine, source.Lines.Skip(f.StartLine).Take(f.EndLine - f.StartLine + 1));
            group.Add(node);
        }
        group.SortChildrenByKey();

        var toplevel = new HierarchyNode(NodeKind.TextBlock, "Top level", "toplevel");
        int runStart = -1;
        for (int i = 0; i < source.Lines.Count; i++)
        {
            if (!attached[i])
            {
                if (runStart < 0) runStart = i;
                if (source.Lines[i].Trim().Length > 0)
                    toplevel.AddLine(source.Lines[i].TrimEnd(), null);
            }
            else if (runStart >= 0)
            {
                toplevel.AddSourceFragment(runStart, source.Lines.Skip(runStart).Take(i - runStart));
                runStart = -1;
            }
        }

        // The loop flushes a run only when it meets a claimed line, so a run reaching end of file
        // is flushed here.
        if (runStart >= 0)
            toplevel.AddSourceFragment(runStart, source.Lines.Skip(runStart));

        if (toplevel.HasContent) root.Add(toplevel);
        root.Add(group);
        root.PruneEmptyGroups();

        return Document(source, fileType, root);
    }

    private static ParsedDocument Document(SourceText source, PbFileType fileType, HierarchyNode root) => new()
    {
        FileType = fileType,
        Source = source,
        Root = root,
        Tokenizer = JavaScriptTokenizer.Instance,
    };

    /// <summary>
    /// Zero-based, inclusive line range of one located function.
    /// </summary>
    private readonly record struct FunctionSpan(string Name, int StartLine, int EndLine);

    private static List<FunctionSpan> Locate(
        IReadOnlyList<string> lines,
        IReadOnlyList<IReadOnlyList<Token>> lineTokens,
        bool strict)
    {
        var result = new List<FunctionSpan>();

        for (int li = 0; li < lines.Count; li++)
        {
            // Matching looks only at significant tokens, while FindBodyEnd walks every token of
            // each line.
            var sig = lineTokens[li].Significant();

            for (int i = 0; i < sig.Count; i++)
            {
                var name = MatchFunction(lines[li], sig, i);
                if (name is null) continue;

                // An arrow whose expression body opens no brace on its own line ends on that line.
                int end = IsExpressionArrow(lines[li], sig, i) ? li : FindBodyEnd(lines, lineTokens, li);
                // A body whose closing brace is never found is treated as ending on its first
                // line.
                int endLine = end < 0 ? li : end;

                // Non-strict mode keeps every match; strict mode drops anonymous functions and
                // unclosed bodies, whose lines then fall to top level.
                if (!strict || (name != Anonymous && end >= 0))
                    result.Add(new FunctionSpan(name, li, endLine));

                // Jumping to the span's end makes the loop resume on the next line. Only the first
                // match on a line counts, and nothing inside a span is scanned again, even when
                // strict mode dropped it.
                li = endLine;
                break;
            }
        }

        return result;
    }

    private static string? MatchFunction(string line, List<Token> tokens, int i)
    {
        // The name comes first from a following identifier (function foo), then from an assignment
        // (foo = function), then from an object key (foo: function); otherwise the function is
        // anonymous.
        if (tokens[i].Class is TokenClass.Keyword && tokens[i].Text(line) is "function")
        {
            if (i + 1 < tokens.Count && tokens[i + 1].Class is TokenClass.Identifier)
                return tokens[i + 1].Text(line);
            if (i >= 2 && tokens[i - 1].Class is TokenClass.Operator
                       && tokens[i - 1].Text(line) is "=" && tokens[i - 2].Class is TokenClass.Identifier)
                return tokens[i - 2].Text(line);
            if (i >= 2 && tokens[i - 1].Class is TokenClass.Punctuation
                       && tokens[i - 1].Text(line) is ":" && tokens[i - 2].Class is TokenClass.Identifier)
                return tokens[i - 2].Text(line);
            return Anonymous;
        }

        // An arrow needs an identifier, then '=', then an arrow later on the line: const add = (a,
        // b) => a + b yields add.
        if (tokens[i].Class is TokenClass.Operator && tokens[i].Text(line) is "=" && i >= 1)
        {
            if (tokens[i - 1].Class is TokenClass.Identifier && ArrowAt(line, tokens, i + 1) >= 0)
                return tokens[i - 1].Text(line);
        }

        return null;
    }

    /// <returns>The index of the arrow's "=" token, or -1 when there is none.</returns>
    private static int ArrowAt(string line, List<Token> tokens, int from)
    {
        // Only first characters are compared, so an arrow is an '=' token directly followed by a
        // token starting with '>'; the loop stops one short so that next token exists.
        for (int k = from; k < tokens.Count - 1; k++)
        {
            if (tokens[k].Class is TokenClass.Operator
                && line[tokens[k].Start] is '='
                && line[tokens[k + 1].Start] is '>')
            {
                return k;
            }
        }

        return -1;
    }

    private static bool IsExpressionArrow(string line, List<Token> tokens, int i)
    {
        if (tokens[i].Class is not TokenClass.Operator || tokens[i].Text(line) is not "=") return false;
        // The body starts on this line after the arrow, and none of its tokens opens a brace.
        int arrow = ArrowAt(line, tokens, i + 1);
        // arrow + 2 is the first token after '>'. Example: in const add = (a, b) => a + b; the
        // arrow '=' is at index 8, index 10 holds a, and no brace follows, so the span ends here.
        // With nothing after the arrow, the braces on later lines decide.
        if (arrow < 0 || arrow + 2 >= tokens.Count) return false;
        for (int b = arrow + 2; b < tokens.Count; b++)
            if (tokens[b].Class is TokenClass.Punctuation && line[tokens[b].Start] is '{') return false;
        return true;
    }

    private static int FindBodyEnd(
        IReadOnlyList<string> lines,
        IReadOnlyList<IReadOnlyList<Token>> lineTokens,
        int startLine)
    {
        // depth counts open braces; entered stays false until the first '{', so the search cannot
        // end before the body opens. Example: function f() { then if (a) { then } then } gives
        // depths 1, 2, 1, 0, ending on the fourth line.
        int depth = 0;
        bool entered = false;

        for (int i = startLine; i < lines.Count; i++)
        {
            foreach (var t in lineTokens[i])
            {
                // Only braces in Punctuation tokens are counted.
                if (t.Class != TokenClass.Punctuation) continue;

                char c = lines[i][t.Start];
                if (c is '{') { depth++; entered = true; }
                else if (c is '}') depth--;

                if (entered && depth == 0) return i;
            }
        }

        // The file ended with the body still open.
        return -1;
    }
}
