namespace PrineVik.Core.Compare;

/// <summary>
/// The old and new source lines of a library entry, and whether they map to a
/// node diff.
/// </summary>
public sealed record SourceProjection(IReadOnlyList<string> OldLines, IReadOnlyList<string> NewLines, bool MapsToNodeDiff);
