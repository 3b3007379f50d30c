namespace PrineVik.Core.Diff;

/// <summary>The changed runs of a modified line, on each side.</summary>
public sealed record InlineDiff(IReadOnlyList<TextRange> Old, IReadOnlyList<TextRange> New)
{
    /// <summary>Each non-empty line changed as a whole.</summary>
    public static InlineDiff Whole(string oldText, string newText)
        => new(Covering(oldText), Covering(newText));

    private static IReadOnlyList<TextRange> Covering(string text)
        => text.Length == 0 ? [] : [new TextRange(0, text.Length)];
}
