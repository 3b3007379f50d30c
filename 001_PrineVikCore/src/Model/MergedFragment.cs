namespace PrineVik.Core.Model;

/// <summary>
/// A located source fragment together with documents it did not contain.
/// </summary>
/// <remarks>
/// The source section returns to its file exactly through the adjacent <see cref="Prefix"/> and
/// <see cref="Suffix"/> lists. Tools may also read the combined <see cref="Lines"/> stream.
/// </remarks>
public sealed record MergedFragment
{
    /// <summary>
    /// The located line the prefix and suffix insertions surround.
    /// </summary>
    public UnifiedLine Line { get; init; } = null!;

    /// <summary>Insertions before the located line, ordered from the nearest file to the farthest.</summary>
    public IReadOnlyList<IReadOnlyList<string>> Prefix { get; init; } = null!;

    /// <summary>Insertions after the located line, ordered from the nearest file to the farthest.</summary>
    public IReadOnlyList<IReadOnlyList<string>> Suffix { get; init; } = null!;

    /// <summary>Prefix, located line and suffix in source order.</summary>
    public IReadOnlyList<string> Lines { get; init; } = null!;

    /// <summary>A group is a lossless reading surface, not a one-to-one text span for local editing.</summary>
    public bool IsMergedGroup { get; init; }
}
