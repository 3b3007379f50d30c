using System.Buffers.Binary;
using System.Text;
using PrineVik.Core.Text;

namespace PrineVik.Core.Pbl;

/// <summary>
/// Read access to one PBL/PBD library: a file of its own, or a library appended to an .exe,
/// .dll or .bin and found through its TRL* trailer.
/// </summary>
/// <remarks>
/// Pointers stored inside the library (node links, data offsets, DAT* and FRE* next pointers)
/// count from the library's own start. Everything this class hands out is an absolute file
/// offset: the stored pointer plus <see cref="ContainerStart"/>; zero stays zero.
/// </remarks>
public sealed class PblContainer : IDisposable
{
    // Header fields after "HDR*": the product name ("PowerBuilder", 14 characters with padding),
    // the four-character format version, the creation time, two reserved bytes, the 256-character
    // library comment, then the SCC data offset and length. Unicode doubles every text field.
    private const int ProductOffset = 4;
    private const int ProductChars = 14;
    private const int VersionChars = 4;
    private const int CommentChars = 256;

    // Node header: NOD*, left, parent, right, free space, last name offset, entry count, first
    // name offset; the entry area starts at byte 32.
    private const int NodeLeft = 4, NodeParent = 8, NodeRight = 12, NodeFree = 16, NodeLast = 18,
        NodeCount = 20, NodeFirst = 22;

    private readonly FileStream _stream;
    private IReadOnlyList<PblEntry>? _sorted;

    private PblContainer(string path, FileStream stream, long start, PblOpenOptions options)
    {
        Path = path;
        _stream = stream;
        FileLength = stream.Length;
        ContainerStart = start;

        Span<byte> marker = stackalloc byte[4];
        ReadExact(start + ProductOffset, marker);
        Flavour = marker.SequenceEqual(PblFormat.UnicodeMarker) ? PblFlavour.Unicode
            : marker.SequenceEqual(PblFormat.AnsiMarker) ? PblFlavour.Ansi
            : throw new PblException("Unknown library flavour: the header names no PowerBuilder product.", start);

        TextEncoding = Flavour == PblFlavour.Unicode ? PbEncodings.Utf16 : options.AnsiEncoding ?? PbEncodings.Windows1252;
        RootNodeOffset = start + PblFormat.RootNodeOffset(Flavour);
        FreeListHead = start + PblFormat.FreeOffset(Flavour);
        Header = ReadHeader();
    }

    /// <summary>Opens a library file, or the library appended to an executable.</summary>
    /// <exception cref="PblException">The file holds no library this reader knows.</exception>
    public static PblContainer Open(string path, PblOpenOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(path);
        options ??= PblOpenOptions.Default;
        var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        try
        {
            var start = Locate(stream, options.TrailerScanLimit)
                ?? throw new PblException($"{System.IO.Path.GetFileName(path)} holds no HDR* header and no TRL* trailer.");
            return new PblContainer(path, stream, start, options);
        }
        catch
        {
            stream.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Whether the file holds a library: <see langword="null"/> when the file can't be read,
    /// <see langword="false"/> when it definitely holds none.
    /// </summary>
    public static bool? Probe(string path)
    {
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return Locate(stream, PblOpenOptions.Default.TrailerScanLimit) is not null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Whether the file's content holds a library, including one appended to an executable.</summary>
    public static bool IsContainer(string path) => Probe(path) == true;

    /// <summary>Entry-name order, the same as <see cref="PblNameComparer"/>.</summary>
    public static int Compare(string x, string y) => PblNameComparer.Instance.Compare(x, y);

    public string Path { get; }
    public PblFlavour Flavour { get; }
    public PblHeader Header { get; }
    /// <summary>File offset of the library's HDR*; non-zero for a library appended to another file.</summary>
    public long ContainerStart { get; }
    public bool IsEmbedded => ContainerStart != 0;
    public long FileLength { get; }
    public long RootNodeOffset { get; }
    public long FreeListHead { get; }
    public int EntryFixedLength => PblFormat.EntryFixedLen(Flavour);
    /// <summary>Decodes names, comments and source: UTF-16 for Unicode, else the ANSI code page.</summary>
    public Encoding TextEncoding { get; }
    /// <summary>A source library, whose objects may carry a <c>.bin</c> companion entry.</summary>
    public bool HoldsCompanions => SortedEntries.Any(e => e.Kind == PblEntryKind.Source);

    /// <summary>Every entry of the directory tree, in <see cref="PblNameComparer"/> order; read on first use.</summary>
    public IReadOnlyList<PblEntry> SortedEntries => _sorted ??= LoadEntries();

    /// <summary>The first entry whose name equals <paramref name="name"/> in <see cref="PblNameComparer"/> terms.</summary>
    public PblEntry? Find(string name)
    {
        var entries = SortedEntries;
        int low = 0, high = entries.Count;
        while (low < high)
        {
            var mid = (low + high) / 2;
            if (Compare(entries[mid].Name, name) < 0) low = mid + 1;
            else high = mid;
        }
        return low < entries.Count && Compare(entries[low].Name, name) == 0 ? entries[low] : null;
    }

    /// <summary>Throws when the entry's DAT* chain carries fewer bytes than the entry declares.</summary>
    public void EnsureComplete(PblEntry entry)
    {
        var length = ReadChain(entry).Length;
        if (length < entry.DataLength)
            throw new PblException($"Entry '{entry.Name}' is incomplete: its data chain carries {length} of {entry.DataLength} bytes.",
                entry.DataOffset);
    }

    /// <summary>The entry's comment and payload, as far as its data chain holds them.</summary>
    public PblEntryContent ReadEntry(PblEntry entry)
    {
        var data = ReadChain(entry);
        var commentLength = Math.Min(entry.CommentLengthBytes, data.Length);
        var comment = TextEncoding.GetString(data, 0, commentLength).TrimEnd('\0');
        return new PblEntryContent(comment, data[commentLength..]);
    }

    public byte[] ReadPayload(PblEntry entry) => ReadEntry(entry).Payload;

    /// <summary>Fills <paramref name="buffer"/> from the absolute file offset.</summary>
    /// <exception cref="PblException">The range runs outside the file.</exception>
    public void ReadExact(long offset, Span<byte> buffer)
    {
        if (offset < 0 || offset + buffer.Length > FileLength)
            throw new PblException($"Read of {buffer.Length} bytes runs past the end of the file.", offset);
        _stream.Position = offset;
        _stream.ReadExactly(buffer);
    }

    /// <summary>Decodes the NOD* block at the absolute offset, with its entry chunks.</summary>
    /// <exception cref="PblException">No NOD* there, or a chunk overruns the node.</exception>
    public PblNode ReadNode(long offset)
    {
        var block = new byte[PblFormat.NodeSize];
        ReadExact(offset, block);
        if (!block.AsSpan(0, 4).SequenceEqual(PblFormat.SigNode))
            throw new PblException("Bad NOD* signature.", offset);

        var count = U16(block, NodeCount);
        var fixedLength = EntryFixedLength;
        var dataAt = fixedLength - 16;
        var entries = new List<PblEntry>();
        var position = PblFormat.NodeEntryAreaOffset;
        // Chunks follow one another; a chunk without ENT* ends the list early.
        while (entries.Count < count && position + fixedLength <= PblFormat.NodeSize
               && block.AsSpan(position, 4).SequenceEqual(PblFormat.SigEntry))
        {
            var nameLength = U16(block, position + dataAt + 14);
            if (position + fixedLength + nameLength > PblFormat.NodeSize)
                throw new PblException("Entry chunk runs past the end of its node.", offset + position);
            entries.Add(new PblEntry
            {
                Name = TextEncoding.GetString(block, position + fixedLength, nameLength).Split('\0')[0],
                DataOffset = (uint)Rebase(U32(block, position + dataAt)),
                DataLength = U32(block, position + dataAt + 4),
                ModTimeUnix = U32(block, position + dataAt + 8),
                CommentLengthBytes = U16(block, position + dataAt + 12),
                NameLengthBytes = nameLength,
                NodeOffset = offset,
                EntryOffset = offset + position,
            });
            position += fixedLength + nameLength;
        }

        return new PblNode
        {
            Offset = offset,
            Left = (uint)Rebase(U32(block, NodeLeft)),
            Parent = (uint)Rebase(U32(block, NodeParent)),
            Right = (uint)Rebase(U32(block, NodeRight)),
            FreeSpace = BinaryPrimitives.ReadInt16LittleEndian(block.AsSpan(NodeFree)),
            LastNameOffset = U16(block, NodeLast),
            EntryCount = count,
            FirstNameOffset = U16(block, NodeFirst),
            Entries = entries,
            ConsumedBytes = position - PblFormat.NodeEntryAreaOffset,
        };
    }

    public void Dispose() => _stream.Dispose();

    /// <summary>A stored pointer as an absolute file offset; zero (no block) stays zero.</summary>
    internal long Rebase(long stored) => stored == 0 ? 0 : stored + ContainerStart;

    /// <summary>
    /// HDR* at the start of the file, or a TRL* within the scan limit from the end whose offset
    /// leads to one. Null when neither is there.
    /// </summary>
    private static long? Locate(FileStream stream, long scanLimit)
    {
        if (HeaderAt(stream, 0)) return 0;

        var window = (int)Math.Min(Math.Min(scanLimit, stream.Length), int.MaxValue);
        var tail = new byte[window];
        var tailStart = stream.Length - window;
        ReadAt(stream, tailStart, tail);
        var span = tail.AsSpan();
        for (var at = span.LastIndexOf(PblFormat.SigTrailer); at >= 0; at = span[..at].LastIndexOf(PblFormat.SigTrailer))
        {
            if (at + 8 > span.Length) continue;
            long start = BinaryPrimitives.ReadUInt32LittleEndian(span[(at + 4)..]);
            if (start < tailStart + at && HeaderAt(stream, start)) return start;
        }
        return null;
    }

    /// <summary>HDR* followed by the ANSI or Unicode product marker at the offset.</summary>
    private static bool HeaderAt(FileStream stream, long offset)
    {
        Span<byte> head = stackalloc byte[8];
        if (offset + head.Length > stream.Length) return false;
        ReadAt(stream, offset, head);
        return head[..4].SequenceEqual(PblFormat.SigHeader)
               && (head[4..].SequenceEqual(PblFormat.AnsiMarker) || head[4..].SequenceEqual(PblFormat.UnicodeMarker));
    }

    private static void ReadAt(FileStream stream, long offset, Span<byte> buffer)
    {
        stream.Position = offset;
        stream.ReadExactly(buffer);
    }

    private PblHeader ReadHeader()
    {
        var block = new byte[PblFormat.HeaderSize(Flavour)];
        ReadExact(ContainerStart, block);
        var width = Flavour == PblFlavour.Unicode ? 2 : 1;
        var at = ProductOffset + ProductChars * width;
        var version = Text(block, at, VersionChars * width);
        at += VersionChars * width;
        var created = U32(block, at);
        at += 4 + 2;
        var comment = Text(block, at, CommentChars * width);
        at += CommentChars * width;
        return new PblHeader
        {
            Version = version,
            CreatedUnix = created,
            Comment = comment,
            SccDataOffset = (uint)Rebase(U32(block, at)),
            SccDataLength = U32(block, at + 4),
        };
    }

    /// <summary>
    /// The entry's DAT* chain, comment and payload together: fragments are gathered until the
    /// next pointer is zero or the declared length is reached.
    /// </summary>
    private byte[] ReadChain(PblEntry entry)
    {
        using var data = new MemoryStream();
        var block = new byte[PblFormat.BlockSize];
        var seen = new HashSet<long>();
        var offset = (long)entry.DataOffset;
        while (offset != 0 && data.Length < entry.DataLength)
        {
            if (!seen.Add(offset)) throw new PblException($"Data chain of '{entry.Name}' revisits a block.", offset);
            ReadExact(offset, block);
            if (!block.AsSpan(0, 4).SequenceEqual(PblFormat.SigData))
                throw new PblException($"Data chain of '{entry.Name}' leads to a block that is not a DAT*.", offset);
            var fragment = U16(block, 8);
            if (fragment > PblFormat.DataPayloadMax)
                throw new PblException($"DAT* declares {fragment} bytes, more than a block holds.", offset);
            data.Write(block, PblFormat.DataHeaderSize, fragment);
            offset = Rebase(U32(block, 4));
        }
        data.SetLength(Math.Min(data.Length, entry.DataLength));
        return data.ToArray();
    }

    /// <summary>Walks the directory tree from the root through every Left and Right link.</summary>
    private List<PblEntry> LoadEntries()
    {
        var entries = new List<PblEntry>();
        var seen = new HashSet<long>();
        var pending = new Stack<long>();
        pending.Push(RootNodeOffset);
        while (pending.Count > 0)
        {
            var offset = pending.Pop();
            if (offset == 0) continue;
            if (!seen.Add(offset)) throw new PblException("Directory tree contains a cycle.", offset);
            var node = ReadNode(offset);
            entries.AddRange(node.Entries);
            pending.Push(node.Right);
            pending.Push(node.Left);
        }
        // A stable sort, so names equal in entry order keep their tree order.
        return entries.OrderBy(e => e.Name, PblNameComparer.Instance).ToList();
    }

    private string Text(byte[] block, int offset, int length)
        => TextEncoding.GetString(block, offset, length).Split('\0')[0];

    private static uint U32(byte[] block, int offset) => BinaryPrimitives.ReadUInt32LittleEndian(block.AsSpan(offset));

    private static ushort U16(byte[] block, int offset) => BinaryPrimitives.ReadUInt16LittleEndian(block.AsSpan(offset));
}
