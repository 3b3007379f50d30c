namespace PrineVik.Core.Pbl;

/// <summary>One PBL B-tree leaf entry, decoded to value semantics.</summary>
public sealed record PblEntry
{
    /// <summary>
    /// Name as decoded from the node chunk; its encoded size is NameLengthBytes, not Name.Length.
    /// </summary>
    public required string Name { get; init; }
    /// <summary>Byte offset of this entry's comment + payload blocks within the library file.</summary>
    public required uint DataOffset { get; init; }
    /// <summary>Total on-disk byte length of the comment + payload runs (CommentLengthBytes + PayloadLength).</summary>
    public required uint DataLength { get; init; }
    /// <summary>File modification time as Unix epoch seconds.</summary>
    public required uint ModTimeUnix { get; init; }
    /// <summary>
    /// Bytes of the comment run that precede the payload within DataLength.
    /// </summary>
    public required int CommentLengthBytes { get; init; }
    /// <summary>Length-prefixed name length: chars+1 ASCII, (chars+1)*2 Unicode.</summary>
    public required int NameLengthBytes { get; init; }
    /// <summary>Offset of the containing node block (for splicing on write).</summary>
    public required long NodeOffset { get; init; }
    /// <summary>Offset of this chunk within the containing node block (for splicing on write).</summary>
    public required long EntryOffset { get; init; }

    /// <summary>Object payload length: DataLength minus the comment bytes.</summary>
    public int PayloadLength => (int)DataLength - CommentLengthBytes;

    /// <summary>
    /// Interprets ModTimeUnix as UTC seconds; a value of 0 yields the Unix epoch.
    /// </summary>
    public DateTimeOffset Modified => DateTimeOffset.FromUnixTimeSeconds(ModTimeUnix);

    /// <summary>
    /// Recomputed from Name on every access, so renaming an entry changes its kind.
    /// </summary>
    public PblEntryKind Kind => PblEntryClassifier.Classify(Name);

    /// <summary>
    /// Also derived from Name each time, e.g. "w_main.srw" gives "source/window".
    /// </summary>
    public string TypeLabel => PblEntryClassifier.TypeLabel(Name);

    /// <summary>Per-entry format >=7 chunk length.</summary>
    public int ChunkLength(PblFlavour flavour)
        => PblFormat.EntryFixedLen(flavour) + NameLengthBytes;
}
