/*
 * Turns a merge decision for a node into line patches against that node's source. TryCreate maps
 * the node's line indexes to physical source lines and checks that the mapped range is contiguous.
 * TryCreateText builds on TryCreate and adds the exact original text, with its line endings, cut
 * from the source that supplied the chosen lines. TryCreateWhole and CreateRegion copy a chosen
 * node's whole source range over the target's range. Every Try method clears its patches and
 * returns false on the first invalid input.
 */
using PrineVik.Core.Model;
using PrineVik.Core.Text;

namespace PrineVik.Core.Merge;

/// <summary>
/// Source-edit strategies attached to a node's merge action. Lines come from the source that
/// produced the node.
/// </summary>
internal static class MergeSourcePatches
{
    public static bool IsPhysicalText(HierarchyNode node)
        => node.Kind == NodeKind.IniSection ||
           (node.Kind == NodeKind.TextBlock && string.Equals(node.Key, "content", StringComparison.Ordinal));

    /// <summary>
    /// True for the listed node kinds and for TextBlock nodes whose key starts with "statement:";
    /// TryCreateWhole accepts only these.
    /// </summary>
    public static bool HasOwnLines(HierarchyNode node)
        => node.Kind is NodeKind.IniSection or NodeKind.DptLine or NodeKind.Element or
                           NodeKind.DptsCommand or NodeKind.SraW or NodeKind.WindowHeader or
                           NodeKind.ProgressSection ||
           (node.Kind == NodeKind.TextBlock && node.Key.StartsWith("statement:", StringComparison.Ordinal));

    public static bool TryCreateWhole(
        HierarchyNode target,
        HierarchyNode chosen,
        SourceText chosenSource,
        IReadOnlyList<string> finalLines,
        out IReadOnlyList<MergedLinePatch> patches)
    {
        patches = [];
        // The final lines must equal the chosen node's lines exactly, so the copied source text
        // matches what the patch claims to insert.
        if (chosen is null || !HasOwnLines(target) || target.Kind != chosen.Kind ||
            target.SourceStartLine < 1 || target.SourceEndLine < target.SourceStartLine ||
            chosen.SourceStartLine < 1 || chosen.SourceEndLine < chosen.SourceStartLine ||
            chosen.SourceEndLine > chosenSource.LineCount ||
            !finalLines.SequenceEqual(chosen.Lines, StringComparer.Ordinal)) return false;
        var starts = LineStarts(chosenSource.Text);
        // The last entry of starts is the text length, so a chosen range ending on the final line
        // still has an end offset here.
        if (chosen.SourceEndLine >= starts.Length) return false;
        var replacement = chosenSource.Text[starts[chosen.SourceStartLine - 1]..starts[chosen.SourceEndLine]];
        patches = [new MergedLinePatch(target.SourceStartLine, target.SourceEndLine - target.SourceStartLine + 1, finalLines) { ReplacementText = replacement }];
        return true;
    }

    public static IReadOnlyList<MergedLinePatch> CreateRegion(
        HierarchyNode target,
        HierarchyNode chosen,
        SourceText chosenSource,
        IReadOnlyList<string> finalLines)
    {
        var starts = LineStarts(chosenSource.Text);
        // The end index is clamped to the last entry of starts instead of failing, and nothing
        // else is validated, so callers must supply ranges that are already checked.
        var replacement = chosenSource.Text[starts[chosen.SourceStartLine - 1]..starts[Math.Min(chosen.SourceEndLine, starts.Length - 1)]];
        return [new MergedLinePatch(target.SourceStartLine, target.SourceEndLine - target.SourceStartLine + 1, finalLines) { ReplacementText = replacement }];
    }

    /// <summary>
    /// Counts the whitespace-only lines directly above and below the node, stopping at the first
    /// non-blank line; returns null when the node's range is invalid for the source.
    /// </summary>
    public static (int Before, int After)? BlankLinesAround(HierarchyNode node, SourceText source)
    {
        if (node is null || node.SourceStartLine < 1 || node.SourceEndLine < node.SourceStartLine ||
            node.SourceEndLine > source.LineCount) return null;
        int before = 0;
        // Lines is zero-based, so SourceStartLine - 2 is the line just above the node.
        for (int i = node.SourceStartLine - 2; i >= 0 && string.IsNullOrWhiteSpace(source.Lines[i]); i--) before++;
        int after = 0;
        for (int i = node.SourceEndLine; i < source.LineCount && string.IsNullOrWhiteSpace(source.Lines[i]); i++) after++;
        return (before, after);
    }

    /// <summary>
    /// Returns the offset at which each line starts, treating "\n", "\r" and "\r\n" each as one
    /// break, and ends with the text length. Example: "a\r\nb" gives [0,3,4].
    /// </summary>
    private static int[] LineStarts(string source)
    {
        var starts = new List<int> { 0 };
        for (int i = 0; i < source.Length; i++)
        {
            if (source[i] is '\n' or '\r')
            {
                if (source[i] == '\r' && i + 1 < source.Length && source[i + 1] == '\n') i++;
                starts.Add(i + 1);
            }
        }
        // Skipped when the text ends in a line break, since that break already added the length.
        if (starts[^1] != source.Length) starts.Add(source.Length);
        return [.. starts];
    }

    public static bool TryCreateText(
        HierarchyNode target,
        IEnumerable<(LineSpan TargetSpan, HierarchyNode Node, SourceText NodeSource, LineSpan ChosenSpan)> decisions,
        out IReadOnlyList<MergedLinePatch> patches)
    {
        var actual = new List<MergedLinePatch>();
        var cache = new Dictionary<SourceText, int[]>();
        foreach (var decision in decisions)
        {
            var node = decision.Node;
            if (decision.ChosenSpan.Start < 0 || decision.ChosenSpan.Length < 0 ||
                decision.ChosenSpan.End > (node?.Lines.Count ?? 0)) { patches = []; return false; }
            var final = node is null ? [] : node.Lines.Skip(decision.ChosenSpan.Start).Take(decision.ChosenSpan.Length).ToArray();
            // TryCreate only locates where the patch goes; the chosen text is checked separately,
            // because a slice of the node's source must map one line per entry of node.Lines.
            if (!TryCreate(target, [(decision.TargetSpan, final)], out var shaped) ||
                decision.ChosenSpan.Length > 0 &&
                (node is null || node.SourceStartLine < 1 || node.SourceEndLine - node.SourceStartLine + 1 != node.Lines.Count))
            { patches = []; return false; }
            // An empty chosen span keeps the empty replacement, so the patch deletes the target
            // lines.
            string replacement = "";
            if (decision.ChosenSpan.Length > 0)
            {
                // Line starts are computed once for each source and reused across decisions.
                if (!cache.TryGetValue(decision.NodeSource, out var starts))
                    cache[decision.NodeSource] = starts = LineStarts(decision.NodeSource.Text);
                var firstLine = node!.SourceStartLine - 1 + decision.ChosenSpan.Start;
                var endLine = firstLine + decision.ChosenSpan.Length;
                if (firstLine < 0 || endLine >= starts.Length) { patches = []; return false; }
                replacement = decision.NodeSource.Text[starts[firstLine]..starts[endLine]];
            }
            actual.Add(shaped[0] with { ReplacementText = replacement });
        }
        patches = actual;
        // No decisions means no patches and a false result.
        return actual.Count > 0;
    }

    public static bool TryCreate(
        HierarchyNode node,
        IEnumerable<(LineSpan TargetSpan, IReadOnlyList<string> FinalLines)> decisions,
        out IReadOnlyList<MergedLinePatch> patches)
    {
        ArgumentNullException.ThrowIfNull(node);
        ArgumentNullException.ThrowIfNull(decisions);
        var actual = new List<MergedLinePatch>();
        var spans = node.PhysicalLineSpans;
        int lineCount = node.Lines.Count;
        // Without explicit spans, node line i is taken to be source line SourceStartLine + i,
        // which only holds when the source range has exactly one line per entry.
        bool implicitMap = spans.Count == 0 && node.SourceStartLine >= 1 &&
                           (lineCount == 0 || node.SourceEndLine - node.SourceStartLine + 1 == lineCount);
        if (!implicitMap && (spans.Count != lineCount || spans.Any(span => !span.IsKnown)))
        { patches = []; return false; }

        PhysicalLineSpan At(int index) => implicitMap
            ? new PhysicalLineSpan(node.SourceStartLine + index, node.SourceStartLine + index)
            : spans[index];

        foreach (var decision in decisions)
        {
            var target = decision.TargetSpan;
            var finalLines = decision.FinalLines;
            if (target.Start < 0 || target.Length < 0 || target.End > lineCount)
            { patches = []; return false; }
            if (target.Length == 0)
            {
                // A zero-length span inserts before the line at Start, after the last line when
                // Start equals the count, or at the node's start line when the node has no lines.
                int insert = target.Start < lineCount ? At(target.Start).StartLine : lineCount > 0 ? At(lineCount - 1).EndLine + 1 : node.SourceStartLine;
                if (insert < 1) { patches = []; return false; }
                actual.Add(new MergedLinePatch(insert, 0, finalLines));
                continue;
            }
            var first = At(target.Start);
            var last = At(target.End - 1);
            int previousEnd = first.EndLine;
            for (int i = target.Start + 1; i < target.End; i++)
            {
                if (At(i).StartLine != previousEnd + 1) { patches = []; return false; }
                previousEnd = At(i).EndLine;
            }
            actual.Add(new MergedLinePatch(first.StartLine, last.EndLine - first.StartLine + 1, finalLines));
        }
        patches = actual;
        return actual.Count > 0;
    }
}
