using PrineVik.Core.Model;

namespace PrineVik.Core.Compare;

/// <summary>
/// Presents a selected comparison node's own recognised source through the presentation node it
/// actually compared.
/// </summary>
/// <remarks>
/// Selection may be broader than the comparison. A broad selected branch compares abstract
/// child-label nodes; apparent descendants beneath those child labels are details derived from a
/// synthesised branch body, not source owned by the child nodes. Presentation therefore projects the
/// same comparison body the viewers receive and derives identity from that exact comparison pair.
/// The source document remains the only source of text; no compare node owns independent copies of
/// source lines.
/// </remarks>
public static class SourceProjector
{
    /// <summary>
    /// One side's projected lines, and whether they are exactly the selected node's own source
    /// rather than a broader or composed body.
    /// </summary>
    private sealed record SideProjection(
        IReadOnlyList<string> Lines,
        bool IsDirect);

    /// <summary>
    /// Order is the source position used for sorting; Sequence is the collection order, which
    /// breaks ties so equal orders keep tree order.
    /// </summary>
    private sealed record OrderedFragment(
        int Order,
        int Sequence,
        IReadOnlyList<string> Lines,
        HierarchyNode Owner);

    /// <summary>
    /// Projects both already-compared occurrences of an ordinary node unambiguously.
    /// </summary>
    /// <remarks>
    /// Collapsed sections are pure child containers: no displayable node ever contains a collapsed
    /// node as an ancestor. Therefore a complete direct-slice probe tree cannot describe the comparison
    /// effective for a node whose ancestor section is collapsed. The probe mirrors the comparison's
    /// branch rule, derives identity from the projections the viewers receive, and returns no
    /// identity when those projections do not prove the comparison pair directly. Navigation bodies,
    /// if any, remain available only as a prefix of the comparison projections.
    /// </remarks>
    public static SourceProjection Project(DocumentComparison comparison, NodeComparison scope)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        ArgumentNullException.ThrowIfNull(scope);

        // Each side is projected independently; a null side yields an empty direct projection, so
        // a node present on only one side can still be correlated.
        SideProjection oldProjection = ProjectSide(comparison.Old, scope.Old, scope.Kind);
        SideProjection newProjection = ProjectSide(comparison.New, scope.New, scope.Kind);
        // Identity needs both sides direct and each projection equal line-for-line to the lines
        // the comparison actually used; any mismatch leaves the projection usable for display but
        // not for identity.
        bool byIdentity = oldProjection.IsDirect
            && newProjection.IsDirect
            && Same(oldProjection.Lines, scope.Old?.CompareLines
                ?? Array.Empty<string>())
            && Same(newProjection.Lines, scope.New?.CompareLines
                ?? Array.Empty<string>());

        return new(oldProjection.Lines, newProjection.Lines, byIdentity);
    }

    private static SideProjection ProjectSide(
        ParsedDocument document,
        HierarchyNode? selected, NodeKind comparisonKind)
    {
        if (selected is null)
            return new(Array.Empty<string>(), true);

        // A broad abstract branch (a parent of control labels, properties, events and children in any
        // kind/type combination) is compared as the complete source document. Selection only chooses
        // the side with which the viewer is aligned. Do not let broader/display body lines include or
        // label an apparent child node, even where such a child has no located source metadata.
        if (comparisonKind == NodeKind.Root)
            return new(document.Source.Lines, false);

        // Section labels and collapsed navigation jumps are projection aids, not comparison rows.
        // Therefore a collapsed node does not become an ancestor of its concrete descendants: the
        // diff engine compares those descendants against the current source. A projected label may
        // remain only when it was actually classified as part of the unchanged comparison row
        // stream (the file name label under the synthesised root), never from the collapsed flag.
        if (selected.Kind == NodeKind.KeyFeatures)
            return new(selected.Lines, true);

        // Fragments are gathered in tree order and then sorted by source position, so a node's
        // slices reappear in file order even when children were parsed out of order.
        List<OrderedFragment> fragments = new();
        int sequence = 0;
        Collect(document, selected, false, fragments, ref sequence);
        List<string> lines = new();
        lines.AddRange(fragments
            .OrderBy(fragment => fragment.Order)
            .ThenBy(fragment => fragment.Sequence)
            .SelectMany(fragment => fragment.Lines));

        // Direct only when the selected node itself owns every collected fragment; any line
        // contributed by a descendant makes the body composite and breaks identity.
        bool direct = IsDirectSourceNode(document, selected)
            && fragments.All(fragment => ReferenceEquals(fragment.Owner, selected));
        return new(lines, direct);
    }

    /// <summary>
    /// Mirrors <see cref="Compare.CompareBuilder"/> body assignment: only nodes accepted by the same
    /// meaningful-label policy own source, and accepted collapsed detail nodes consume but do not
    /// recursively expose their captured source detail.
    /// </summary>
    private static void Collect(
        ParsedDocument document, HierarchyNode node, bool ancestorOwnsSource,
        ICollection<OrderedFragment> result, ref int sequence)
    {
        // KeyFeatures nodes are handled by ProjectSide directly and contribute nothing while
        // walking a subtree.
        if (node.Kind == NodeKind.KeyFeatures)
            return;

        bool ownsSource = AddOwnFragments(
            document, node, ancestorOwnsSource, result, ref sequence);

        // A node whose captured source already covers its descendants stops the walk, otherwise
        // child lines would be emitted twice.
        if (node.SourceIncludesDescendants)
            return;

        foreach (HierarchyNode child in node.Children)
            Collect(document, child,
                ancestorOwnsSource || ownsSource, result, ref sequence);
    }

    private static bool AddOwnFragments(
        ParsedDocument document, HierarchyNode node,
        bool ancestorOwnsSource, ICollection<OrderedFragment> result, ref int sequence)
    {
        // Mirrors CompareBuilder.HasBody suppression: an AcceptedCollapsedDetail below an accepted
        // collapsed ancestor is part of the ancestor's detail body and must not be rendered a second
        // time as a child label/body.
        if (node.IsSemanticDetail && ancestorOwnsSource)
            return false;

        // Explicit fragments take precedence over every span-based rule below and can carry their
        // own order values.
        if (node.SourceFragments.Count > 0)
        {
            foreach (SourceFragment fragment in node.SourceFragments)
                result.Add(new(fragment.Order, sequence++, fragment.Lines, node));
            return true;
        }

        // Exact source sections are contiguous even though they may contain nested body/detail
        // nodes. Prefer their captured span to the node's own content lines for source opening and
        // identity; otherwise a container label and its deeper comments split the source body.
        if (node.SourceOrder != int.MaxValue && node.SourceSliceLines.Count > 0)
        {
            result.Add(new(node.SourceOrder, sequence++, node.SourceSliceLines, node));
            return true;
        }

        // Location span reconstruction is a separate stream from ordinary line fallback. Exact section
        // labels consume their whole span. Any other located order-only item may still read from its
        // span, but only when its span denotes the node's own source as well as its receiving ordering
        // bucket (IsSemanticDetail / collapsed details are handled by the branch above). Ordering-only
        // bucket headers and other ample spans remain projection labels only; otherwise they read
        // duplicate source lines before the node's actual content.
        if (document.SourceSpansAreExact && Located(node))
        {
            // A located node with no content but with children is only a header over its children;
            // reading its span would duplicate the children's lines.
            if (node.HasContent || node.Children.Count == 0)
            {
                IReadOnlyList<string> lines = Slice(
                    document, node.SourceStartLine, node.SourceEndLine);
                result.Add(new(
                    node.SourceStartLine, sequence++, lines, node));
                return true;
            }
        }

        if (node.HasContent)
        {
            // Nodes without a known start line sort after all located ones, keeping their relative
            // order through Sequence.
            int order = node.SourceStartLine > 0
                ? node.SourceStartLine
                : int.MaxValue;
            result.Add(new(order, sequence++, node.SourceSliceLines, node));
            return true;
        }

        return false;
    }

    private static bool IsDirectSourceNode(ParsedDocument document, HierarchyNode node)
    {
        // Must stay in step with the branches of AddOwnFragments: a node is direct only when one
        // of those branches would read its own source.
        return node.Kind == NodeKind.KeyFeatures
            || node.IsSemanticDetail
            || node.SourceFragments.Count > 0
            || (node.SourceOrder != int.MaxValue && node.SourceSliceLines.Count > 0)
            || (document.SourceSpansAreExact
                && Located(node)
                && node.HasContent)
            || (!document.SourceSpansAreExact
                && node.HasContent
                && node.Children.Count == 0);
    }

    /// <summary>
    /// Spans are 1-based and inclusive; a start of 0 or an end before the start means the node has
    /// no usable location.
    /// </summary>
    private static bool Located(HierarchyNode node) =>
        node.SourceStartLine >= 1 && node.SourceEndLine >= node.SourceStartLine;

    private static IReadOnlyList<string> Slice(ParsedDocument document, int startLine, int endLine)
    {
        // Converts the 1-based inclusive span to a 0-based half-open range clamped to the
        // document, so an overlong span is cut at the end of the file. Example: lines 3 to 5
        // become Skip(2).Take(3).
        int start = Math.Clamp(startLine - 1, 0, document.Source.Lines.Count);
        int end = Math.Clamp(endLine, start, document.Source.Lines.Count);
        List<string> lines = new();
        lines.AddRange(document.Source.Lines.Skip(start).Take(end - start));
        return lines;
    }

    /// <summary>
    /// Ordinal comparison, so case or culture differences count as different lines.
    /// </summary>
    private static bool Same(IReadOnlyList<string> left, IReadOnlyList<string> right) =>
        left.SequenceEqual(right, StringComparer.Ordinal);
}
