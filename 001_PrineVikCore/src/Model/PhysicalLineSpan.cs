namespace PrineVik.Core.Model;

/// <summary>
/// Inclusive 1-based PowerBuilder source-line extent for a hierarchy node.
///
/// <para>Exact spans are outputs of parsing the original source. Synthetic or padded comparison
/// text must copy exact original lines through those spans instead of treating a span as permission
/// to edit the comparison text itself.</para>
/// </summary>
public readonly record struct PhysicalLineSpan(int StartLine, int EndLine)
{
    /// <summary>
    /// Both bounds are inclusive and 1-based, so (3, 3) is one known line while (0, 0) or (5, 4)
    /// means unknown.
    /// </summary>
    public bool IsKnown => StartLine >= 1 && EndLine >= StartLine;
}
