using PrineVik.Core.Model;

namespace PrineVik.Core.Compare;

/// <summary>The result of <see cref="DocumentComparer.Compare"/>: both documents and their compared trees.</summary>
public sealed record DocumentComparison(
    ParsedDocument Old,
    ParsedDocument New,
    NodeComparison Root,
    ChangeCounts Counts,
    IReadOnlyList<string> Diagnostics,
    CompareOptions Options)
{
    /// <summary>No counted node differs.</summary>
    public bool Identical => Counts.Changed == 0;

    /// <summary>The parse diagnostics of both inputs, tagged "old" and "new".</summary>
    public IReadOnlyList<InputDiagnostic> InputDiagnostics => [.. About("old", Old), .. About("new", New)];

    /// <summary>The parse diagnostics of one document, tagged with its side.</summary>
    public static IEnumerable<InputDiagnostic> About(string side, ParsedDocument document)
        => document.Diagnostics.Select(d => new InputDiagnostic(side, d.Code, d.Message));

    /// <summary>The nodes the counts are taken over: those with content that navigation includes.</summary>
    public IEnumerable<NodeComparison> ContentNodes() => ContentNodes(Root);

    internal static IEnumerable<NodeComparison> ContentNodes(NodeComparison root) => root.DescendantsAndSelf()
        .Where(n => (n.Old?.HasContent ?? false) || (n.New?.HasContent ?? false))
        .Where(n => (n.New ?? n.Old)?.IncludeInNavigationAndCounts != false);

    /// <summary>The content nodes that differ.</summary>
    public IEnumerable<NodeComparison> ChangedNodes() => ContentNodes().Where(n => n.Status != ChangeStatus.Unchanged);
}
