using PrineVik.Core.Compare;
using PrineVik.Core.Model;

namespace PrineVik.Core.Merge;

/// <summary>
/// Where a node that one log has and the other does not should be written into
/// the other log when applying a merge.
///
/// An inserted node is anchored against the lines of the other log: the closing
/// line of whatever precedes it there, or the opening line of whatever encloses
/// it. The order is the edited log's own, so a node before another stays before
/// it and a child's block stays inside its parent's.
///
/// Built once, over the whole tree, so that nodes inserted into the same place
/// keep their relative order.
/// </summary>
internal readonly record struct InsertionAnchor(int Line, bool AtOpener = false);

internal static class InsertionAnchors
{
    /// <summary>
    /// Anchors for the nodes that only the new log has.
    /// </summary>
    public static Dictionary<NodeComparison, InsertionAnchor> IntoNew(NodeComparison root, int newLineCount)
    {
        // The nodes are walked in the old log's order, and each new-only node is anchored against
        // lines of the new log. In the comparison the new-only node counts as missing from
        // "from"...
        return Compute(root, n => n.Old, n => n.New, newLineCount);
    }

    /// <summary>
    /// Anchors for the nodes that only the old log has.
    /// </summary>
    public static Dictionary<NodeComparison, InsertionAnchor> IntoOld(NodeComparison root, int oldLineCount)
    {
        return Compute(root, n => n.New, n => n.Old, oldLineCount);
    }

    private static Dictionary<NodeComparison, InsertionAnchor> Compute(
        NodeComparison root,
        Func<NodeComparison, HierarchyNode?> from,
        Func<NodeComparison, HierarchyNode?> into,
        int lineCount)
    {
        // Nodes with no source position are never anchored, and their positions are not used for
        // the ones that are.
        ArgumentNullException.ThrowIfNull(root);

        // Walk it in the order it occurs in the source.
        var located = root.DescendantsAndSelf()
            .Where(n => Located(from(n)))
            .OrderBy(n => from(n)!.SourceStartLine)
            .ToList();

        var anchors = new Dictionary<NodeComparison, InsertionAnchor>(ReferenceEqualityComparer.Instance);
        for (var index = 0; index < located.Count; index++)
        {
            if (Located(into(located[index])))
            {
                continue;
            }

            var node = from(located[index])!;

            // Place it after the node that came before it, or nested inside
            // the node that encloses it.
            HierarchyNode? opener = null;
            HierarchyNode? openerHere = null;
            HierarchyNode? featuringBefore = null;
            var finished = -1;
            // Of the earlier nodes, the innermost enclosing one that also exists in the other log
            // wins as opener, because later enclosers start further in. Among the non-enclosing
            // nodes, the one whose end line is latest wins, and a tie goes to the later node.
            for (var i = 0; i < index; i++)
            {
                var before = from(located[i])!;
                if (Encloses(before, node))
                {
                    var counterpart = into(located[i]);
                    if (Located(counterpart))
                    {
                        opener = before;
                        openerHere = counterpart;
                    }
                }
                else
                {
                    var placed = into(located[i]);
                    if (Located(placed) && before.SourceEndLine >= finished)
                    {
                        featuringBefore = placed;
                        finished = before.SourceEndLine;
                    }
                }
            }

            // The node is anchored at its parent's opener only when no sibling ends after the
            // parent opens. Otherwise it goes after that preceding sibling.
            if (opener is not null && openerHere is not null && finished < opener.SourceStartLine)
            {
                anchors[located[index]] = new(
                    openerHere.SourceStartLine,
                    AtOpener: opener.SourceStartLine == node.SourceStartLine);
            }
            else if (featuringBefore is not null)
            {
                anchors[located[index]] = new(featuringBefore.SourceEndLine);
            }
            else
            {
                // Otherwise just before the next node that the other log
                // already has, or at its end.
                var fallback = -1;
                for (var i = index + 1; i < located.Count && fallback < 0; i++)
                {
                    var later = into(located[i]);
                    if (later is not null && Located(later))
                    {
                        // The anchor is the line before the next located node. For example, a next
                        // node starting at line 40 gives an anchor of 39. If there is no such
                        // node, the anchor is lineCount, the end of the log.
                        fallback = later.SourceStartLine - 1;
                    }
                }
                anchors[located[index]] = new(fallback < 0 ? lineCount : fallback);
            }
        }

        return anchors;
    }

    private static bool Encloses(HierarchyNode outer, HierarchyNode inner)
    {
        // An equal span is not enclosure.
        return outer.SourceStartLine <= inner.SourceStartLine
            && outer.SourceEndLine >= inner.SourceEndLine
            && (outer.SourceStartLine < inner.SourceStartLine || outer.SourceEndLine > inner.SourceEndLine);
    }

    private static bool Located(HierarchyNode? node)
    {
        // Lines are numbered from 1, so a start line below 1 means the node has no position.
        return node is not null && node.SourceStartLine >= 1;
    }
}

internal sealed class OperationCounter
{
    private long _last;

    public long Next()
    {
        return ++_last;
    }
}
