using System.Buffers.Binary;
using System.Text;
using PrineVik.Core.Pbl;

namespace PrineVik.Tests;

/// <summary>
/// Builds small PBL libraries byte by byte for tests, in the layout PblContainer reads:
/// header, FRE* bitmap, NOD* nodes (root first), then DAT* chains; stored pointers count from
/// the library's start.
/// </summary>
/// <example>
/// <code>
/// var bytes = new PblBuilder(PblFlavour.Ansi)
///     .Add("w_main.srw", "forward\r\n", comment: "Main window")
///     .Add("w_main.win", new byte[700])
///     .Build();
/// File.WriteAllBytes(path, PblBuilder.AppendToExe(bytes)); // or builder.Write(path, inExe: true)
/// </code>
/// </example>
public sealed class PblBuilder(PblFlavour flavour)
{
    private const int Block = PblFormat.BlockSize;
    private readonly List<(string Name, byte[] Payload, string Comment, uint Modified)> _entries = [];

    /// <summary>Library comment written to the header.</summary>
    public string Comment { get; set; } = "";

    /// <summary>An entry whose data chain ends after its first DAT* block, short of its declared length.</summary>
    public string? BreakChainOf { get; set; }

    /// <summary>Entries per NOD*; further nodes hang off the root (left, right, then right of right).</summary>
    public int EntriesPerNode { get; set; } = int.MaxValue;

    private Encoding Text => flavour == PblFlavour.Unicode ? Encoding.Unicode : Encoding.Latin1;

    /// <summary>Adds an entry, written to the tree in the order added (not sorted).</summary>
    public PblBuilder Add(string name, byte[] payload, string comment = "", uint modified = 1_700_000_000)
    {
        _entries.Add((name, payload, comment, modified));
        return this;
    }

    public PblBuilder Add(string name, string source, string comment = "", uint modified = 1_700_000_000)
        => Add(name, Text.GetBytes(source), comment, modified);

    /// <summary>The library image.</summary>
    public byte[] Build()
    {
        var wide = flavour == PblFlavour.Unicode ? 2 : 1;
        var nodes = _entries.Chunk(Math.Max(1, EntriesPerNode)).ToList();
        if (nodes.Count == 0) nodes.Add([]);
        var root = PblFormat.RootNodeOffset(flavour);
        var image = new byte[root + nodes.Count * PblFormat.NodeSize];

        // Header: HDR*, product, version, created, two reserved bytes, comment, SCC offset/length.
        "HDR*"u8.CopyTo(image);
        Text.GetBytes("PowerBuilder").CopyTo(image, 4);
        Text.GetBytes(flavour == PblFlavour.Unicode ? "1000" : "0600").CopyTo(image, 4 + 14 * wide);
        U32(image, 4 + 18 * wide, 1_600_000_000);
        Text.GetBytes(Comment).CopyTo(image, 4 + 18 * wide + 6);

        var data = new List<byte>();
        var dataStart = image.Length;
        for (var n = 0; n < nodes.Count; n++)
        {
            var at = root + n * PblFormat.NodeSize;
            // Node 1 is the root's left child, node 2 its right child, every later node the right child of the one before.
            int Node(int index) => index < nodes.Count ? root + index * PblFormat.NodeSize : 0;
            "NOD*"u8.CopyTo(image.AsSpan(at));
            U32(image, at + 4, (uint)(n == 0 ? Node(1) : 0));
            U32(image, at + 8, (uint)(n == 0 ? 0 : n <= 2 ? root : Node(n - 1)));
            U32(image, at + 12, (uint)(n == 0 ? Node(2) : n >= 2 ? Node(n + 1) : 0));

            var position = PblFormat.NodeEntryAreaOffset;
            var bounds = new List<(string Name, int NameAt)>();
            foreach (var (name, payload, comment, modified) in nodes[n])
            {
                var chunk = at + position;
                var fixedLength = PblFormat.EntryFixedLen(flavour);
                var nameBytes = Text.GetBytes(name + "\0");
                var commentBytes = Text.GetBytes(comment);
                var stored = commentBytes.Concat(payload).ToArray();
                "ENT*"u8.CopyTo(image.AsSpan(chunk));
                Text.GetBytes(flavour == PblFlavour.Unicode ? "1000" : "0600").CopyTo(image, chunk + 4);
                var fields = chunk + fixedLength - 16;
                U32(image, fields, stored.Length == 0 ? 0 : (uint)(dataStart + data.Count));
                U32(image, fields + 4, (uint)stored.Length);
                U32(image, fields + 8, modified);
                U16(image, fields + 12, commentBytes.Length);
                U16(image, fields + 14, nameBytes.Length);
                nameBytes.CopyTo(image, chunk + fixedLength);
                bounds.Add((name, position + fixedLength));
                position += fixedLength + nameBytes.Length;
                AppendChain(data, dataStart, stored, broken: name == BreakChainOf);
            }
            var sorted = bounds.OrderBy(b => b.Name, PblNameComparer.Instance).ToList();
            BinaryPrimitives.WriteInt16LittleEndian(image.AsSpan(at + 16), (short)(PblFormat.NodeSize - position));
            U16(image, at + 18, sorted.Count == 0 ? 0 : sorted[^1].NameAt);
            U16(image, at + 20, nodes[n].Length);
            U16(image, at + 22, sorted.Count == 0 ? 0 : sorted[0].NameAt);
        }

        var library = image.Concat(data).ToArray();
        // FRE*: one bitmap block, every block of the library marked used, most significant bit first.
        var free = PblFormat.FreeOffset(flavour);
        "FRE*"u8.CopyTo(library.AsSpan(free));
        for (var b = 0; b < library.Length / Block; b++)
            library[free + 8 + b / 8] |= (byte)(0x80 >> (b % 8));
        return library;
    }

    /// <summary>Writes the library to <paramref name="path"/>, appended to a dummy executable when <paramref name="inExe"/>.</summary>
    public string Write(string path, bool inExe = false)
    {
        File.WriteAllBytes(path, inExe ? AppendToExe(Build()) : Build());
        return path;
    }

    /// <summary>A dummy executable (MZ, 2048 bytes), the library, then a TRL* block pointing at it.</summary>
    public static byte[] AppendToExe(byte[] library, int exeLength = 4 * Block)
    {
        var file = new byte[exeLength + library.Length + Block];
        "MZ"u8.CopyTo(file);
        library.CopyTo(file, exeLength);
        "TRL*"u8.CopyTo(file.AsSpan(exeLength + library.Length));
        U32(file, exeLength + library.Length + 4, (uint)exeLength);
        return file;
    }

    private static void AppendChain(List<byte> data, int dataStart, byte[] stored, bool broken)
    {
        for (var offset = 0; offset < stored.Length; offset += PblFormat.DataPayloadMax)
        {
            var block = new byte[Block];
            var length = Math.Min(PblFormat.DataPayloadMax, stored.Length - offset);
            "DAT*"u8.CopyTo(block);
            var last = offset + length >= stored.Length;
            U32(block, 4, last || broken ? 0 : (uint)(dataStart + data.Count + Block));
            U16(block, 8, length);
            stored.AsSpan(offset, length).CopyTo(block.AsSpan(PblFormat.DataHeaderSize));
            data.AddRange(block);
        }
    }

    private static void U32(byte[] buffer, int offset, uint value) => BinaryPrimitives.WriteUInt32LittleEndian(buffer.AsSpan(offset), value);

    private static void U16(byte[] buffer, int offset, int value) => BinaryPrimitives.WriteUInt16LittleEndian(buffer.AsSpan(offset), (ushort)value);
}
