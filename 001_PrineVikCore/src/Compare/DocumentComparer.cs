/*
 * Pairs two parsed documents node by node and gives each pair a change status and a line diff.
 * Compare collects notes about mismatched file types and parser fallbacks, then ComparePair walks
 * both trees together. At each level CompareChildren pairs children through a KeyIndex by key and
 * order of writing, with an optional rename match for retyped routine signatures, and appends
 * children found only on the new side. One diagnostics list is shared by the whole recursion, and
 * the totals are counted from the finished tree.
 */
using PrineVik.Core.Diff;
using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Compare;

/// <summary>
/// Compares two parsed documents.
///
/// The comparison walks both hierarchies in step. Children are paired by
/// their key, in the order they were written, rather than by position.
///
/// A node that the other side lacks is diffed against no lines.
/// </summary>
public static class DocumentComparer
{
    public static DocumentComparison Compare(
        ParsedDocument old, ParsedDocument @new, CompareOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(old);
        ArgumentNullException.ThrowIfNull(@new);
        options ??= CompareOptions.Default;

        var diagnostics = new List<string>();
        // A type mismatch is only reported; the trees are still walked and paired as usual.
        if (old.FileType != @new.FileType)
        {
            diagnostics.Add(
                $"The two sides are different types ({old.FileType} and {@new.FileType}); " +
                "their sections cannot be paired, so the compare is line based.");
        }

        if (old.UsedFallback) diagnostics.Add($"Old side: {old.FallbackReason}");
        if (@new.UsedFallback) diagnostics.Add($"New side: {@new.FallbackReason}");

        // The new side's tokenizer is used for every diff, including nodes that exist only on the
        // old side.
        var root = ComparePair(old.Root, @new.Root, @new.Tokenizer, options, diagnostics);
        var counts = ChangeCounts.Of(DocumentComparison.ContentNodes(root).Select(n => n.Status));
        return new DocumentComparison(old, @new, root, counts, diagnostics, options);
    }

    /// <param name="old">Null when the node exists only on the new side.</param>
    /// <param name="new">Null when the node was deleted.</param>
    private static NodeComparison ComparePair(
        HierarchyNode? old, HierarchyNode? @new, ITokenizer tokenizer,
        CompareOptions options, List<string> diagnostics)
    {
        // At least one side is non-null; when both exist, the key, name and kind come from the new
        // node.
        var node = @new ?? old!;
        // The branch order matters: the export-header case is checked first, then one-sided nodes,
        // then two empty nodes. Equality is tested on CompareLines but diffs are built from Lines,
        // so an Unchanged node has an empty diff unless DiffUnchangedNodes is set.
        ChangeStatus status;
        LineDiffResult framing;

        // An export header that is not carried by both sides is compared
        // with its header lines left out.
        if (node.Kind == NodeKind.ExportHeader &&
            !(CarriesHeader(old) && CarriesHeader(@new)))
        {
            (status, framing) = CompareFraming(old, @new, tokenizer, options);
        }
        else if (old is null)
            (status, framing) = (ChangeStatus.New,
                @new!.HasContent ? LineDiffEngine.Diff([], @new.Lines, tokenizer, options.Diff) : LineDiffResult.Empty);
        else if (@new is null)
            (status, framing) = (ChangeStatus.Deleted,
                old.HasContent ? LineDiffEngine.Diff(old.Lines, [], tokenizer, options.Diff) : LineDiffResult.Empty);
        else if (!old.HasContent && !@new.HasContent)
            (status, framing) = (ChangeStatus.Unchanged, LineDiffResult.Empty);
        else if (LineDiffEngine.AreEqual(old.CompareLines, @new.CompareLines, options.Diff))
            (status, framing) = (ChangeStatus.Unchanged, options.DiffUnchangedNodes
                ? LineDiffEngine.Diff(old.Lines, @new.Lines, tokenizer, options.Diff)
                : LineDiffResult.Empty);
        else
            (status, framing) = (ChangeStatus.Modified,
                LineDiffEngine.Diff(old.Lines, @new.Lines, tokenizer, options.Diff));

        // Children are compared even when the parent is New or Deleted; a null side has no
        // children, so every child becomes one-sided.
        var children = CompareChildren(old, @new, tokenizer, options, diagnostics);

        return new NodeComparison(node.Key, node.Name, node.Kind, status, old, @new, framing, children);
    }

    /// <summary>
    /// An export header's compared text is its framing: all its lines except
    /// the header markers.
    /// </summary>
    private static (ChangeStatus Status, LineDiffResult Framing) CompareFraming(
        HierarchyNode? old, HierarchyNode? @new, ITokenizer tokenizer, CompareOptions options)
    {
        // A missing side is diffed as an empty line list, so its partner shows as wholly added or
        // removed.
        var oldLines = old?.Lines ?? [];
        var newLines = @new?.Lines ?? [];
        // Only non-header lines are compared, so a side without the header equals one that has it
        // with the same body.
        if (LineDiffEngine.AreEqual(Framing(old), Framing(@new), options.Diff))
        {
            // The full diff of an unchanged header needs both sides; with one side missing it
            // stays empty.
            var framing = options.DiffUnchangedNodes && old is not null && @new is not null
                ? LineDiffEngine.Diff(oldLines, newLines, tokenizer, options.Diff) : LineDiffResult.Empty;
            return (ChangeStatus.Unchanged, framing);
        }

        var status = old is null ? ChangeStatus.New : @new is null ? ChangeStatus.Deleted : ChangeStatus.Modified;
        return (status, LineDiffEngine.Diff(oldLines, newLines, tokenizer, options.Diff));
    }

    private static bool CarriesHeader(HierarchyNode? node) =>
        node is not null && node.CompareLines.Any(IsHeaderLine);

    private static IReadOnlyList<string> Framing(HierarchyNode? node) => node is null
        ? Array.Empty<string>()
        : [.. node.CompareLines.Where(line => !IsHeaderLine(line))];

    /// <summary>
    /// The prefix check ignores case; the second test defers to PbSourceFile's marker check.
    /// </summary>
    private static bool IsHeaderLine(string line) =>
        line.StartsWith("$PBExportHeader$", StringComparison.OrdinalIgnoreCase) ||
        PbSourceFile.HasHexAsciiMarker(line);

    private static List<NodeComparison> CompareChildren(
        HierarchyNode? old, HierarchyNode? @new, ITokenizer tokenizer,
        CompareOptions options, List<string> diagnostics)
    {
        var oldChildren = old?.Children ?? Array.Empty<HierarchyNode>();
        var newChildren = @new?.Children ?? Array.Empty<HierarchyNode>();
        // Returns at once when neither side has children, skipping the index and rename work.
        if (oldChildren.Count == 0 && newChildren.Count == 0) return [];

        var oldIndex = new KeyIndex(oldChildren);
        var newIndex = new KeyIndex(newChildren);
        // Duplicate keys are reported per side before any pairing takes place.
        ReportDuplicateKeys("Old", old, oldIndex, diagnostics);
        ReportDuplicateKeys("New", @new, newIndex, diagnostics);

        // A function that is new on one side and removed on the other, with
        // the same signature name and a different key, is the same routine
        // with a retyped header: match them by name.
        var renames = options.SyncModifiedFunctionNames
            ? MatchBySignatureName(oldChildren, newChildren, oldIndex, newIndex)
            : new Dictionary<string, string>();

        var result = new List<NodeComparison>();
        var matchedNew = new HashSet<HierarchyNode>();

        foreach (var child in oldChildren)
        {
            // The nth old child with a key takes the nth new child with that key. For example, two
            // old "f" and three new "f" pair the first two, and the third new one is added by the
            // loop below.
            var partner = newIndex.TakeNext(child.Key);
            // A rename key exists only for old keys absent from the new side, so this fallback
            // runs for those children alone.
            if (partner is null && renames.TryGetValue(child.Key, out var renamedTo))
                partner = newIndex.TakeNext(renamedTo);
            if (partner is not null) matchedNew.Add(partner);
            result.Add(ComparePair(child, partner, tokenizer, options, diagnostics));
        }

        // New-only children come after every old-side result, in the new side's order.
        foreach (var child in newChildren)
            if (!matchedNew.Contains(child))
                result.Add(ComparePair(null, child, tokenizer, options, diagnostics));

        return result;
    }

    private static void ReportDuplicateKeys(
        string side, HierarchyNode? parent, KeyIndex index, List<string> diagnostics)
    {
        if (parent is null) return;
        foreach (var (key, count) in index.Duplicates(parent.Children))
        {
            diagnostics.Add(
                $"{side} side: {count} children of '{parent.Name}' share the key '{key}'. " +
                "They were paired in the order they were written; a key should identify one sibling.");
        }
    }

    private static Dictionary<string, string> MatchBySignatureName(
        IReadOnlyList<HierarchyNode> oldChildren, IReadOnlyList<HierarchyNode> newChildren,
        KeyIndex oldByKey, KeyIndex newByKey)
    {
        // Removed routines are those whose keys are missing on the new side; added routines are
        // the mirror case.
        var removed = oldChildren.Where(c => IsRoutine(c.Kind) && !newByKey.Contains(c.Key)).ToList();
        if (removed.Count == 0) return [];
        var added = newChildren.Where(c => IsRoutine(c.Kind) && !oldByKey.Contains(c.Key)).ToList();
        if (added.Count == 0) return [];

        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Names match without regard to case. If old "of_calc(int)" is the only removal named
        // "of_calc" and new "of_calc(long)" is the only such addition, the map sends the first key
        // to the second.
        foreach (var group in removed.GroupBy(NameOnlyKey, StringComparer.OrdinalIgnoreCase))
        {
            // A name shared by several removals or matched by several additions is left unpaired
            // instead of guessed.
            if (group.Count() != 1) continue;                 // several removals share the name
            var candidates = added.Where(c =>               // and ambiguous with many additions
                string.Equals(NameOnlyKey(c), group.Key, StringComparison.OrdinalIgnoreCase)).ToList();
            if (candidates.Count != 1) continue;
            map[group.Single().Key] = candidates[0].Key;
        }
        return map;
    }

    private static bool IsRoutine(NodeKind kind) => kind is
        NodeKind.Function or NodeKind.ForwardPrototype or NodeKind.ExternalFunction;

    private static string NameOnlyKey(HierarchyNode node)
    {
        // Everything before the first '(' is the name; a key without '(' is used whole.
        var open = node.Key.IndexOf('(', StringComparison.Ordinal);
        return open < 0 ? node.Key : node.Key[..open];
    }

    // ---------------------------------------------------------------- pairing

    /// <summary>
    /// Buckets children by key and pairs them by index. Two children can share
    /// a key; the pairing then falls back to order rather than across keys.
    /// </summary>
    private sealed class KeyIndex
    {
        /// <summary>
        /// Children sharing a key keep their written order inside their group, and keys compare
        /// without regard to case.
        /// </summary>
        private readonly Dictionary<string, List<HierarchyNode>> _groups =
            new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Counts how many nodes of each key TakeNext has handed out so far.
        /// </summary>
        private readonly Dictionary<string, int> _handedOut =
            new(StringComparer.OrdinalIgnoreCase);

        public KeyIndex(IReadOnlyList<HierarchyNode> children)
        {
            foreach (var child in children)
            {
                if (!_groups.TryGetValue(child.Key, out var group)) _groups[child.Key] = group = [];
                group.Add(child);
            }
        }

        public bool Contains(string key) => _groups.ContainsKey(key);

        public HierarchyNode? TakeNext(string key)
        {
            if (!_groups.TryGetValue(key, out var group)) return null;
            // A key not yet taken reads as 0 here, so the first call returns the group's first
            // node.
            _handedOut.TryGetValue(key, out var next);
            // When the group is used up, later calls return null, leaving the old child unpaired.
            if (next >= group.Count) return null;
            _handedOut[key] = next + 1;
            return group[next];
        }

        public IEnumerable<(string Key, int Count)> Duplicates(IReadOnlyList<HierarchyNode> children)
        {
            var reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var child in children)
            {
                // Each shared key is reported once, at its first sibling. The children passed in
                // must be the list this index was built from, or the lookup throws.
                if (_groups[child.Key].Count >= 2 && reported.Add(child.Key))
                    yield return (child.Key, _groups[child.Key].Count);
            }
        }
    }
}
