#nullable enable
using System.Text;
using System.Xml;
using System.Xml.Linq;
using PrineVik.Core.Diff;
using PrineVik.Core.Text;

namespace PrineVik.Core.Model;

/// <summary>
/// Writes a merged 3-way alignment back as modified source text.
///
/// The alignment is the proposal; the original text is the authority.
/// Everything the alignment did not change is copied straight from the
/// original file. Each span the alignment changes is replaced by the lines
/// of the fragments that contributed to it, recomposed in place wherever
/// their original text can still be found, and otherwise ordered by where
/// their lines stand in the original.
/// </summary>
public static class MergedSourceWriter
{
    public static string Write(
        SourceText source, IReadOnlyList<MergedFragment> fragments)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(fragments);

        var lines = Lines.Of(source.Text);
        // Regions are built once and then filled in below; Claimed must see their final extents,
        // which is why it runs after Regions has absorbed every fragment.
        var regions = Regions(fragments, lines.Count);
        var claimed = Claimed(regions, lines.Count);

        // Fragments the alignment inserted. A changed region may place some
        // of them itself; those are not written again.
        bool Inserted(MergedFragment f) =>
            f.Kind == MergedFragmentKind.Inserted && f.Lines.Count > 0;
        var insertions = fragments
            .Where(Inserted)
            .ToList();

        // A changed region whose contributors decompose into contiguous
        // runs of their own parse is re-printed in place, member by member;
        // the insertions that mark the join between two members leave with
        // the members they separate. A region that cannot be so decomposed
        // is recomposed from where its contributors' lines stand in the
        // original.
        var consumed = new HashSet<MergedFragment>(ReferenceEqualityComparer.Instance);
        // Composing changed regions first fills the consumed set, and the Insertions call below
        // relies on it to skip fragments a region already placed.
        foreach (var region in regions.Where(r => r.Changed))
            region.Compose(lines, insertions, consumed);

        var edits = regions
            .Where(r => r.Changed)
            .Select(r => Replacement(r, lines, claimed, source.NewLine))
            .ToList();
        // Patch edits are added after the region replacements; any that overlap a changed region
        // are already filtered out in PatchEdits.
        edits.AddRange(PatchEdits(fragments, lines, regions, source.NewLine));
        edits.AddRange(Insertions(fragments.Where(f => !consumed.Contains(f)).ToList(), lines, regions, source.NewLine));

        // Edits are applied in start order; at equal starts the narrower one goes first, so a
        // zero-width insertion at a position lands before a replacement that begins there.
        edits = edits.OrderBy(e => e.Start).ThenBy(e => e.End).ToList();

        var output = new StringBuilder(source.Text.Length + 64);
        var cursor = 0;
        foreach (var edit in edits)
        {
            // An edit that begins inside text an earlier edit already replaced is dropped, so
            // regions, patches and insertions that overlap never write the same characters twice;
            // the earliest-starting edit wins.
            if (edit.Start < cursor)
                continue;

            output.Append(source.Text, cursor, edit.Start - cursor);
            // Only patch edits that append after an unterminated final line set NeedsLineBoundary;
            // without the extra line break their text would be glued onto the last line.
            var separateLine = edit.NeedsLineBoundary
                && edit.Text.Length > 0
                && output.Length > 0
                && output[^1] is not ('\n' or '\r');
            if (separateLine)
                output.Append(source.NewLine);
            output.Append(edit.Text);
            cursor = edit.End;
        }

        // The tail after the last edit is copied verbatim, so a document with no edits comes back
        // unchanged.
        output.Append(source.Text, cursor, source.Text.Length - cursor);
        return output.ToString();
    }

    /// <summary>
    /// Writes merged XML as modified source text. Elements whose attributes,
    /// text, and children already match their original representation keep
    /// their original opening and closing spans; changed content is edited
    /// within that element's own body and line join.
    /// </summary>
    internal static string WriteXml(
        ParsedDocument original, HierarchyNode merged,
        params ParsedDocument[] alternatives)
    {
        // Keys are matched case-insensitively here and in SameXmlTree, so two nodes whose keys
        // differ only in case collide; ToDictionary throws on such a duplicate.
        var nodes = original.AllNodes().ToDictionary(
            n => n.Key, StringComparer.OrdinalIgnoreCase);
        var otherNodes = alternatives.Select(document =>
            document.AllNodes().ToDictionary(
                n => n.Key, StringComparer.OrdinalIgnoreCase))
            .ToArray();
        // The root is written with no inherited context, so its in-scope namespaces come only from
        // what it declares itself.
        return Write(merged, null);

        string Serialize(
            HierarchyNode node, IReadOnlyDictionary<string, string>? context) =>
            DocumentWriter.WriteXml(node, child => Write(child, ReadNamespaces(node, context)));

        (HierarchyNode Node, XmlSourceSpan Span, string Source)? FindAlternative(
            HierarchyNode node,
            IReadOnlyDictionary<string, string>? context,
            Func<HierarchyNode, bool> matches)
        {
            // Only elements carry their own span and namespace scope; any other node kind never
            // borrows text from an alternative.
            if (node.Kind != NodeKind.Element)
                return null;
            for (var index = 0; index < alternatives.Length; index++)
            {
                if (!otherNodes[index].TryGetValue(node.Key, out var candidate))
                    continue;
                if (candidate.XmlSpan is not { } candidateSpan || !matches(candidate))
                    continue;
                // Prefixes the candidate declares on itself travel with its copied text, so only
                // the prefixes it inherits must agree with the context here.
                var declared = new HashSet<string>(
                    candidateSpan.Namespaces.Keys.Except(
                        candidateSpan.InheritedNamespaces.Keys));
                // The candidate's source text is reused verbatim only when every prefix it relies
                // on from outside resolves to the same URI here as in the alternative; an unbound
                // prefix counts as the empty string on both sides. Otherwise the copied text could
                // pick up a different namespace.
                if (candidateSpan.InheritedNamespaces.Keys.Union(context?.Keys ?? [])
                    .Where(prefix => !declared.Contains(prefix))
                    .All(prefix =>
                        (context?.GetValueOrDefault(prefix) ?? string.Empty)
                        == candidateSpan.InheritedNamespaces
                            .GetValueOrDefault(prefix, string.Empty)))
                {
                    return (candidate, candidateSpan, alternatives[index].Source.Text);
                }
            }
            return null;
        }

        string Fallback(
            HierarchyNode node, IReadOnlyDictionary<string, string>? context)
        {
            if (FindAlternative(node, context, candidate =>
                SameXmlTree(candidate, node)) is { } exact)
            {
                // An alternative holding exactly this subtree supplies its original formatting,
                // kept byte for byte.
                return exact.Source[exact.Span.Start..exact.Span.End];
            }
            // Serialize passes the namespaces in scope inside this node down to every child, so
            // nested elements resolve their prefixes against it.
            return Serialize(node, context);
        }

        string Write(HierarchyNode node, IReadOnlyDictionary<string, string>? context)
        {
            // An element with no lines has been removed by the merge and writes nothing; callers
            // use the empty result as the signal to drop its line.
            if (node.Kind == NodeKind.Element && node.Lines.Count == 0)
                return string.Empty;
            if (!nodes.TryGetValue(node.Key, out var before)
                || before.XmlSpan is not { } span)
            {
                return Fallback(node, context);
            }

            // Only the node's own lines are compared here; changes in its children are handled by
            // the recursive writes below.
            var changed = !node.Lines.SequenceEqual(
                before.Lines, StringComparer.Ordinal);
            // In-place editing needs separate opening and closing lines. A changed non-element, a
            // one-line element or a self-closing tag has no such body, and a self-closing tag that
            // gained children cannot hold them, so each is written afresh.
            if ((changed
                && (node.Kind != NodeKind.Element
                    || before.Lines.Count == 1 || node.Lines.Count == 1
                    || span.SelfClosing))
                || (span.SelfClosing && node.Children.Any(c => c.Lines.Count > 0)))
            {
                return Fallback(node, context);
            }
            // A changed opening tag is taken from an alternative whose first line matches, so that
            // alternative's attribute layout is kept. The slice runs through the closing '>'
            // (OpeningEnd is inclusive).
            string? borrowedOpening = changed
                && node.Lines[0] != before.Lines[0]
                    ? FindAlternative(node, context, candidate =>
                        candidate.Lines[0] == node.Lines[0]) is
                        { Span: { } attributeSpan, Source: var source }
                        ? source[attributeSpan.Start..(attributeSpan.OpeningEnd + 1)]
                        : null
                    : null;

            var openingEnd = span.OpeningEnd;
            var originalOwnContent = span.OwnContent.ToArray();
            var ownEdits = changed
                ? XmlOwnEdits(
                    before, node, span, borrowedOpening,
                    otherNodes.Select(other => other.GetValueOrDefault(node.Key)).OfType<HierarchyNode>(),
                    out originalOwnContent)
                : [];
            // When the opening tag changed, its declarations may have changed too, so the scope is
            // read again from the merged line rather than from the original span.
            var localContext = changed && node.Lines[0] != before.Lines[0]
                ? ReadNamespaces(node, context)
                : span.Namespaces;
            // When the original opening tag stays, bindings it inherited that the new context no
            // longer supplies are redeclared on it, so the copied prefixes still resolve.
            if (node.Kind == NodeKind.Element && context is not null && (!changed || node.Lines[0] == before.Lines[0]))
            {
                var declarations = string.Concat(span.InheritedNamespaces
                    .Where(binding => context.GetValueOrDefault(
                        binding.Key, string.Empty) != binding.Value)
                    .Select(binding =>
                        " " + new XAttribute(
                            binding.Key.Length == 0 ? XName.Get("xmlns")
                                : XNamespace.Xmlns + binding.Key,
                            binding.Value)));
                if (declarations.Length > 0)
                {
                    // In a self-closing tag the declarations must go before the '/' and any
                    // whitespace ahead of it. Because the position only moves backward, this
                    // assumes the tag holds non-whitespace before the '/'.
                    var insertion = openingEnd;
                    if (span.SelfClosing)
                    {
                        insertion--;
                        while (char.IsWhiteSpace(original.Source.Text[insertion]))
                            insertion--;
                    }
                    ownEdits.Add(new(insertion, insertion, declarations, 0, false));
                }
            }
            // keptKeys records the original children that still produce output; anchors for new
            // children only count these as fixed points.
            var keptKeys = new HashSet<string>(StringComparer.Ordinal);

            // Each original child is rewritten in place from its merged
            // counterpart; one the merge dropped takes its own line with it.
            foreach (var child in before.Children)
            {
                if (child.XmlSpan is not { } childSpan)
                    continue;

                var after = node.Children.FirstOrDefault(c => c.Key == child.Key);
                var written = after is null ? string.Empty : Write(after, localContext);
                if (written.Length > 0)
                    keptKeys.Add(child.Key);
                // A dropped child that occupied a whole line removes that line, indentation and
                // terminator included, so no blank line is left behind.
                if (written.Length == 0
                    && OwnLine(original.Source.Text, childSpan.Start, childSpan.End) is (var lineStart, var lineEnd))
                {
                    ownEdits.Add(new(lineStart, lineEnd, string.Empty, 0, false));
                    continue;
                }
                // A dropped child that shares its line with other text removes only its own span.
                ownEdits.Add(new(childSpan.Start, childSpan.End, written, 0, false));
            }

            // An addition carries no span at all; it is anchored beside the
            // original children that surround it.
            for (int afterIndex = 0; afterIndex < node.Children.Count; afterIndex++)
            {
                var child = node.Children[afterIndex];
                // Children already present in the original were rewritten in the loop above.
                if (before.Children.Any(c => c.Key == child.Key))
                    continue;

                var written = Write(child, localContext);
                if (written.Length == 0)
                    continue;
                // By default an added child goes just before the parent's closing tag.
                var anchor = span.ContentEnd;
                var anchoredOrder = 0;
                var left = node.Children;
                HierarchyNode? matchingLeftParent = null;
                XmlSourceSpan? matchingLeftSpan = null;
                string? matchingLeftText = null;
                var position = afterIndex;
                for (int alternativeIndex = 0;
                    alternativeIndex < otherNodes.Length;
                    alternativeIndex++)
                {
                    var other = otherNodes[alternativeIndex];
                    // The first alternative holding an identical copy of the child supplies its
                    // sibling order and its text layout.
                    if (other.TryGetValue(node.Key, out var leftParent)
                        && other.TryGetValue(child.Key, out var leftChild)
                        && leftChild.Lines.SequenceEqual(child.Lines, StringComparer.Ordinal))
                    {
                        // Children without a span sort last, so a position taken from the
                        // alternative follows its source order.
                        left = leftParent.Children.OrderBy(c =>
                            c.XmlSpan?.Start ?? int.MaxValue).ToList();
                        position = left.ToList().FindIndex(c => c.Key == child.Key);
                        // anchoredOrder breaks ties between additions that share an anchor, using
                        // their order in the alternative's text.
                        anchoredOrder = leftChild.XmlSpan?.Start ?? 0;
                        matchingLeftParent = leftParent;
                        matchingLeftSpan = leftChild.XmlSpan;
                        matchingLeftText = alternatives[alternativeIndex].Source.Text;
                        break;
                    }
                }

                // The original document remains authoritative: the added
                // child goes before the nearest following child present in
                // it, failing that after the nearest preceding one.
                if (left.Skip(position + 1).Select(c => before.Children.FirstOrDefault(b => b.Key == c.Key))
                    .FirstOrDefault(c => c?.XmlSpan is not null)?.XmlSpan is { } next)
                {
                    anchor = next.Start;
                }
                else if (left.Take(position).Reverse().Select(c => before.Children.FirstOrDefault(b => b.Key == c.Key))
                    .FirstOrDefault(c => c?.XmlSpan is not null)?.XmlSpan is { } previous)
                {
                    anchor = previous.End;
                }

                // This query runs lazily, so it reflects keptKeys as filled by the loop over
                // original children above.
                var preservedOwnContents = before.Children.Where(c => keptKeys.Contains(c.Key));
                // ownStart and ownEnd bound the stretch between the preserved children around the
                // anchor. Own-content matches can move the anchor only inside it.
                var ownStart = preservedOwnContents
                    .Where(c => c.XmlSpan is { } span && span.End <= anchor)
                    .Select(c => c.XmlSpan!.End)
                    .DefaultIfEmpty(span.OpeningEnd + 1)
                    .Max();
                var ownEnd = preservedOwnContents
                    .Where(c => c.XmlSpan is { } span && span.Start >= anchor)
                    .Select(c => c.XmlSpan!.Start)
                    .DefaultIfEmpty(span.ContentEnd)
                    .Min();

                // Own content the alternative shares with the merge keeps the
                // added child on the same side of it, as long as the anchor
                // stays between the preserved children around it.
                if (matchingLeftParent?.XmlSpan is { } parentSpan
                    && matchingLeftSpan is { } matchedSpan)
                {
                    // Each pair links a content line of the alternative's parent with the
                    // projected position of the same line in the merged parent; positions past
                    // either array are skipped.
                    foreach (var (beforeLine, projectedLine) in XmlOwnContentMatches(matchingLeftParent, node))
                    {
                        if (beforeLine >= parentSpan.OwnContent.Count
                            || projectedLine >= originalOwnContent.Length)
                        {
                            continue;
                        }
                        var (rightStart, rightEnd) = parentSpan.OwnContent[beforeLine];
                        var (leftStart, leftEnd) = originalOwnContent[projectedLine];
                        if (rightEnd <= matchedSpan.Start
                            && leftEnd >= ownStart
                            && leftEnd <= ownEnd)
                        {
                            anchor = Math.Max(anchor, leftEnd);
                        }
                        else if (rightStart >= matchedSpan.End
                            && leftStart >= ownStart
                            && leftStart <= ownEnd)
                        {
                            anchor = Math.Min(anchor, leftStart);
                        }
                    }
                }

                // A child that stands on its own line in the alternative is
                // written on its own line here too, with that line's
                // indentation.
                if (matchingLeftText is not null && matchingLeftSpan is { } matchedBlock)
                {
                    var blockSpan = matchedBlock;
                    // Only the leading indentation of the alternative's line is reused, from line
                    // start to the child's start. The original's newline ends the new line.
                    if (OwnLine(matchingLeftText, blockSpan.Start, blockSpan.End) is (var blockStart, _))
                    {
                        var blockText = matchingLeftText[blockStart..blockSpan.Start]
                            + written + original.Source.NewLine;
                        // An anchor at a line start takes the new line there. Failing that, one at
                        // a line end goes after the terminator. Otherwise the child is spliced
                        // inline without a line of its own.
                        if (LineStart(original.Source.Text, anchor) is { } anchorStart)
                            ownEdits.Add(new(anchorStart, anchorStart, blockText, anchoredOrder, false));
                        else if (LineEnd(original.Source.Text, anchor) is { } anchorEnd)
                            ownEdits.Add(new(anchorEnd, anchorEnd, blockText, anchoredOrder, false));
                        else
                            ownEdits.Add(new(anchor, anchor, written, anchoredOrder, false));
                        continue;
                    }
                }
                ownEdits.Add(new(anchor, anchor, written, anchoredOrder, false));
            }

            var run = new StringBuilder();
            var cursor = span.Start;
            // Edits are sorted by start, end and then source order, so insertions at one anchor
            // keep their alternative's order.
            foreach (var edit in ownEdits.OrderBy(e => e.Start).ThenBy(e => e.End).ThenBy(e => e.SourceOrder))
            {
                // An edit that starts inside text already replaced has its text appended at the
                // cursor instead of being dropped, so no merged content is lost.
                var safeStart = Math.Max(edit.Start, cursor);
                run.Append(original.Source.Text, cursor, safeStart - cursor)
                    .Append(edit.Text);
                cursor = Math.Max(cursor, edit.End);
            }
            // Everything after the last edit, through the end of the element's span, is copied
            // from the original.
            run.Append(original.Source.Text, cursor, span.End - cursor);
            return run.ToString();
        }
    }

    /// <summary>
    /// The namespace bindings in scope inside a node: the inherited context
    /// together with whatever the element itself declares.
    /// </summary>
    internal static Dictionary<string, string> ReadNamespaces(
        HierarchyNode node, IReadOnlyDictionary<string, string>? context)
    {
        var bindings = context is null
            ? new Dictionary<string, string>(StringComparer.Ordinal)
            : new Dictionary<string, string>(context, StringComparer.Ordinal);
        if (node.Kind != NodeKind.Element)
            return bindings;
        try
        {
            // Only the element's opening tag is parsed, with its children written as empty text,
            // to read the xmlns attributes it declares. A default declaration is stored under the
            // empty prefix.
            var element = XElement.Parse(DocumentWriter.WriteXml(node, _ => string.Empty));
            foreach (var attribute in element.Attributes()
                .Where(a => a.IsNamespaceDeclaration))
            {
                bindings[attribute.Name.LocalName == "xmlns"
                    ? string.Empty : attribute.Name.LocalName] = attribute.Value;
            }
        }
        catch (XmlException)
        {
            // Output that does not parse declares nothing; the inherited
            // bindings stand.
        }
        return bindings;
    }

    private static bool SameXmlTree(HierarchyNode left, HierarchyNode right)
    {
        // An element without lines counts as absent on either side.
        static IEnumerable<HierarchyNode> Present(HierarchyNode node) =>
            node.Children.Where(child =>
                child.Kind != NodeKind.Element || child.Lines.Count > 0);

        if (!left.Lines.SequenceEqual(right.Lines, StringComparer.Ordinal))
            return false;
        var leftChildren = Present(left).ToArray();
        var rightChildren = Present(right).ToArray();
        return leftChildren.Length == rightChildren.Length
            && leftChildren.Zip(rightChildren).All(pair =>
                string.Equals(pair.First.Key, pair.Second.Key, StringComparison.OrdinalIgnoreCase)
                && SameXmlTree(pair.First, pair.Second));
    }

    /// <summary>
    /// Returns the span from the line start through the line terminator, or null when other
    /// non-blank text shares the line on either side.
    /// </summary>
    private static (int Start, int End)? OwnLine(string text, int start, int end)
    {
        if (LineStart(text, start) is not { } lineStart
            || LineEnd(text, end) is not { } lineEnd)
        {
            return null;
        }
        return (lineStart, lineEnd);
    }

    private static int? LineStart(string text, int position)
    {
        // Only tabs and spaces may sit between the line start and the position.
        while (position > 0 && text[position - 1] is '\t' or ' ')
            position--;
        // Returns null when text other than tabs and spaces stands before the position on its
        // line.
        return position == 0 || text[position - 1] is '\n' or '\r' ? position : null;
    }

    private static int? LineEnd(string text, int position)
    {
        var at = position;
        while (at < text.Length && text[at] is '\t' or ' ')
            at++;
        if (at < text.Length && text[at] == '\r')
            at++;
        if (at < text.Length && text[at] == '\n')
            at++;
        // Succeeds only when a line break ends the run of tabs and spaces; the end of the text
        // without a terminator yields null.
        return at > position && text[at - 1] is '\n' or '\r'
            ? at
            : null;
    }

    private static IEnumerable<(int Left, int Right)> XmlOwnContentMatches(
        HierarchyNode before, HierarchyNode after)
    {
        var ids = new Dictionary<string, int>(StringComparer.Ordinal);
        // Lines are interned to integer ids so the diff compares them by exact ordinal text.
        int Id(string line)
        {
            if (!ids.TryGetValue(line, out var id))
                ids[line] = id = ids.Count;
            return id;
        }
        // The first and last lines, the opening and closing tags, are left out so only body lines
        // are matched. Indexes therefore count from the first content line.
        var oldContent = before.Lines.Skip(1).SkipLast(1).Select(Id).ToArray();
        var newContent = after.Lines.Skip(1).SkipLast(1).Select(Id).ToArray();
        // The diff is limited to 1200, a cost bound passed to MyersDiff.
        foreach (var block in MyersDiff.Compute(oldContent, newContent, 1200))
        {
            if (!block.Equal)
                continue;
            for (int index = 0; index < block.OldLength; index++)
                yield return (block.OldStart + index, block.NewStart + index);
        }
    }

    /// <summary>
    /// The edits to an element's own lines - its opening and closing tags
    /// and the content lines between them - that turn the original element
    /// into the merged one.
    /// </summary>
    private static List<Edit> XmlOwnEdits(
        HierarchyNode before, HierarchyNode node, XmlSourceSpan span,
        string? opening, IEnumerable<HierarchyNode> alternatives, out (int Start, int End)[] ownAnchors)
    {
        // Reads the name between '<' and the first whitespace or '>'. Returns empty for a line
        // that is not a tag or has no name.
        string TagName(string open)
        {
            var name = open.IndexOfAny([' ', '\t', '\r', '\n', '>']);
            return open.StartsWith('<') && name > 1
                ? open[1..name]
                : string.Empty;
        }

        var edits = new List<Edit>();
        if (node.Lines[0] != before.Lines[0])
        {
            edits.Add(new(
                span.Start, span.OpeningEnd + 1,
                opening ?? node.Lines[0], 0, false));
        }
        // The closing tag is rebuilt from the merged opening tag's name, so a renamed element
        // stays well formed even when its closing line looks unchanged.
        var oldName = TagName(node.Lines[0]);
        var renamedClose = node.Lines[^1] != before.Lines[^1]
            || oldName != TagName(before.Lines[0]);
        if (renamedClose)
        {
            edits.Add(new(
                span.ContentEnd, span.End,
                oldName.Length > 0 ? $"</{oldName}>" : node.Lines[^1]));
        }

        var ids = new Dictionary<string, int>(StringComparer.Ordinal);
        int Id(string line)
        {
            if (!ids.TryGetValue(line, out var id))
                ids[line] = id = ids.Count;
            return id;
        }
        var oldContent = before.Lines.Skip(1).SkipLast(1).Select(Id).ToArray();
        var newContent = node.Lines.Skip(1).SkipLast(1).Select(Id).ToArray();
        // ownAnchors maps each merged content line to its source range in the original. Equal
        // blocks take their original position, and changed lines get the position chosen for them
        // below.
        ownAnchors = new (int, int)[newContent.Length];
        var blocks = MyersDiff.Compute(oldContent, newContent, 1200);
        foreach (var block in blocks.Where(block => block.Equal))
        {
            for (int index = 0; index < block.OldLength; index++)
                ownAnchors[block.NewStart + index] =
                    span.OwnContent[block.OldStart + index];
        }

        // For each changed block, look for an alternative whose diff against the original changed
        // the same old lines to the same new ones. That alternative's layout then says where the
        // new lines belong.
        foreach (var block in blocks.Where(block => !block.Equal))
        {
            HierarchyNode? matchingParent = null;
            var matchedOldStart = 0;
            foreach (var other in alternatives.Where(
                a => a.Lines.Count > 1 && a.XmlSpan is not null))
            {
                var otherContent = other.Lines.Skip(1).SkipLast(1).Select(Id).ToArray();
                if (MyersDiff.Compute(oldContent, otherContent, 1200)
                    .Where(candidate => !candidate.Equal
                        && candidate.OldStart == block.OldStart
                        && candidate.OldLength == block.OldLength
                        && otherContent.Skip(candidate.NewStart)
                            .Take(candidate.NewLength)
                            .SequenceEqual(
                                newContent.Skip(block.NewStart).Take(block.NewLength)))
                    .Select(candidate => (DiffBlock?)candidate)
                    .FirstOrDefault() is { } matchingBlock)
                {
                    matchingParent = other;
                    matchedOldStart = matchingBlock.NewStart;
                    break;
                }
            }
            for (int change = 0;
                change < Math.Max(block.OldLength, block.NewLength);
                change++)
            {
                // Lines beyond the old block are positioned at the block's end. Past the last
                // original content line, that is the start of the closing tag.
                var position = block.OldStart + Math.Min(change, block.OldLength);
                var start = position < span.OwnContent.Count
                    ? span.OwnContent[position].Start : span.ContentEnd;
                var end = change < block.OldLength
                    ? span.OwnContent[position].End : start;
                // Old lines with no new counterpart are deleted.
                if (change >= block.NewLength)
                {
                    edits.Add(new(start, end, string.Empty, 0, false));
                    continue;
                }

                // When another projection owns matching original content in the
                // same old block, the deleted old line alone is ambiguous. Anchor
                // the projected line where the other source has that same child.
                var anchor = start;
                var anchorOrder = 0;
                if (matchingParent?.XmlSpan is { } otherParent
                    && matchedOldStart + change < otherParent.OwnContent.Count)
                {
                    var otherSpan = otherParent.OwnContent[matchedOldStart + change];
                    anchorOrder = otherSpan.Start;
                    foreach (var child in matchingParent.Children)
                    {
                        if (child.XmlSpan is not { } childSpan)
                            continue;
                        if (before.Children.FirstOrDefault(c => c.Key == child.Key)?.XmlSpan is not { } origin)
                            continue;
                        // The line moves after every original child the alternative keeps before
                        // it, and before every one it keeps after it.
                        if (childSpan.End <= otherSpan.Start)
                            anchor = Math.Max(anchor, origin.End);
                        else if (childSpan.Start >= otherSpan.Start)
                            anchor = Math.Min(anchor, origin.Start);
                    }
                }
                ownAnchors[block.NewStart + change] =
                    (anchor, anchor == start
                        ? end : anchor);
                // A line that stays at its own position replaces the old one;
                // one moved to another anchor leaves its old position empty.
                var ownText = node.Lines[block.NewStart + change + 1];
                // A line left at its own position replaces the old line in one edit, so the
                // original's indentation and terminator stay.
                if (anchor == start)
                    edits.Add(new(start, end, ownText, anchorOrder, false));
                else
                {
                    if (end > start)
                        edits.Add(new(start, end, string.Empty, 0, false));
                    edits.Add(new(anchor, anchor, ownText, anchorOrder, false));
                }
            }
        }
        return edits;
    }

    /// <summary>
    /// Partitions the changed lines into non-overlapping regions, each wide
    /// enough that the contributors it replaces share their context, then
    /// records what each contributor occupied inside it.
    /// </summary>
    private static List<Region> Regions(
        IReadOnlyList<MergedFragment> fragments, int lineCount)
    {
        // Only fragments from the original claim lines; inserted fragments have no original
        // position and are placed by Insertions.
        bool Claims(MergedFragment f) => f.Kind == MergedFragmentKind.Located;

        var changed = new List<(MergedFragment Fragment, int Start, int End)>();
        for (var index = 0; index < fragments.Count; index++)
        {
            var fragment = fragments[index];
            // Unchanged fragments with lines still join regions as members, so a changed neighbour
            // can be located against them.
            if (!Claims(fragment) || (!fragment.Changed && fragment.Lines.Count == 0))
                continue;
            // A fragment starting outside the text is ignored. An end past the text is clamped to
            // the last line, and an end before the start is raised to the start.
            if (fragment.StartLine < 1 || fragment.StartLine > lineCount)
                continue;

            var end = Math.Clamp(fragment.EndLine, fragment.StartLine, lineCount);
            changed.Add((fragment, fragment.StartLine, end));
        }

        var regions = new List<Region>();
        foreach (var (fragment, start, end) in changed.OrderBy(f => f.Start))
        {
            // Two regions must never overlap - each edit's text reads the
            // positions its region claimed. So a fragment that starts on or
            // before the last line of the previous region joins it.
            if (regions.Count == 0 || start > regions[^1].End)
                regions.Add(new(start, end));

            // The region's end grows to the furthest end any absorbed fragment reaches.
            regions[^1].Absorb(fragment, end);
        }
        return regions;
    }

    /// <summary>
    /// Marks every line a region spans.
    /// </summary>
    private static bool[] Claimed(List<Region> regions, int lineCount)
    {
        var claimed = new bool[lineCount];
        foreach (var region in regions)
            for (var line = region.Start; line <= region.End; line++)
                claimed[line - 1] = true;
        return claimed;
    }

    /// <summary>
    /// Replaces a whole region - every line it spans, blank ones included.
    /// </summary>
    private static Edit Replacement(
        Region region, Lines lines, bool[] claimed, string newLine)
    {
        // lines.Start is 0-based while region lines are 1-based.
        var start = lines.Start[region.Start - 1];

        // A region that composes to nothing leaves nothing to replace it
        // with. It takes the blank line after it along when no region
        // claims that line, so no stray blank line stays behind.
        var composed = region.Composed;

        if (composed.Count == 0)
        {
            var last = region.End;
            // claimed is indexed from 0, so claimed[last] and IsBlank[last] refer to the 1-based
            // line after the region.
            if (last < lines.Count
                && !claimed[last]
                && lines.IsBlank[last])
            {
                last++;
            }
            return new Edit(start, lines.End[last - 1], string.Empty);
        }

        var end = lines.End[region.End - 1];
        var builder = new StringBuilder();
        for (var index = 0; index < composed.Count; index++)
        {
            builder.Append(composed[index]);
            if (index < composed.Count - 1)
                builder.Append(newLine);
        }
        // The region's last original terminator ends the replacement. A region ending on an
        // unterminated final line therefore stays unterminated.
        builder.Append(lines.Terminator(region.End - 1));

        return new Edit(start, end, builder.ToString());
    }

    /// <summary>
    /// The edits for the line patches of the fragments: each replaces,
    /// inserts or removes lines of the original in place, outside the
    /// changed regions.
    /// </summary>
    private static List<Edit> PatchEdits(
        IReadOnlyList<MergedFragment> fragments,
        Lines lines,
        List<Region> regions,
        string newLine)
    {
        var edits = new List<Edit>();
        foreach (var patch in fragments
            .SelectMany(fragment => fragment.Patches)
            .OrderBy(patch => patch.StartLine))
        {
            var lastLine = patch.StartLine + patch.LineCount - 1;
            // A patch replaces text at existing positions. It must never
            // reach a changed region: that region's replacement already
            // writes those lines.
            if (patch.LineCount == 0
                ? regions.Exists(region => region.Changed
                    && region.Covers(patch.StartLine))
                : regions.Exists(region => region.Changed
                    && patch.StartLine <= region.End && lastLine >= region.Start))
            {
                continue;
            }

            // A patch starting past the last line writes at the end of the text.
            var start = patch.StartLine <= lines.Count
                ? lines.Start[patch.StartLine - 1]
                : lines.Text.Length;
            if (patch.ReplacementText is { } replacement)
            {
                // A replacement of no lines inserts at the target instead of
                // replacing anything there.
                var end = patch.LineCount == 0 ? start : lines.End[lastLine - 1];
                var appendAfterUnterminatedFinalLine =
                    patch.LineCount == 0 && patch.StartLine == lines.Count + 1
                    && lines.Count > 0;
                edits.Add(new Edit(
                    start, end, replacement, 0, appendAfterUnterminatedFinalLine));
                continue;
            }
            if (patch.LineCount == 0)
            {
                if (patch.Lines.Count > 0)
                {
                    var insertion = new StringBuilder();
                    foreach (var line in patch.Lines)
                        insertion.Append(line).Append(newLine);
                    // A final line without its terminator receives a line
                    // break before the new content.
                    var appendAfterUnterminatedFinalLine =
                        patch.StartLine == lines.Count + 1 && lines.Count > 0;
                    edits.Add(new Edit(
                        start, start, insertion.ToString(), 0,
                        appendAfterUnterminatedFinalLine));
                }
                continue;
            }

            var lastEnd = lines.End[lastLine - 1];
            if (patch.Lines.Count == 0)
            {
                edits.Add(new Edit(
                    start, lastEnd, string.Empty));
                continue;
            }
            var text = new StringBuilder();
            for (var index = 0; index < patch.Lines.Count; index++)
            {
                text.Append(patch.Lines[index]);
                if (index < patch.Lines.Count - 1)
                    text.Append(newLine);
            }
            // The replaced run keeps the last original line's terminator; lines inside it are
            // joined with the document's newline.
            text.Append(lines.Terminator(lastLine - 1));
            edits.Add(new Edit(start, lastEnd, text.ToString()));
        }
        return edits;
    }

    /// <summary>
    /// Re-prints a changed region from the original text, editing only what
    /// its changed members changed. Each member's original lines are located
    /// in the region's text; the lines that differ from the member's own are
    /// replaced, removed or inserted right there, and the insertions that
    /// fall between the region's lines are written at the end of the line
    /// they follow. Where a member cannot be located, or two edits would
    /// overlap, nothing is composed and null is returned.
    /// </summary>
    private static List<string>? ComposeInPlace(
        Region region, Lines lines, IReadOnlyList<MergedFragment> insertions,
        ISet<MergedFragment> consumed)
    {
        // With a single member there is nothing to recompose beside other members, so the
        // contributor fallback handles it.
        if (region.Members.Count < 2)
            return null;

        // The region's lines are joined with '\n' whatever their original terminators. original[i]
        // is where line i starts in that joined text, and the result is split on '\n' again.
        var original = new int[region.End - region.Start + 1];
        var text = new StringBuilder();
        for (var index = 0; index < original.Length; index++)
        {
            var at = region.Start - 1 + index;
            if (index > 0)
                text.Append('\n');
            original[index] = text.Length;
            text.Append(
                lines.Text, lines.Start[at],
                lines.ContentEnd[at] - lines.Start[at]);
        }
        var source = text.ToString();

        var edits = new List<Edit>();

        foreach (var member in region.Members.Where(m => m.Changed))
        {
            // Without its original text, or with patches of its own, a
            // member cannot be located in the region: fail closed.
            if (member.Original is not { } deleted)
                return null;
            if (member.Patches.Count > 0)
                return null;
            // Each member is searched from its own starting line onward, so equal text in an
            // earlier member is not matched.
            var position = original[Math.Clamp(
                member.StartLine - region.Start, 0, original.Length - 1)];
            var ranges = new (int Start, int End)[deleted.Count];
            for (var index = 0; index < deleted.Count; index++)
            {
                // Lines are matched without surrounding whitespace and in order, each search
                // starting after the previous match. A blank original line cannot be located and
                // fails the composition.
                var line = deleted[index].Trim();
                var at = line.Length == 0
                    ? -1 : source.IndexOf(line, position, StringComparison.Ordinal);
                // A line not found in the original from here on cannot be
                // placed.
                if (at < 0)
                    return null;
                ranges[index] = (at, at + line.Length);
                position = at + line.Length;
            }

            var ids = new Dictionary<string, int>(StringComparer.Ordinal);
            int Id(string line) =>
                ids.TryGetValue(line, out var id) ? id : ids[line] = ids.Count;
            var blocks = MyersDiff.Compute(
                deleted.Select(Id).ToArray(),
                member.Lines.Select(Id).ToArray(),
                1200);
            foreach (var block in blocks.Where(b => !b.Equal))
            {
                var unmatched = new List<string>();
                unmatched.AddRange(member.Lines.Skip(block.NewStart).Take(block.NewLength));
                var composed = new System.Collections.ObjectModel.ReadOnlyCollection<string>(unmatched);
                // When a block keeps its line count, each line is replaced within its matched
                // range only. Indentation, trailing text and line breaks stay in place.
                if (block.OldLength == block.NewLength)
                {
                    // Unchanged lines are already present. Replace only the
                    // matched line ranges, leaving every original line terminator
                    // and its untouched segment where it is.
                    for (var index = 0; index < block.OldLength; index++)
                    {
                        var range = ranges[block.OldStart + index];
                        edits.Add(new(
                            range.Start, range.End,
                            composed[index].Trim(), 0, false));
                    }
                    continue;
                }

                if (block.OldLength > 0)
                {
                    var start = ranges[block.OldStart].Start;
                    var end = ranges[block.OldStart + block.OldLength - 1].End;
                    if (composed.Count == 0)
                    {
                        edits.Add(Removal(source, start, end));
                        continue;
                    }
                    // Only the first replacement line is trimmed because it lands at the matched
                    // position, after the original indentation. Later lines keep their own
                    // indentation.
                    edits.Add(new(
                        start, end,
                        string.Join('\n', composed.Select((line, index) =>
                            index == 0 ? line.Trim() : line)),
                        0, false));
                    continue;
                }

                // A pure insertion goes after the line of its immediate
                // predecessor; without one it cannot be placed.
                if (block.OldStart == 0)
                    return null;
                var anchor = ranges[block.OldStart - 1].End;
                var lineEnd = source.IndexOf('\n', anchor);
                if (lineEnd < 0)
                    lineEnd = source.Length;
                // Pure insertions get order 1, so they sort after same-position replacements;
                // insertions from other fragments use order 2.
                edits.Add(new Edit(
                    lineEnd, lineEnd,
                    "\n" + string.Join('\n', composed), 1, false));
            }
        }
        var placedHere = new List<MergedFragment>();
        foreach (var insertion in insertions)
        {
            var index = insertion.StartLine - region.Start;
            // Only insertions that follow a line of this region other than its last are handled
            // here. Those after the last line are left to Insertions.
            if (index < 0 || index >= original.Length - 1)
                continue;
            // An insertion at an opener goes right after the opener's own
            // text on the first line of the region.
            if (insertion.AtOpener && index == 0
                && OpenerEnd(region.Members, insertion.StartLine,
                    source[..(original[1] - 1)]) is { } openerAt)
            {
                placedHere.Add(insertion);
                edits.Add(new Edit(
                    openerAt, openerAt,
                    string.Join('\n', insertion.Lines) + "\n"
                        + Indentation(source, original[1]), 2, false));
                continue;
            }
            // The insertion is marked as placed here before the duplicate check, so one already
            // contained in a changed member is neither written again here nor by Insertions.
            placedHere.Add(insertion);
            if (region.Members.Exists(member =>
                member.Changed && member.Lines.Count > insertion.Lines.Count
                && Contains(member.Lines, insertion.Lines)))
            {
                continue;
            }

            // Any other insertion goes at the end of the line it follows,
            // indented like the line after it.
            var at = index + 1 < original.Length
                ? original[index + 1] - 1 : source.Length;
            var pad = Indentation(source, original[index + 1]);
            edits.Add(new Edit(
                at, at, string.Concat(insertion.Lines.Select(
                    line => "\n" + (IsIndented(line) ? line : pad + line)))
                , SourceOrder: 2));
        }

        edits = edits.OrderBy(e => e.Start).ThenBy(e => e.End).ThenBy(e => e.SourceOrder).ToList();
        var output = new StringBuilder(source.Length + 64);
        var cursor = 0;
        foreach (var edit in edits)
        {
            // Overlapping edits mean the in-place composition is ambiguous; null makes the caller
            // fall back to ordering contributors.
            if (edit.Start < cursor)
                return null;
            output.Append(source, cursor, edit.Start - cursor).Append(edit.Text);
            cursor = edit.End;
        }
        output.Append(source, cursor, source.Length - cursor);
        consumed.UnionWith(placedHere);
        // An empty result composes to no lines, not to one empty line, so Replacement removes the
        // region.
        return output.Length == 0
            ? []
            : output.ToString().Split('\n').ToList();
    }

    /// <summary>
    /// Deletes one statement-like original line by consuming only the single
    /// row terminator on the side where the edit can no longer merge adjacent
    /// statements. Where other text shares the line, only the deleted text
    /// goes.
    /// </summary>
    private static Edit Removal(string run, int start, int end)
    {
        var lineStart = start == 0 ? 0 : run.LastIndexOf('\n', start - 1) + 1;
        var lineEnd = run.IndexOf('\n', end);
        if (lineEnd < 0)
            lineEnd = run.Length;
        // before and after tell whether non-blank text shares the line on either side of the
        // deleted span.
        var before = !run.AsSpan(lineStart, start - lineStart).IsWhiteSpace();
        var after = !run.AsSpan(end, lineEnd - end).IsWhiteSpace();

        // After an opening parenthesis with nothing left behind the deletion,
        // the next line is joined on, without its indentation.
        if (before && !after && lineEnd < run.Length
            && run[lineStart..start].TrimEnd().EndsWith('('))
        {
            var next = lineEnd + 1;
            while (next < run.Length && run[next] is '\t' or ' ')
                next++;
            return new Edit(start, next, string.Empty);
        }

        if (before || after)
            return new Edit(start, end, string.Empty);

        // The deletion takes its whole line, together with one line break.
        if (lineStart <= 0)
            return new Edit(0, Math.Min(lineEnd + 1, run.Length), string.Empty);
        return new Edit(lineStart - 1, lineEnd, string.Empty);
    }

    /// <summary>
    /// The end of the opening row of the widest original member that starts
    /// on the given line, within `text` - or nothing where no member opens
    /// there, its row is not found, or nothing follows it on the line.
    /// </summary>
    private static int? OpenerEnd(
        IEnumerable<MergedFragment> members, int line, string text)
    {
        // The widest member starting on the line is taken, so its first row is the opener. Members
        // ending on the same line are not openers.
        if (members.Where(m => m.Kind == MergedFragmentKind.Located
                && m.StartLine == line && m.EndLine > m.StartLine)
            .OrderByDescending(m => m.EndLine).FirstOrDefault() is not { } member)
        {
            return null;
        }

        var lines = member.Original ?? member.Lines;
        if (lines.Count == 0)
            return null;
        var row = lines[0].Trim();
        var at = row.Length == 0 ? -1 : text.IndexOf(row, StringComparison.Ordinal);
        if (at < 0)
            return null;
        var end = at + row.Length;
        // An opener with nothing after it on the line returns null; the insertion then goes on the
        // next line as usual.
        return !text.AsSpan(end).IsWhiteSpace() ? end : null;
    }

    private static bool IsIndented(string line) =>
        line.Length > 0 && char.IsWhiteSpace(line[0]);

    private static string Indentation(string run, int from)
    {
        var end = from;
        while (end < run.Length && run[end] is '\t' or ' ')
            end++;
        return run[from..end];
    }

    /// <summary>
    /// The contributors' lines in order, each contributor kept only once:
    /// every line goes where it stands in the original region, and a line
    /// the original does not contain follows the last one that it did.
    /// </summary>
    private static List<string> Compose(Region region, Lines lines)
    {
        if (region.Contributors.Count == 0)
            return [];
        if (region.Contributors.Count == 1)
            return region.Contributors[0].ToList();

        // A contributor contained in a longer one would repeat its lines, so only the outer one is
        // kept.
        var kept = WithoutDuplicates(region.Contributors).ToList();
        var members = region.Members
            .Where(m => m.Lines.Count > 0 && kept.Contains(m.Lines))
            .Select(m => (Lines: m.Lines,
                Line: Math.Clamp(m.StartLine - region.Start, 0, region.End - region.Start)))
            .ToList();
        var original = Enumerable.Range(region.Start - 1, region.End - region.Start + 1)
            .Select(i => lines.Text[lines.Start[i]..lines.ContentEnd[i]])
            .ToArray();

        var placed = new List<(int Line, int Column, int Member, int Order, string Text)>();
        for (var member = 0; member < members.Count; member++)
        {
            var from = 0;
            // A line that cannot be found in the original sorts after the last located line of its
            // member, or at the member's start line when none was found yet.
            var last = (Line: members[member].Line, Column: int.MaxValue);
            for (var order = 0; order < members[member].Lines.Count; order++)
            {
                var text = members[member].Lines[order];
                var (line, column) = Locate(original, text, from);
                if (line < 0)
                {
                    placed.Add((last.Line, last.Column, member, order, text));
                    continue;
                }
                last = (line, column);
                // Later lines of the same member are searched from this line on, so its order
                // survives when text repeats.
                from = line;
                placed.Add((line, column, member, order, text));
            }
        }
        // Lines are ordered by original position, then by column, member and original order, so
        // lines sharing an original row stay in member order.
        return placed
            .OrderBy(p => p.Line)
            .ThenBy(p => p.Column)
            .ThenBy(p => p.Member)
            .ThenBy(p => p.Order)
            .Select(p => p.Text)
            .ToList();
    }

    /// <summary>
    /// The contributors that no longer contributor contains.
    /// </summary>
    private static IEnumerable<IReadOnlyList<string>> WithoutDuplicates(
        List<IReadOnlyList<string>> contributors)
    {
        foreach (var candidate in contributors)
        {
            // Containment is only tested against strictly longer contributors. Two equal
            // contributors both stay, and Compose keeps both.
            if (!contributors.Exists(other =>
                other.Count > candidate.Count && Contains(other, candidate)))
            {
                yield return candidate;
            }
        }
    }

    /// <summary>
    /// Whether needle occurs in haystack as a contiguous run of lines,
    /// ignoring the whitespace around each line.
    /// </summary>
    private static bool Contains(
        IReadOnlyList<string> haystack, IReadOnlyList<string> needle)
    {
        for (var start = 0; start + needle.Count <= haystack.Count; start++)
        {
            if (needle.Select((n, i) => string.Equals(
                    haystack[start + i].Trim(), n.Trim(), StringComparison.Ordinal))
                .All(same => same))
            {
                return true;
            }
        }
        return false;
    }

    private static (int Line, int Index) Locate(string[] original, string line, int from)
    {
        var needle = line.Trim();
        // A blank line never matches, so blank contributor lines follow the last located line.
        if (needle.Length == 0)
            return (-1, -1);

        for (var index = from; index < original.Length; index++)
        {
            var at = original[index].IndexOf(needle, StringComparison.Ordinal);
            if (at >= 0)
                return (index, at);
        }
        return (-1, -1);
    }

    /// <summary>
    /// One edit per fragment the alignment inserted, written after the line
    /// it follows together with the blank lines it carried.
    /// </summary>
    private static List<Edit> Insertions(
        IReadOnlyList<MergedFragment> fragments, Lines lines, List<Region> regions,
        string newLine)
    {
        bool Inserted(MergedFragment f) =>
            f.Kind == MergedFragmentKind.Inserted && f.Lines.Count > 0;

        var edits = new List<Edit>();
        var opened = false;
        var separated = 0;
        var ordered = fragments.Where(Inserted).OrderBy(f => f.StartLine).ThenBy(f => f.SourceOrder).ToList();
        for (var index = 0; index < ordered.Count; index++)
        {
            var fragment = ordered[index];
            // StartLine is the 1-based line the fragment follows, and 0 means the top of the text;
            // it is clamped to the text.
            var after = Math.Clamp(fragment.StartLine, 0, lines.Count);

            // A fragment a changed region already composed is not written
            // again.
            if (regions.Exists(r => r.Changed && r.Covers(after) && Contains(r.Composed, fragment.Lines)))
                continue;

            // lines.IsBlank[after] is the 1-based line just after the insertion point.
            var blank = after < lines.Count && lines.IsBlank[after];
            var first = index == 0 || ordered[index - 1].StartLine != fragment.StartLine;
            var last = index + 1 >= ordered.Count || ordered[index + 1].StartLine != fragment.StartLine;
            var blanks = 0;
            while (after + blanks < lines.Count && lines.IsBlank[after + blanks])
                blanks++;

            // The first fragment at a position decides how many of the blank
            // lines there stay above the insertions; the others at that
            // position go below them.
            if (first)
                separated = fragment.BlankLines is (var carried, _) ? Math.Min(blanks, carried) : blanks;
            var skipped = Math.Min(separated, blanks);
            var remaining = blanks - skipped;
            after += skipped;

            // An opener insertion is spliced into the line only when a following line exists; its
            // indentation is taken from that line.
            var opener = fragment.AtOpener && fragment.StartLine >= 1 && fragment.StartLine < lines.Count;
            if (opener)
            {
                // The region the opener stands in, and the opener's own end
                // within the line.
                var region = regions.Find(r =>
                    !r.Changed && r.Covers(fragment.StartLine));
                var keptEnd = region is null ? null
                    : OpenerEnd(region.Members, fragment.StartLine,
                        lines.Text[lines.Start[fragment.StartLine - 1]
                            ..lines.ContentEnd[fragment.StartLine - 1]]);
                if (keptEnd is { } end)
                {
                    var openerAt = lines.Start[fragment.StartLine - 1] + end;
                    edits.Add(new Edit(
                        openerAt, openerAt,
                        string.Join(newLine, fragment.Lines) + newLine
                            + Indentation(lines.Text, lines.Start[fragment.StartLine])));
                    continue;
                }
            }
            var at = after == 0 ? 0 : lines.End[after - 1];
            // An insertion point inside a changed region is moved to that region's end, so it
            // cannot overlap the region's replacement.
            foreach (var region in regions.Where(r => r.Changed))
            {
                if (at > lines.Start[region.Start - 1] && at < lines.End[region.End - 1])
                    at = lines.End[region.End - 1];
            }
            var text = new StringBuilder();
            // A fragment appended after a last line without its terminator
            // first ends that line.
            if (!opened && at == lines.Text.Length && at > 0
                && lines.Text[^1] is not ('\n' or '\r'))
            {
                text.Append(newLine);
                opened = true;
            }
            // Inside a multi-member region that continues past this point, unindented inserted
            // lines take the next line's indentation.
            var indentation = after < lines.Count
                && regions.Exists(r => r.Members.Count > 1 && r.Covers(after) && r.Covers(after + 1))
                    ? Indentation(lines.Text, lines.Start[after]) : string.Empty;
            if (first && fragment.BlankLines is (var before, _))
            {
                for (var line = skipped; line < before; line++)
                    text.Append(newLine);
            }
            foreach (var inserted in fragment.Lines)
                text.Append(IsIndented(inserted) ? string.Empty : indentation).Append(inserted).Append(newLine);

            // Blank lines after the fragment are only written where more
            // content follows it.
            bool Gains(int line) => !lines.IsBlank[line]
                && !regions.Exists(r => r.Changed && r.Composed.Count == 0 && r.Covers(line + 1));
            var continues = (index + 1 < ordered.Count && ordered[index + 1].StartLine == fragment.StartLine)
                || Enumerable.Range(after, lines.Count - after).Any(Gains);
            if (fragment.BlankLines is (_, var trailing))
            {
                if (continues)
                {
                    // The last fragment at a position writes only the trailing blank lines beyond
                    // those already in the text below it.
                    for (var line = last ? remaining : 0; line < trailing; line++)
                        text.Append(newLine);
                }
            }
            else if (blank && continues)
            {
                text.Append(newLine);
            }
            edits.Add(new Edit(at, at, text.ToString()));
        }
        return edits;
    }

    private sealed class Region(int start, int end)
    {
        public int Start { get; } = start;
        public int End { get; private set; } = end;
        public bool Changed { get; private set; }
        public List<IReadOnlyList<string>> Contributors { get; } = [];
        public List<MergedFragment> Members { get; } = [];

        /// <summary>
        /// The lines that replace this region: recomposed in place from the
        /// original text where its members can be located there, and
        /// otherwise its contributors' lines ordered by where they stand in
        /// the original.
        /// </summary>
        public List<string> Composed { get; private set; } = [];

        public void Absorb(MergedFragment fragment, int end)
        {
            if (end > End)
                End = end;

            // A fragment carrying patches is written by its patches; it
            // does not make the region a replacement.
            Changed |= fragment.Changed && fragment.Patches.Count == 0;
            Members.Add(fragment);

            if (fragment.Lines.Count > 0)
                Contributors.Add(fragment.Lines);
        }

        /// <summary>
        /// Recomposes this region in place where its members can be located
        /// in the original text, and otherwise from its contributors' lines.
        /// </summary>
        public void Compose(
            Lines lines, IReadOnlyList<MergedFragment> insertions,
            ISet<MergedFragment> consumed)
        {
            Composed = ComposeInPlace(this, lines, insertions, consumed)
                ?? MergedSourceWriter.Compose(this, lines);
        }
        public bool Covers(int line) => line >= Start && line <= End;
    }

    /// <summary>
    /// The lines of a text: where each starts, where its content ends, where
    /// its terminator ends, and whether it is blank.
    /// </summary>
    private sealed class Lines
    {
        private Lines(string text, int[] start, int[] contentEnd, int[] end, bool[] isBlank)
        {
            Text = text;
            Start = start;
            ContentEnd = contentEnd;
            End = end;
            IsBlank = isBlank;
        }

        public string Text { get; }
        public int[] Start { get; }
        public int[] ContentEnd { get; }
        public int[] End { get; }
        public bool[] IsBlank { get; }
        public int Count => Start.Length;

        public string Terminator(int index) => Text[ContentEnd[index]..End[index]];

        /// <summary>
        /// A "\r\n" pair counts as one terminator; a lone '\r' or '\n' ends a line too. An empty
        /// text has no lines, and a final line without a terminator ends at the text's length.
        /// </summary>
        public static Lines Of(string text)
        {
            var starts = new List<int>();
            var contentEnds = new List<int>();
            var ends = new List<int>();
            var lineStart = 0;
            for (var index = 0; index < text.Length; index++)
            {
                if (text[index] is not ('\n' or '\r'))
                    continue;
                starts.Add(lineStart);
                contentEnds.Add(index);
                if (text[index] == '\r' && index + 1 < text.Length && text[index + 1] == '\n')
                    index++;
                ends.Add(index + 1);
                lineStart = index + 1;
            }
            if (lineStart < text.Length)
            {
                starts.Add(lineStart);
                contentEnds.Add(text.Length);
                ends.Add(text.Length);
            }
            var blank = new bool[starts.Count];
            for (var index = 0; index < starts.Count; index++)
                blank[index] = text.AsSpan(starts[index], contentEnds[index] - starts[index]).IsWhiteSpace();
            return new Lines(text, starts.ToArray(), contentEnds.ToArray(), ends.ToArray(), blank);
        }
    }

    private readonly record struct Edit(
        int Start, int End, string Text, int SourceOrder = 0,
        bool NeedsLineBoundary = false);
}
