namespace PrineVik.Core.Pbl;

/// <summary>
/// One decoded 3072-byte B-tree node. The detail fields (Left/Parent/Right/FreeSpace/LastNameOffset/FirstNameOffset)
/// are preserved raw so the node image can be recomputed losslessly.
/// </summary>
public sealed record PblNode
{
    /// <summary>Absolute library-file offset of the node's "NOD*" magic.</summary>
    public required long Offset { get; init; }
    /// <summary>Left child pointer (byte offset within the library file); 0 when absent.</summary>
    public required uint Left { get; init; }
    /// <summary>
    /// Parent and Right are raw file offsets like Left; kept as read for lossless rewrite.
    /// </summary>
    public required uint Parent { get; init; }
    public required uint Right { get; init; }
    /// <summary>Signed free-space counter (may be negative).</summary>
    public required short FreeSpace { get; init; }
    /// <summary>
    /// Raw name-offset fields, preserved verbatim rather than recomputed on read.
    /// </summary>
    public required ushort LastNameOffset { get; init; }
    /// <summary>
    /// Number of entries in this node.
    /// </summary>
    public required ushort EntryCount { get; init; }
    public required ushort FirstNameOffset { get; init; }
    public required IReadOnlyList<PblEntry> Entries { get; init; }
    /// <summary>Bytes consumed within the 3040-byte data area.</summary>
    public required int ConsumedBytes { get; init; }
}
