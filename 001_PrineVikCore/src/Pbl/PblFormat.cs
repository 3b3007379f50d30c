namespace PrineVik.Core.Pbl;

/// <summary>
/// Format constants and chunk-length arithmetic. All sizes and the chunk-length
/// formula are shared by the ANSI and Unicode flavours; only NameLengthInBytes
/// and the header differ.
/// </summary>
public static class PblFormat
{
    public const int BlockSize = 512;
    /// <summary>
    /// A node spans six consecutive blocks, so node offsets advance in steps of 3072.
    /// </summary>
    public const int NodeSize = 3072;          // 6 sequential blocks
    public const int NodeBlockCount = NodeSize / BlockSize; // 6
    public const int NodeEntryAreaOffset = 32;
    /// <summary>
    /// 3072 minus the 32-byte node header leaves 3040 bytes for entry chunks.
    /// </summary>
    public const int NodeDataSize = NodeSize - NodeEntryAreaOffset; // 3040
    public const int DataHeaderSize = 10;
    /// <summary>
    /// Each data block carries a 10-byte header, so one block holds at most 502 payload bytes.
    /// </summary>
    public const int DataPayloadMax = BlockSize - DataHeaderSize; // 502
    public const int FreeHeaderSize = 8;
    /// <summary>
    /// Each free-map block covers (512-8)*8 = 4032 blocks; times 512 bytes that spans 2,064,384
    /// bytes.
    /// </summary>
    public const int FreeBits = (BlockSize - FreeHeaderSize) * 8; // 4032 bits per bitmap span
    public const long FreeSpanBytes = (long)BlockSize * FreeBits; // 2,064,384 bytes per bitmap span
    public const int EntryFixedLenAnsi = 24;
    /// <summary>
    /// The Unicode fixed prefix is 4 bytes longer than the ANSI one.
    /// </summary>
    public const int EntryFixedLenUnicode = 28;
    public const int AnsiHeaderSize = 512;
    public const int UnicodeHeaderSize = 1024;
    public const int AnsiFreeOffset = 512;
    /// <summary>
    /// Layout is header, free map, then root node: ANSI 512+512 puts the root at 1024.
    /// </summary>
    public const int AnsiRootNodeOffset = 1024;
    public const int UnicodeFreeOffset = 1024;
    /// <summary>
    /// Unicode header is 1024 bytes, so the free map and root each shift by 512.
    /// </summary>
    public const int UnicodeRootNodeOffset = 1536;
    /// <summary>
    /// 1024 + 3072 = 4096 ANSI; Unicode is 1536 + 3072 = 4608.
    /// </summary>
    public const int EmptyAnsiLibrarySize = 4096;   // header + free + root, no trailer
    public const int EmptyUnicodeLibrarySize = 4608;

    // Writer sanity limits on a writer-created library.
    public const int MaxPlausibleNameLength = 16000;
    /// <summary>
    /// Upper bound on the library comment length a writer accepts, in characters.
    /// </summary>
    public const int MaxLibraryCommentChars = 255;

    public static ReadOnlySpan<byte> SigHeader => "HDR*"u8;
    public static ReadOnlySpan<byte> SigFree => "FRE*"u8;
    public static ReadOnlySpan<byte> SigNode => "NOD*"u8;
    public static ReadOnlySpan<byte> SigEntry => "ENT*"u8;
    public static ReadOnlySpan<byte> SigData => "DAT*"u8;
    public static ReadOnlySpan<byte> SigTrailer => "TRL*"u8;

    /// <summary>
    /// Tells Unicode from ANSI by whether bytes alternate with zeros.
    /// </summary>
    public static ReadOnlySpan<byte> UnicodeMarker => [0x50, 0x00, 0x6F, 0x00]; // P\0o\0
    public static ReadOnlySpan<byte> AnsiMarker => [0x50, 0x6F, 0x77, 0x65];    // "Powe"

    /// <summary>Per-entry format (>=7) fixed prefix.</summary>
    public static int EntryFixedLen(PblFlavour flavour)
        => flavour == PblFlavour.Unicode ? EntryFixedLenUnicode : EntryFixedLenAnsi;

    public static int HeaderSize(PblFlavour flavour)
        => flavour == PblFlavour.Unicode ? UnicodeHeaderSize : AnsiHeaderSize;

    public static int FreeOffset(PblFlavour flavour)
        => flavour == PblFlavour.Unicode ? UnicodeFreeOffset : AnsiFreeOffset;

    public static int RootNodeOffset(PblFlavour flavour)
        => flavour == PblFlavour.Unicode ? UnicodeRootNodeOffset : AnsiRootNodeOffset;

    public static int EmptyLibrarySize(PblFlavour flavour)
        => flavour == PblFlavour.Unicode ? EmptyUnicodeLibrarySize : EmptyAnsiLibrarySize;

    /// <summary>Empty-library footprint in 512-byte blocks (8 ANSI, 9 Unicode).</summary>
    public static int EmptyLibraryBlocks(PblFlavour flavour) => EmptyLibrarySize(flavour) / BlockSize;

    /// <summary>Encoded name length in bytes including the terminator: (chars+1) ANSI, (chars+1)*2 Unicode.</summary>
    public static int NameLengthInBytes(string name, PblFlavour flavour)
        => flavour == PblFlavour.Unicode ? (name.Length + 1) * 2 : name.Length + 1;

    /// <summary>Per-entry format (>=7) chunk length.</summary>
    public static int ChunkLength(string name, PblFlavour flavour)
        => EntryFixedLen(flavour) + NameLengthInBytes(name, flavour);
}
