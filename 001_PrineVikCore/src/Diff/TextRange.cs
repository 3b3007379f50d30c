namespace PrineVik.Core.Diff;

/// <summary>
/// A run of characters in a text, given by where it starts and how long it is.
/// </summary>
public readonly record struct TextRange(int Start, int Length)
{
    /// <summary>
    /// One past the last character, so an empty range at 5 has End 5, and Start 3 with Length 4
    /// gives End 7.
    /// </summary>
    public int End => Start + Length;
}
