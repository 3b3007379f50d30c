/*
 * Models a keyed tree node that keeps display lines, a parallel list of compare lines, optional
 * per-line physical source spans, and separate source-slice lines or ordered fragments. Callers
 * build the tree with Add and AddLine, then reorder, rekey and prune children; the merged-fragment
 * records describe located, inserted or derived output pieces with line positions and optional
 * patches.
 */
using System.Globalization;
using System.Linq;

namespace PrineVik.Core.Model;

public sealed class HierarchyNode
{
    private readonly List<HierarchyNode> _children = [];
    private readonly List<string> _lines = [];
    private readonly List<string> _compareLines = [];
    private readonly List<string> _sourceSliceLines = [];
    private readonly List<SourceFragment> _sourceFragments = [];

    /// <summary>
    /// Starts at int.MaxValue and is lowered by AddSourceFragment to the smallest fragment order
    /// seen.
    /// </summary>
    public int SourceOrder { get; set; } = int.MaxValue;

    public bool IncludeInNavigationAndCounts { get; set; } = true;

    public HierarchyNode(NodeKind kind, string name, string? key = null)
    {
        ArgumentNullException.ThrowIfNull(name);
        Kind = kind;
        Name = name;
        // Without an explicit key, kind and name are joined and lowercased, so kind Group with
        // name Foo gets key group:foo.
        Key = key ?? $"{kind}:{name}".ToLowerInvariant();
    }

    public NodeKind Kind { get; }
    public string Name { get; private set; }

    internal void Rename(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        Name = name;
    }
    public string Key { get; private set; }
    public string? Signature { get; set; }
    public IReadOnlyList<string> Lines => _lines;
    public IReadOnlyList<string> CompareLines => _compareLines;
    private static readonly IReadOnlyList<PhysicalLineSpan> NoPhysicalLineSpans = Array.Empty<PhysicalLineSpan>();
    /// <summary>
    /// Stays null until the first line with a known span; until then readers get the shared empty
    /// array.
    /// </summary>
    private List<PhysicalLineSpan>? _physicalLineSpans;
    public IReadOnlyList<PhysicalLineSpan> PhysicalLineSpans => _physicalLineSpans ?? NoPhysicalLineSpans;
    /// <summary>
    /// Fragments, when present, win and are concatenated in ascending Order into a new list on each
    /// read; otherwise explicit slice lines are used, and failing those the display lines.
    /// </summary>
    public IReadOnlyList<string> SourceSliceLines
        => _sourceFragments.Count > 0
            ? _sourceFragments.OrderBy(fragment => fragment.Order).SelectMany(fragment => fragment.Lines).ToList()
            : _sourceSliceLines.Count > 0 ? _sourceSliceLines : _lines;
    public IReadOnlyList<SourceFragment> SourceFragments => _sourceFragments;
    public bool SourceIncludesDescendants { get; set; }
    internal XmlSourceSpan? XmlSpan { get; set; }
    public IReadOnlyList<HierarchyNode> Children => _children;
    public int SourceStartLine { get; set; }
    public int SourceEndLine { get; set; }
    public bool HasChildren => _children.Count > 0;
    public bool HasContent => _lines.Count > 0;
    public bool IsSemanticDetail { get; set; }

    public HierarchyNode Add(HierarchyNode child)
    {
        ArgumentNullException.ThrowIfNull(child);
        _children.Add(child);
        return child;
    }

    public void AddLine(string line, string? compareLine = null)
    {
        AddLineCore(line, compareLine, default);
    }

    /// <summary>
    /// Rejects spans whose IsKnown is false, unlike the plain overload, which records no span.
    /// </summary>
    public void AddLine(string line, string? compareLine, int sourceStartLine, int sourceEndLine)
    {
        var span = new PhysicalLineSpan(sourceStartLine, sourceEndLine);
        if (!span.IsKnown)
        {
            throw new ArgumentOutOfRangeException(nameof(sourceStartLine),
                "A physical source span must be 1-based and ordered.");
        }

        AddLineCore(line, compareLine, span);
    }

    private void AddLineCore(string line, string? compareLine, PhysicalLineSpan span)
    {
        ArgumentNullException.ThrowIfNull(line);
        // Keeps the span list index-aligned with the lines: on the first known span it is created
        // and back-filled with a default for each earlier line. Example: three plain lines, then
        // one with span 10 to 12, gives three defaults followed by that span.
        if (span.IsKnown)
        {
            if (_physicalLineSpans is null)
            {
                _physicalLineSpans = new List<PhysicalLineSpan>(_lines.Count + 1);
                for (var i = 0; i < _lines.Count; i++)
                {
                    _physicalLineSpans.Add(default);
                }
            }

            _physicalLineSpans.Add(span);
        }
        else
        {
            // Once the list exists, a line without a span still adds a default entry so indices
            // stay matched.
            _physicalLineSpans?.Add(default);
        }

        _lines.Add(line);
        // A missing compare line falls back to the display line itself.
        _compareLines.Add(compareLine ?? line);
    }

    // Pre-sizes the per-line span storage.
    internal void ReservePhysicalLineSpans(int capacity)
    {
        // Creating the list here also back-fills defaults for existing lines so later appends stay
        // aligned; capacity never drops below the current line count.
        if (_physicalLineSpans is null)
        {
            _physicalLineSpans = new List<PhysicalLineSpan>(Math.Max(capacity, _lines.Count));
            for (var i = 0; i < _lines.Count; i++)
            {
                _physicalLineSpans.Add(default);
            }
        }
        else
        {
            _physicalLineSpans.EnsureCapacity(capacity);
        }
    }

    public void AddLines(IEnumerable<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        foreach (var line in lines) { AddLine(line); }
    }

    public void ReplaceCompareLines(IEnumerable<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        // Only compare lines change; their new count is not checked against Lines, while
        // CompareText and the content hash follow the new text.
        _compareLines.Clear();
        _compareLines.AddRange(lines);
    }

    public void AddSourceSliceLines(IEnumerable<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        _sourceSliceLines.AddRange(lines);
    }

    public void AddSourceFragment(int order, IEnumerable<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        // ToArray copies the lines, so later changes to the passed sequence do not reach the
        // fragment.
        var fragmentLines = lines.ToArray();
        _sourceFragments.Add(new SourceFragment(order, fragmentLines));
        if (order < SourceOrder) { SourceOrder = order; }
    }

    public void SortChildrenByKey()
    {
        // OrderBy is stable, so keys equal apart from case keep their insertion order.
        var sorted = _children.OrderBy(c => c.Key, StringComparer.OrdinalIgnoreCase).ToList();
        _children.Clear();
        _children.AddRange(sorted);
    }

    public void MakeChildKeysUnique()
    {
        if (_children.Count > 1)
        {
            // Keys compare ignoring case. A first occurrence keeps its key; a later duplicate gets
            // base#n with the smallest n from its running count not already in use. Example: keys
            // a, a, a#2; the second a tries a#2, finds it taken, and becomes a#3.
            var used = new HashSet<string>(_children.Select(c => c.Key), StringComparer.OrdinalIgnoreCase);
            var seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var child in _children)
            {
                var baseKey = child.Key;
                seen.TryGetValue(baseKey, out var count);
                seen[baseKey] = ++count;
                if (count != 1)
                {
                    string unique;
                    do
                    {
                        unique = baseKey + "#" + count.ToString(CultureInfo.InvariantCulture);
                        count++;
                    }
                    while (!used.Add(unique));

                    seen[baseKey] = count - 1;
                    child.Key = unique;
                }
            }
        }

        // Runs for every child even when this node has one or none, so the whole subtree is
        // processed.
        foreach (var child in _children)
        {
            child.MakeChildKeysUnique();
        }
    }

    public void ReplaceChildren(IEnumerable<HierarchyNode> children)
    {
        ArgumentNullException.ThrowIfNull(children);
        _children.Clear();
        _children.AddRange(children);
    }

    public void PruneEmptyGroups()
    {
        // Children are pruned first, so a group left empty once its empty sub-groups go is removed
        // too; the node called on is never removed itself.
        foreach (var child in _children) { child.PruneEmptyGroups(); }
        _children.RemoveAll(c => c.Kind == NodeKind.Group && !c.HasChildren && !c.HasContent);
    }

    public IEnumerable<HierarchyNode> DescendantsAndSelf()
    {
        // Yields lazily in pre-order, parent before children, depth first.
        yield return this;
        foreach (var child in _children)
            foreach (var descendant in child.DescendantsAndSelf()) { yield return descendant; }
    }

    public string ContentText() => string.Join('\n', _lines);
    public string CompareText() => string.Join('\n', _compareLines);

    public override string ToString() => $"{Kind} {Name} ({_lines.Count} lines, {_children.Count} children)";
}

internal sealed record MergedLinePatch(int StartLine, int LineCount, IReadOnlyList<string> Lines)
{
    public string? ReplacementText { get; init; }
}

public enum MergedFragmentKind { Located, Inserted, Derived }

public sealed record MergedFragment(MergedFragmentKind Kind, int StartLine, int EndLine, IReadOnlyList<string> Lines, bool Changed)
{
    internal IReadOnlyList<MergedLinePatch> Patches { get; init; } = Array.Empty<MergedLinePatch>();
    internal IReadOnlyList<string>? Original { get; init; }
    internal int SourceOrder { get; init; }
    internal (int Primary, int Trailing)? BlankLines { get; init; }
    internal bool AtOpener { get; init; }

    public static MergedFragment Located(int startLine, int endLine, IReadOnlyList<string> lines, bool changed)
    {
        ArgumentNullException.ThrowIfNull(lines);
        return new MergedFragment(MergedFragmentKind.Located, startLine, endLine, lines, changed);
    }

    // Located and changed, carrying line-wise patches.
    internal static MergedFragment LocatedWithPatches(int startLine, int endLine, IReadOnlyList<string> lines, IReadOnlyList<MergedLinePatch> patches)
    {
        ArgumentNullException.ThrowIfNull(lines);
        ArgumentNullException.ThrowIfNull(patches);
        return new MergedFragment(MergedFragmentKind.Located, startLine, endLine, lines, true) { Patches = patches };
    }

    /// <summary>
    /// Inserted fragments use afterLine as both start and end and always count as changed.
    /// </summary>
    public static MergedFragment Inserted(int afterLine, IReadOnlyList<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        return new MergedFragment(MergedFragmentKind.Inserted, afterLine, afterLine, lines, true);
    }

    // No location, no lines.
    public static MergedFragment Derived() => new(MergedFragmentKind.Derived, 0, 0, Array.Empty<string>(), false);
}
