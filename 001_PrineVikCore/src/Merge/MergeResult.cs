/*
 * Immutable records describing a three-way merge outcome: warnings keyed by node, conflicting
 * spans from the base and both files, and the merged result, which converts its text back to
 * bytes.
 */
using PrineVik.Core.Text;

namespace PrineVik.Core.Merge;

public sealed record MergeWarning(string Code, string NodeKey, string Message)
{
    public override string ToString() => $"{Code} [{NodeKey}]: {Message}";
}

public sealed record MergeConflict(LineSpan Base, LineSpan File1, LineSpan File2,
    IReadOnlyList<string> BaseLines, IReadOnlyList<string> File1Lines, IReadOnlyList<string> File2Lines);

public sealed record MergeResult(string? Text, bool Clean,
    IReadOnlyList<MergeWarning> Warnings, IReadOnlyList<MergeAction> UnresolvedConflicts)
{
    /// <summary>
    /// When Text is null, ToBytes also returns null.
    /// </summary>
    public bool HasOutput => Text is not null;
    public PbTextEncoding SourceEncoding { get; init; } = PbTextEncoding.Utf16Le;
    public bool SourceHasByteOrderMark { get; init; } = true;
    /// <summary>
    /// If set, ToBytes uses the build-file conversion with the byte-order-mark flag; otherwise
    /// SourceHasByteOrderMark is ignored.
    /// </summary>
    public bool KeepSourceEncoding { get; init; }

    // Returns the merged output in the original detected source encoding.
    public byte[]? ToBytes() => Text is null
        ? null
        : KeepSourceEncoding
            ? PbSourceFile.FromMergedBuildFile(Text, SourceEncoding, SourceHasByteOrderMark)
            : PbSourceFile.FromMergedText(Text, SourceEncoding);
}
