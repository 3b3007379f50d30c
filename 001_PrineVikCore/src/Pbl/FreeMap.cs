using System;
using System.Collections.Generic;
using System.Buffers.Binary;
namespace PrineVik.Core.Pbl;

/// <summary>
/// Block usage as read from a library's chain of free-space bitmap blocks.
/// </summary>
public sealed class FreeMap
{
    private readonly List<bool> _used = new();
    private readonly List<long> _bitmapBlockOffsets = new();

    private FreeMap(PblFlavour flavour, long containerStart)
    {
        Flavour = flavour;
        ContainerStart = containerStart;
    }

    public PblFlavour Flavour { get; }
    public long ContainerStart { get; }
    public int Capacity => _used.Count;
    public int BitmapBlockCount => _bitmapBlockOffsets.Count;
    /// <summary>
    /// Throws for an index at or beyond Capacity.
    /// </summary>
    public bool this[int blockIndex] => _used[blockIndex];

    /// <summary>
    /// Walks a clean container's FRE* chain. Each bitmap bit covers one block,
    /// most significant bit first: set = used.
    /// </summary>
    public static FreeMap Load(PblContainer container)
    {
        ArgumentNullException.ThrowIfNull(container);
        var map = new FreeMap(container.Flavour, container.ContainerStart);
        var buffer = new byte[PblFormat.BlockSize];
        var seen = new HashSet<long>();
        // A chain longer than its own file can describe only arises from corruption,
        // and without this bound one such file walks this loop until we run out of memory.
        var maxLength = (container.FileLength - container.ContainerStart + PblFormat.BlockSize - 1) / PblFormat.BlockSize / PblFormat.FreeBits + 1;

        var offset = container.FreeListHead;
        while (offset != 0)
        {
            // The seen set stops a cycle before it can loop forever.
            if (!seen.Add(offset)) throw new PblException("Cycle in FRE* chain.", offset);
            if (seen.Count > maxLength)
                throw new PblException($"FRE* chain is longer than the {maxLength} bitmap blocks a file this size needs.", offset);
            container.ReadExact(offset, buffer);
            if (!buffer.AsSpan(0, 4).SequenceEqual(PblFormat.SigFree)) throw new PblException("Bad FRE* signature.", offset);
            map._bitmapBlockOffsets.Add(offset);
            // The first 8 bytes hold the signature and the next-block offset; the rest are bits.
            for (var i = 0; i < PblFormat.BlockSize - 8; i++)
            {
                var b = buffer[8 + i];
                for (var bit = 7; bit >= 0; bit--)
                    map._used.Add((b & (1 << bit)) != 0);
            }
            // A next offset of zero ends the chain.
            offset = container.Rebase(BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(4)));
        }
        if (map._used.Count == 0) throw new PblException("Free bitmap chain is empty.");
        return map;
    }

    public long BitmapBlockOffset(int index) => _bitmapBlockOffsets[index];
}
