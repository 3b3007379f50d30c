/*
 * Checks a PBL container's structure and gathers every problem as a coded finding instead of
 * stopping at the first. Validate marks the header and free-map head as occupied, checks the fixed
 * signatures, walks the node tree, checks each node's counters and name bounds, then each entry's
 * lengths and, optionally, its data chain. Every block reached along the way goes into one shared
 * set. The bitmap comparison therefore runs last, once nodes and chains have added their blocks.
 * The report counts as valid only when no finding has Error severity.
 */
using System.Buffers.Binary;
using static PrineVik.Core.Pbl.PblFormat;

namespace PrineVik.Core.Pbl;

/// <summary>
/// One problem found. Offset is the file position it concerns and Entry the entry name; either is
/// null when the check has no position or entry to name.
/// </summary>
public sealed record PblFinding(
    string Code,
    PblFindingSeverity Severity,
    string Message,
    long? Offset = null,
    string? Entry = null);

public sealed record PblValidationReport(IReadOnlyList<PblFinding> Findings)
{
    /// <summary>
    /// Both counts are recomputed by enumerating Findings on each access; nothing is cached.
    /// </summary>
    public int ErrorCount => Findings.Count(f => f.Severity == PblFindingSeverity.Error);
    public int WarningCount => Findings.Count(f => f.Severity == PblFindingSeverity.Warning);
    /// <summary>
    /// Warnings alone never make a report invalid.
    /// </summary>
    public bool IsValid => ErrorCount == 0;
}

public sealed record PblValidationOptions
{
    /// <summary>Reconstruct every entry's data chain, the one expensive part of validation.</summary>
    public bool CheckChains { get; init; } = true;

    /// <summary>
    /// Compare the free bitmap against the blocks the directory tree actually reaches. A writer
    /// overwrites whatever the bitmap calls free, so a stale one corrupts quietly.
    /// </summary>
    public bool CheckBitmap { get; init; } = true;

    /// <summary>
    /// Shared instance with both checks on, used by Validate when the caller passes null.
    /// </summary>
    public static PblValidationOptions Default { get; } = new();
}

/// <summary>
/// Structural validation. Distinct from a full load: this reports every problem it can find
/// rather than stopping at the first one, and it reconstructs each entry's data chain rather
/// than trusting the length recorded in the entry.
/// </summary>
public static class PblValidator
{
    public static PblValidationReport Validate(PblContainer container,
        PblValidationOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(container);
        // A null options argument means both chain and bitmap checks run.
        options ??= PblValidationOptions.Default;

        var findings = new List<PblFinding>();
        var usedBlocks = new HashSet<long>();
        // The fixed blocks go in before the walk, so the bitmap check also expects the header and
        // free-map head to be marked.
        MarkFixedBlocks(container, usedBlocks);

        CheckStructure(container, findings);
        // WalkNodes adds each parsed node's blocks to usedBlocks. Nodes that fail alignment,
        // signature or parsing are left out of every later check.
        var nodes = WalkNodes(container, findings, usedBlocks);

        foreach (var node in nodes)
            CheckNode(container, node, findings);

        // Shared across every entry and mapping a chain block offset to the first entry name that
        // claimed it, so CHAIN_SHARED can name the other owner.
        var seenChains = new Dictionary<long, string>();
        foreach (var node in nodes)
            foreach (var entry in node.Entries)
                CheckEntry(container, entry, findings, options, usedBlocks, seenChains);

        var entries = nodes.SelectMany(node => node.Entries).ToList();
        // A library counts as compiled if it has the .pbd extension, or if it has at least one
        // entry and none is Source. An empty library with another extension is never treated as
        // compiled.
        var looksCompiled = string.Equals(Path.GetExtension(container.Path), ".pbd",
                StringComparison.OrdinalIgnoreCase)
            || (entries.Count > 0 && entries.TrueForAll(e => e.Kind != PblEntryKind.Source));
        // With CheckChains off, data blocks never reach usedBlocks, so this comparison covers only
        // header, node and bitmap blocks.
        if (options.CheckBitmap)
            CheckBitmap(container, findings, usedBlocks, looksCompiled);

        return new PblValidationReport(findings);
    }

    private static void CheckStructure(PblContainer container, List<PblFinding> findings)
    {
        if (!HasSignature(container, container.ContainerStart, SigHeader))
            findings.Add(new("HDR_SIGNATURE", PblFindingSeverity.Error,
                "HDR* signature missing at the container base.", container.ContainerStart));

        if (!HasSignature(container, container.RootNodeOffset, SigNode))
            findings.Add(new("ROOT_NODE_SIGNATURE", PblFindingSeverity.Error,
                "Root node does not carry a NOD* signature at its fixed offset.",
                container.RootNodeOffset));

        if (!HasSignature(container, container.FreeListHead, SigFree))
            findings.Add(new("FREE_SIGNATURE", PblFindingSeverity.Error,
                "Free bitmap head does not carry a FRE* signature.", container.FreeListHead));

        // The source-control pointer is checked only when the header says the data exists.
        if (container.Header.HasSccData && !HasSignature(container, container.Header.SccDataOffset,
                SigData))
            findings.Add(new("POINTER_SIGNATURE", PblFindingSeverity.Error,
                "Header points at a source-control chain that does not start with DAT*.",
                container.Header.SccDataOffset));
    }

    /// <summary>The blocks the header and free map themselves occupy.</summary>
    private static void MarkFixedBlocks(PblContainer container, HashSet<long> usedBlocks)
    {
        var header = container.ContainerStart;
        // The header can span several blocks; every 512-byte step from the container start up to
        // the flavour's header size is marked.
        for (var offset = header; offset < header + HeaderSize(container.Flavour); offset += PblFormat.BlockSize)
            usedBlocks.Add(offset);
        usedBlocks.Add(container.FreeListHead);
    }

    private static List<PblNode> WalkNodes(PblContainer container, List<PblFinding> findings,
        HashSet<long> usedBlocks)
    {
        var nodes = new List<PblNode>();
        var seenNodes = new HashSet<long>();
        var pending = new Stack<long>();
        // An explicit stack replaces recursion, so a deep or cyclic tree cannot exhaust the call
        // stack.
        pending.Push(container.RootNodeOffset);

        while (pending.Count > 0)
        {
            var offset = pending.Pop();
            // Zero is the "no child" pointer and is skipped silently. An offset already in
            // seenNodes fails both Add calls and is reported as a cycle. This also happens when
            // two parents point at the same node.
            if (offset == 0 || !seenNodes.Add(offset)) {
                if (offset != 0 && !seenNodes.Add(offset))
                    findings.Add(new("NODE_CYCLE", PblFindingSeverity.Error,
                        "Node reached twice — the directory tree contains a cycle.", offset));
                continue;
            }
            // Alignment is checked before any read, so a misaligned pointer is reported once and
            // its subtree is not followed.
            if (offset % PblFormat.BlockSize != 0)
            {
                findings.Add(new("OFFSET_ALIGNMENT", PblFindingSeverity.Error,
                    "Node offset is not a multiple of 512.", offset));
                continue;
            }
            if (!HasSignature(container, offset, SigNode))
            {
                findings.Add(new("POINTER_SIGNATURE", PblFindingSeverity.Error,
                    "A node pointer leads to a block that is not a NOD*.", offset));
                continue;
            }

            PblNode node;
            try { node = container.ReadNode(offset); }
            catch (PblException exception)
            {
                findings.Add(new("NODE_PARSE", PblFindingSeverity.Error, exception.Message, offset));
                continue;
            }

            nodes.Add(node);
            // A node occupies NodeBlockCount consecutive blocks, and all of them count as used.
            for (var block = 0; block < PblFormat.NodeBlockCount; block++)
                usedBlocks.Add(offset + block * PblFormat.BlockSize);

            // Right is pushed before Left, so the left subtree is popped and visited first.
            pending.Push(node.Right);
            pending.Push(node.Left);
        }

        return nodes;
    }

    private static void CheckNode(PblContainer container, PblNode node, List<PblFinding> findings)
    {
        // Free space must equal 3040 minus the bytes the parsed entries consume. For example, 1000
        // consumed bytes imply 2040, and a stored value outside 0..3040 is flagged even when it
        // matches.
        var expectedFree = 3040 - node.ConsumedBytes;
        if (node.FreeSpace is < 0 or > 3040 || node.FreeSpace != expectedFree)
            findings.Add(new("NODE_FREE_SPACE", PblFindingSeverity.Error,
                $"free_space is {node.FreeSpace} but the entries consume {node.ConsumedBytes} bytes, "
                + $"which implies {expectedFree}.", node.Offset));

        if (node.EntryCount != node.Entries.Count)
            findings.Add(new("NODE_ENTRY_COUNT", PblFindingSeverity.Error,
                $"entry_count is {node.EntryCount} but {node.Entries.Count} chunks were parsed.",
                node.Offset));

        // A node without entries has no names, so its first and last offsets are not checked.
        if (node.Entries.Count == 0)
            return;

        CheckBound(container, node, node.FirstNameOffset, isFirst: true, findings);
        CheckBound(container, node, node.LastNameOffset, isFirst: false, findings);
    }

    private static void CheckBound(PblContainer container, PblNode node, ushort boundOffset,
        bool isFirst, List<PblFinding> findings)
    {
        var label = isFirst ? "first_offset" : "last_offset";

        // The bound is relative to the node's start and must fall in the entry area, from
        // NodeEntryAreaOffset up to but not including NodeSize.
        if (boundOffset < PblFormat.NodeEntryAreaOffset || boundOffset >= PblFormat.NodeSize)
        {
            findings.Add(new("NODE_BOUND_OFFSET", PblFindingSeverity.Error,
                $"{label} ({boundOffset}) is outside the entry area.", node.Offset));
            return;
        }

        var fixedLen = container.EntryFixedLength;
        // A bound points at the name field, which follows the fixed-length part of an entry. An
        // entry therefore matches when its offset within the node plus EntryFixedLength equals the
        // bound.
        var entry = node.Entries.FirstOrDefault(e =>
            e.EntryOffset - node.Offset + fixedLen == boundOffset);

        if (entry == null)
        {
            findings.Add(new("NODE_BOUND_OFFSET", PblFindingSeverity.Error,
                $"{label} ({boundOffset}) does not land on the name field of any chunk in this node.",
                node.Offset));
            return;
        }

        // The expected name is the minimum or maximum under PblNameComparer. Equality with the
        // pointed-at name is tested with PblContainer.Compare, so duplicates that compare equal
        // pass.
        var actual = isFirst
            ? node.Entries.MinBy(e => e.Name, PblNameComparer.Instance)!.Name
            : node.Entries.MaxBy(e => e.Name, PblNameComparer.Instance)!.Name;

        if (PblContainer.Compare(entry.Name, actual) != 0)
        {
            var which = isFirst ? "alphabetically first" : "alphabetically last";
            findings.Add(new("NODE_BOUND_ORDER", PblFindingSeverity.Error,
                $"{label} points at '{entry.Name}' but the {which} entry in this node is '{actual}'.",
                node.Offset));
        }
    }

    private static void CheckEntry(PblContainer container, PblEntry entry, List<PblFinding> findings,
        PblValidationOptions options, HashSet<long> usedBlocks, Dictionary<long, string> seenChains)
    {
        // name_len must lie in 1..16000. Zero and negative values are out of range.
        if (entry.NameLengthBytes <= 0 || entry.NameLengthBytes > 16000)
            findings.Add(new("ENTRY_NAME_LENGTH", PblFindingSeverity.Error,
                $"name_len {entry.NameLengthBytes} is out of range.", entry.EntryOffset, entry.Name));

        // The comment is counted against the entry's declared DataLength, not against the
        // reconstructed chain.
        if (entry.CommentLengthBytes > entry.DataLength)
            findings.Add(new("ENTRY_COMMENT_LENGTH", PblFindingSeverity.Error,
                $"Comment length {entry.CommentLengthBytes} exceeds the chain length "
                + $"{entry.DataLength}.", entry.EntryOffset, entry.Name));

        // In a Unicode library both lengths must be even, as each character takes two bytes.
        if (container.Flavour == PblFlavour.Unicode)
        {
            if (entry.NameLengthBytes % 2 != 0)
                findings.Add(new("ENTRY_UNICODE_PARITY", PblFindingSeverity.Error,
                    "name_len must be even in a Unicode library.", entry.EntryOffset, entry.Name));
            if (entry.CommentLengthBytes % 2 != 0)
                findings.Add(new("ENTRY_UNICODE_PARITY", PblFindingSeverity.Error,
                    "Comment byte length must be even in a Unicode library.", entry.EntryOffset,
                    entry.Name));
        }

        if (!options.CheckChains)
            return;
        CheckChain(container, entry, findings, usedBlocks, seenChains);
    }

    private static void CheckChain(PblContainer container, PblEntry entry, List<PblFinding> findings,
        HashSet<long> usedBlocks, Dictionary<long, string> seenChains)
    {
        // A zero data offset means no chain; it is consistent only when the declared length is
        // also zero.
        if (entry.DataOffset == 0)
        {
            if (entry.DataLength != 0)
                findings.Add(new("CHAIN_LENGTH", PblFindingSeverity.Error,
                    $"Entry declares {entry.DataLength} bytes but has no data chain.",
                    entry.EntryOffset, entry.Name));
            return;
        }

        // One block-sized buffer is reused for every block in the chain.
        var buffer = new byte[PblFormat.BlockSize];
        var visited = new HashSet<long>();
        var payload = 0L;
        var offset = (long)entry.DataOffset;

        // Each failure below returns at once, so the final length comparison runs only for a chain
        // that ends cleanly at a zero pointer.
        while (offset != 0)
        {
            if (offset % PblFormat.BlockSize != 0)
            {
                findings.Add(new("OFFSET_ALIGNMENT", PblFindingSeverity.Error,
                    "Data chain offset is not a multiple of 512.", offset, entry.Name));
                return;
            }
            // visited catches a loop within this chain. seenChains catches a block that an earlier
            // entry's chain already claimed.
            if (!visited.Add(offset))
            {
                findings.Add(new("CHAIN_CYCLE", PblFindingSeverity.Error,
                    "Data chain revisits a block.", offset, entry.Name));
                return;
            }
            if (seenChains.TryGetValue(offset, out var other))
            {
                findings.Add(new("CHAIN_SHARED", PblFindingSeverity.Error,
                    $"Data chain reaches a block that belongs to '{other}'.", offset, entry.Name));
                return;
            }
            // The block is claimed before it is read. A block that later fails its read or
            // signature still counts as owned, so a second entry reaching it gets CHAIN_SHARED.
            seenChains[offset] = entry.Name;

            try { container.ReadExact(offset, buffer); }
            catch (PblException exception)
            {
                findings.Add(new("CHAIN_READ", PblFindingSeverity.Error, exception.Message,
                    offset, entry.Name));
                return;
            }

            if (!buffer.AsSpan(0, 4).SequenceEqual(SigData))
            {
                findings.Add(new("POINTER_SIGNATURE", PblFindingSeverity.Error,
                    "Data chain leads to a block that is not a DAT*.", offset, entry.Name));
                return;
            }

            // Only blocks that carry a DAT* signature are recorded as in use.
            usedBlocks.Add(offset);

            // Each DAT* block holds its fragment length as a little-endian 16-bit value at byte 8
            // and the next block pointer as a 32-bit value at byte 4. The pointer goes through
            // Rebase before it is followed.
            var fragment = BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(8));
            if (fragment > PblFormat.DataPayloadMax)
            {
                findings.Add(new("CHAIN_BLOCK_LENGTH", PblFindingSeverity.Error,
                    $"DAT* declares {fragment} payload bytes, more than the {PblFormat.DataPayloadMax} a "
                    + $"block holds.", offset, entry.Name));
                return;
            }
            // The fragments are summed. Blocks of 500 and 200 bytes give 700, which must match
            // DataLength.
            payload += fragment;
            offset = container.Rebase(BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(4)));
        }

        if (payload != entry.DataLength)
            findings.Add(new("CHAIN_LENGTH", PblFindingSeverity.Error,
                $"Chain carries {payload} bytes but the entry declares {entry.DataLength}.",
                entry.DataOffset, entry.Name));
    }

    private static void CheckBitmap(PblContainer container, List<PblFinding> findings,
        HashSet<long> usedBlocks, bool compiled)
    {
        FreeMap map;
        try { map = FreeMap.Load(container); }
        catch (PblException exception)
        {
            findings.Add(new("BITMAP_READ", PblFindingSeverity.Error, exception.Message,
                container.FreeListHead));
            return;
        }

        // The bitmap's own blocks are added here because they are known only after loading. This
        // happens before the counts below are taken.
        for (var i = 0; i < map.BitmapBlockCount; i++)
            usedBlocks.Add(map.BitmapBlockOffset(i));

        // Rounds the container's length up to whole blocks. For example, 1025 bytes with 512-byte
        // blocks gives (1025 + 511) / 512 = 3, so bits 3 and up describe blocks past the end.
        var eof = (container.FileLength - container.ContainerStart + PblFormat.BlockSize - 1) / PblFormat.BlockSize;
        var beyond = 0;
        for (var i = 0; i < map.Capacity; i++)
            if (map[i] && i >= eof)
                beyond++;
        if (beyond > 0)
            findings.Add(new("BITMAP_BEYOND_EOF", PblFindingSeverity.Warning,
                $"{beyond} bitmap bits are set for blocks past end of file.",
                container.FreeListHead));

        var used = 0;
        var firstUsed = long.MaxValue;
        foreach (var offset in usedBlocks)
        {
            if (offset < container.ContainerStart)
                continue;
            // Bit index of a block. With the container at 0x1000, the block at 0x1400 is bit 2. A
            // reachable block whose bit is clear, or lies past Capacity, is counted in used, and
            // the lowest such offset is kept for the finding.
            var bit = (offset - container.ContainerStart) / PblFormat.BlockSize;
            if (bit >= map.Capacity || !map[(int)bit])
            {
                firstUsed = Math.Min(firstUsed, offset);
                used++;
            }
        }

        // Blocks before the container start belong to the file this library is appended to;
        // they lie outside the map.
        var beforeContainer = 0;
        var firstBefore = long.MaxValue;
        foreach (var offset in usedBlocks)
            if (offset < container.ContainerStart)
            {
                firstBefore = Math.Min(firstBefore, offset);
                beforeContainer++;
            }
        if (beforeContainer > 0)
            findings.Add(new("BLOCK_BEFORE_CONTAINER", PblFindingSeverity.Error,
                $"{beforeContainer} blocks in use lie before the library starts at "
                + $"0x{container.ContainerStart:X}, in the file it is appended to.", firstBefore));

        var markedUsed = 0;
        for (var i = 0; i < map.Capacity; i++)
            if (map[i])
                markedUsed++;

        // A compiled library whose bitmap marks no more than an empty library's blocks was
        // never maintained; that is reported as a warning rather than as damage.
        var initialMarks = PblFormat.EmptyLibraryBlocks(container.Flavour);
        // Requires unmarked reachable blocks, a compiled library, at least one set bit, and every
        // bit from EmptyLibraryBlocks onward clear. When this holds, the early return skips the
        // unmarked-block error and the count warning.
        var neverMaintained = used > 0 && compiled && markedUsed > 0
            && Enumerable.Range(initialMarks, Math.Max(0, map.Capacity - initialMarks))
                .All(i => !map[i]);
        if (neverMaintained)
        {
            findings.Add(new("BITMAP_UNMAINTAINED", PblFindingSeverity.Warning,
                $"The bitmap marks only the blocks of an empty library, and {used} blocks are in "
                + "use: it was never maintained. A compiled library is not written block by "
                + "block, so this is not damage.", firstUsed));
            return;
        }
        if (used > 0)
            findings.Add(new("BITMAP_UNMARKED_BLOCK", PblFindingSeverity.Error,
                $"{used} blocks are in use by the directory but are marked free in the bitmap — "
                + "a stale bitmap will let the next writer overwrite live data.", firstUsed));

        // usedBlocks also holds blocks before the container, which the bitmap cannot mark, so
        // those raise this count too.
        if (markedUsed < usedBlocks.Count)
            findings.Add(new("BITMAP_COUNT", PblFindingSeverity.Warning,
                $"Bitmap marks {markedUsed} blocks used but {usedBlocks.Count} are reachable.",
                container.FreeListHead));
    }

    private static bool HasSignature(PblContainer container, long offset, ReadOnlySpan<byte> signature)
    {
        // Out-of-range offsets and read failures both yield false, so a bad pointer becomes a
        // finding and not an exception.
        if (offset < 0 || offset + 4 > container.FileLength)
            return false;
        Span<byte> buffer = stackalloc byte[4];
        try { container.ReadExact(offset, buffer); }
        catch (PblException) { return false; }
        return buffer.SequenceEqual(signature);
    }
}
