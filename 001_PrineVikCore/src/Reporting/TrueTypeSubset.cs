/*
 * Builds a TrueType font subset and the matching PDF font values for the characters in a set of
 * strings. The constructor copies each table from the source font and picks a Unicode cmap
 * subtable. It numbers the distinct code points as CIDs from 1 and keeps their glyphs, glyph 0,
 * and every component of composite glyphs. It then renumbers the kept glyphs in ascending order
 * and uses that remap to write the subset font, CID-to-GID map, widths, ToUnicode CMap and scaled
 * metrics. Encode, AdvanceEm and HasGlyph read the same parsed tables and CID numbering
 * afterwards.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Text;

namespace PrineVik.Core.Reporting;

/// <summary>
/// TrueType subsets holding only the glyphs the PDF report uses.
/// </summary>
internal sealed class TrueTypeSubset
{
    /// <summary>Subset font bytes for /FontFile2.</summary>
    public byte[] FontBytes { get; }

    /// <summary>CID-to-subset-GID map for /CIDToGIDMap. Index 0 is no-glyph.</summary>
    public byte[] CidToGid { get; }

    /// <summary>Widths for CIDs 1..N, scaled to 1000 units per em.</summary>
    public string Widths { get; }

    /// <summary>ToUnicode CMap for extraction of the rendered text.</summary>
    public string ToUnicode { get; }

    /// <summary>/FontBBox values after applying the PDF scale.</summary>
    public string Bounds { get; }

    /// <summary>Hhea ascent after applying the PDF scale.</summary>
    public int Ascent { get; }

    /// <summary>Hhea descent after applying the PDF scale.</summary>
    public int Descent { get; }

    /// <summary>
    /// Copies of every source table keyed by four-character tag; BuildFont clones from these, so
    /// they stay as read.
    /// </summary>
    private readonly Dictionary<string, byte[]> _tables = new();
    private readonly byte[] _cmap;
    private readonly int _cmapOffset;
    /// <summary>
    /// Stays 0 until a format 4 or 12 subtable is chosen; _cmapOffset is that subtable's start
    /// within _cmap.
    /// </summary>
    private readonly int _cmapFormat;
    /// <summary>
    /// One entry more than the glyph count, so glyph g spans _locations[g] to _locations[g + 1] in
    /// glyf.
    /// </summary>
    private readonly int[] _locations;
    private readonly int _metricsCount;
    private readonly int _units;
    /// <summary>
    /// CIDs run from 1 in ascending code point order.
    /// </summary>
    private readonly Dictionary<int, ushort> _cids;
    private readonly int[] _characters;

    public TrueTypeSubset(byte[] font, IEnumerable<string> text)
    {
        // numTables sits at offset 4, and each 16-byte directory record from offset 12 holds tag,
        // checksum, offset and length; a repeated tag makes Add throw.
        var tables = BinaryPrimitives.ReadUInt16BigEndian(font.AsSpan(4));
        for (var i = 0; i < tables; i++)
        {
            var entry = 12 + i * 16;
            var tag = Encoding.ASCII.GetString(font, entry, 4);
            var offset = checked((int)U32(font, entry + 8));
            var length = checked((int)U32(font, entry + 12));
            _tables.Add(tag, font.AsSpan(offset, length).ToArray());
        }

        var head = _tables["head"];
        _units = U16(head, 18);
        _metricsCount = U16(_tables["hhea"], 34);
        _locations = new int[U16(_tables["maxp"], 4) + 1];
        // head's indexToLocFormat at offset 50 selects short loca entries, stored halved and
        // doubled here, or 32-bit entries read as they are.
        for (var i = 0; i < _locations.Length; i++)
            _locations[i] = I16(head, 50) == 0 ? U16(_tables["loca"], i * 2) * 2 : checked((int)U32(_tables["loca"], i * 4));

        _cmap = _tables["cmap"];
        // Only Unicode subtables count: platform 0, or platform 3 with encoding 1 or 10. Format 12
        // replaces any earlier pick, while format 4 is taken only when nothing is chosen yet, so a
        // font with both uses format 12.
        for (var i = 0; i < U16(_cmap, 2); i++)
        {
            var record = 4 + i * 8;
            var platform = U16(_cmap, record);
            var encoding = U16(_cmap, record + 2);
            if (platform == 0 || platform == 3 && (encoding == 1 || encoding == 10))
            {
                var offset = checked((int)U32(_cmap, record + 4));
                var format = U16(_cmap, offset);
                if (format == 12 || format == 4 && _cmapFormat == 0)
                {
                    _cmapOffset = offset;
                    _cmapFormat = format;
                }
            }
        }
        if (_cmapFormat == 0)
            throw new InvalidDataException("The PDF font has no Unicode cmap format 4 or 12.");

        // For "ba" this gives [0x61, 0x62], so 'a' gets CID 1 and 'b' CID 2; the cap keeps every
        // CID within two bytes.
        _characters = text.SelectMany(s => s.EnumerateRunes()).Select(r => r.Value).Distinct().Order().ToArray();
        if (_characters.Length > 0xFFFF)
            throw new InvalidDataException("Too many distinct characters in the PDF.");
        _cids = _characters.Select((c, i) => (c, checked((ushort)(i + 1)))).ToDictionary(p => p.c, p => p.Item2);

        // Glyph 0 is always kept. The queue walks composite glyphs so their components, and
        // components of those, are kept too; Add's result stops a glyph being queued twice.
        var glyphs = new SortedSet<int> { 0 };
        foreach (var character in _characters)
            glyphs.Add(Glyph(character));
        var queue = new Queue<int>(glyphs);
        while (queue.TryDequeue(out var glyph))
            foreach (var position in ComponentPositions(GlyphData(glyph)))
            {
                var next = U16(GlyphData(glyph), position);
                if (glyphs.Add(next)) queue.Enqueue(next);
            }
        // New ids follow ascending old ids: keeping {0, 36, 68} gives 0→0, 36→1, 68→2.
        var remap = glyphs.Select((g, i) => (g, checked((ushort)i))).ToDictionary(p => p.g, p => p.Item2);

        FontBytes = BuildFont(glyphs, remap);
        // Two bytes per CID, including CID 0, whose slot stays zero. Widths lists advances from
        // CID 1 in the same order.
        CidToGid = new byte[(_characters.Length + 1) * 2];
        var widths = new StringBuilder("1 [");
        foreach (var character in _characters)
        {
            var glyph = Glyph(character);
            Put16(CidToGid, _cids[character] * 2, remap[glyph]);
            widths.Append(Scale(Advance(glyph))).Append(' ');
        }
        Widths = widths.Append(']').ToString();
        ToUnicode = BuildToUnicode();
        // head stores xMin, yMin, xMax and yMax as signed values from offset 36; hhea's ascender
        // and descender are at 4 and 6.
        Bounds = string.Join(' ', Enumerable.Range(0, 4).Select(i => Scale(I16(head, 36 + i * 2)).ToString(CultureInfo.InvariantCulture)));
        Ascent = Scale(I16(_tables["hhea"], 4));
        Descent = Scale(I16(_tables["hhea"], 6));
    }

    /// <summary>
    /// A rune that was not in the construction text makes the dictionary lookup throw
    /// KeyNotFoundException.
    /// </summary>
    public string Encode(string text) => string.Concat(text.EnumerateRunes().Select(r => _cids[r.Value].ToString("X4", CultureInfo.InvariantCulture)));

    public double AdvanceEm(Rune rune) => (double)Advance(Glyph(rune.Value)) / _units;

    public bool HasGlyph(Rune rune) => Glyph(rune.Value) != 0;

    /// <summary>
    /// With unitsPerEm 2048, an advance of 1229 becomes 1229000 / 2048 = 600.09, rounded to 600.
    /// </summary>
    private int Scale(int value) => (int)Math.Round(value * 1000.0 / _units);

    /// <summary>
    /// Glyphs past the last advance-and-bearing pair share that pair's advance, so the index is
    /// clamped.
    /// </summary>
    private int Advance(int glyph) => U16(_tables["hmtx"], Math.Min(glyph, _metricsCount - 1) * 4);

    /// <summary>
    /// Returns a copy, so callers can rewrite component ids without changing the source glyf; a
    /// glyph with no outline gives an empty array.
    /// </summary>
    private byte[] GlyphData(int glyph) => _tables["glyf"].AsSpan(_locations[glyph], _locations[glyph + 1] - _locations[glyph]).ToArray();

    private int Glyph(int character)
    {
        var table = _cmapOffset;
        if (_cmapFormat == 12)
        {
            // Format 12 groups start at byte 16, 12 bytes each (start code, end code, start
            // glyph), and are searched in binary halves; inside a group the glyph is the start
            // glyph plus the character's distance from the start code.
            var low = 0;
            var high = checked((int)U32(_cmap, table + 12)) - 1;
            while (low <= high)
            {
                var middle = low + (high - low) / 2;
                var record = table + 16 + middle * 12;
                if (character < U32(_cmap, record)) high = middle - 1;
                else if (character > U32(_cmap, record + 4)) low = middle + 1;
                else return checked((int)(U32(_cmap, record + 8) + character - U32(_cmap, record)));
            }
            return 0;
        }
        if (character > 0xFFFF)
            return 0;

        // segCountX2 is halved. The endCode, startCode, idDelta and idRangeOffset arrays follow,
        // with a two-byte pad after endCode. The first segment whose end is at or above the
        // character decides, and a start above it means unmapped.
        var segments = U16(_cmap, table + 6) / 2;
        var end = table + 14;
        var start = end + segments * 2 + 2;
        var delta = start + segments * 2;
        var range = delta + segments * 2;
        for (var i = 0; i < segments; i++)
        {
            if (character <= U16(_cmap, end + i * 2))
            {
                if (character < U16(_cmap, start + i * 2)) return 0;
                var deltaValue = I16(_cmap, delta + i * 2);
                var rangeOffset = U16(_cmap, range + i * 2);
                if (rangeOffset == 0) return (character + deltaValue) & 0xFFFF;
                // A nonzero idRangeOffset counts from its own slot, so it is added to range + i *
                // 2; a zero glyph read there stays 0 instead of taking the delta.
                var glyph = U16(_cmap, range + i * 2 + rangeOffset + (character - U16(_cmap, start + i * 2)) * 2);
                return glyph == 0 ? 0 : (glyph + deltaValue) & 0xFFFF;
            }
        }
        return 0;
    }

    private static IEnumerable<int> ComponentPositions(byte[] glyph)
    {
        // Only composite glyphs, whose contour count is negative, have components, and these
        // follow the 10-byte header.
        if (glyph.Length == 0 || I16(glyph, 0) >= 0) yield break;
        var position = 10;
        int flags;
        do
        {
            // A record is flags, then the glyph id at the yielded position, then 2 or 4 argument
            // bytes by bit 0x1 and 2, 4 or 8 transform bytes by bits 0x8, 0x40 and 0x80; bit 0x20
            // means another record follows.
            flags = U16(glyph, position);
            yield return position + 2;
            position += 4 + ((flags & 1) != 0 ? 4 : 2);
            position += (flags & 0x8) != 0 ? 2 : (flags & 0x40) != 0 ? 4 : (flags & 0x80) != 0 ? 8 : 0;
        } while ((flags & 0x20) != 0);
    }

    private byte[] BuildFont(SortedSet<int> glyphs, Dictionary<int, ushort> remap)
    {
        var tables = new Dictionary<string, byte[]>();
        foreach (var tag in new[] { "head", "hhea", "maxp", "OS/2", "name", "cvt ", "fpgm", "prep", "gasp" })
            if (_tables.TryGetValue(tag, out var table)) tables.Add(tag, (byte[])table.Clone());

        // checkSumAdjustment is zeroed so the checksums below are taken without it.
        // indexToLocFormat becomes 1 because loca is written with 32-bit offsets.
        Put32(tables["head"], 8, 0);
        Put16(tables["head"], 50, 1);
        // Every kept glyph gets its own advance-and-bearing pair, so numberOfHMetrics equals the
        // glyph count.
        Put16(tables["hhea"], 34, glyphs.Count);
        Put16(tables["maxp"], 4, glyphs.Count);
        var hmtx = new byte[glyphs.Count * 4];
        var loca = new byte[(glyphs.Count + 1) * 4];
        using var glyf = new MemoryStream();
        var i = 0;
        foreach (var glyph in glyphs)
        {
            Put32(loca, i * 4, checked((uint)glyf.Length));
            Put16(hmtx, i * 4, Advance(glyph));
            // The bearing comes from the glyph's pair below numberOfHMetrics, and otherwise from
            // the bearing-only array after the pairs.
            var metric = glyph < _metricsCount ? glyph * 4 + 2 : _metricsCount * 4 + (glyph - _metricsCount) * 2;
            Put16(hmtx, i * 4 + 2, U16(_tables["hmtx"], metric));
            var data = GlyphData(glyph);
            // Component ids are remapped, and padding keeps every loca offset a multiple of four.
            foreach (var position in ComponentPositions(data)) Put16(data, position, remap[U16(data, position)]);
            glyf.Write(data);
            while (glyf.Length % 4 != 0) glyf.WriteByte(0);
            i++;
        }
        Put32(loca, i * 4, checked((uint)glyf.Length));
        tables["glyf"] = glyf.ToArray();
        tables["loca"] = loca;
        tables["hmtx"] = hmtx;
        // A version 3.0 post table carries no glyph names; its other 28 bytes stay zero.
        tables["post"] = new byte[32];
        Put32(tables["post"], 0, 0x00030000);
        tables["cmap"] = BuildCmap(remap);

        var names = tables.Keys.Order(StringComparer.Ordinal).ToArray();
        int searchRange = 1, entrySelector = 0;
        // With 12 tables the loop stops at 8, so searchRange is 128, entrySelector 3 and
        // rangeShift 192 − 128 = 64.
        while (searchRange * 2 <= names.Length) { searchRange *= 2; entrySelector++; }
        var result = new byte[12 + names.Length * 16 + tables.Values.Sum(t => (t.Length + 3) & ~3)];
        Put32(result, 0, 0x00010000);
        Put16(result, 4, names.Length);
        Put16(result, 6, searchRange * 16);
        Put16(result, 8, entrySelector);
        Put16(result, 10, names.Length * 16 - searchRange * 16);
        var offset = 12 + names.Length * 16;
        var headOffset = 0;
        for (var j = 0; j < names.Length; j++)
        {
            var table = tables[names[j]];
            var entry = 12 + j * 16;
            Encoding.ASCII.GetBytes(names[j]).CopyTo(result, entry);
            Put32(result, entry + 4, Checksum(table));
            Put32(result, entry + 8, (uint)offset);
            Put32(result, entry + 12, (uint)table.Length);
            table.CopyTo(result, offset);
            if (names[j] == "head") headOffset = offset;
            offset += (table.Length + 3) & ~3;
        }
        // Sets head's checkSumAdjustment so that the file's checksum plus this value comes to
        // 0xB1B0AFBA.
        Put32(result, headOffset + 8, unchecked(0xB1B0AFBA - Checksum(result)));
        return result;
    }

    private byte[] BuildCmap(Dictionary<int, ushort> remap)
    {
        // A platform 3, encoding 10 record points to offset 12, where a format 12 subtable starts.
        // Its 16-byte header brings the first group to byte 28. Each character is its own group
        // with equal start and end.
        var result = new byte[28 + _characters.Length * 12];
        Put16(result, 2, 1); Put16(result, 4, 3); Put16(result, 6, 10); Put32(result, 8, 12);
        Put16(result, 12, 12); Put32(result, 16, (uint)(result.Length - 12)); Put32(result, 24, (uint)_characters.Length);
        for (var i = 0; i < _characters.Length; i++)
        {
            Put32(result, 28 + i * 12, (uint)_characters[i]);
            Put32(result, 32 + i * 12, (uint)_characters[i]);
            // A character with no glyph maps through remap[0] to 0.
            Put32(result, 36 + i * 12, remap[Glyph(_characters[i])]);
        }
        return result;
    }

    private string BuildToUnicode()
    {
        var result = new StringBuilder("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n/CMapName /PrineVikUnicode def\n/CMapType 2 def\n1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n");
        // Entries go out in blocks of at most 100, so 250 characters make 100, 100 and 50. Targets
        // are UTF-16BE, so U+1F600 becomes <D83DDE00>.
        for (var i = 0; i < _characters.Length; i += 100)
        {
            var count = Math.Min(100, _characters.Length - i);
            result.Append(count).Append(" beginbfchar\n");
            for (var j = i; j < i + count; j++)
                result.Append('<').Append(_cids[_characters[j]].ToString("X4", CultureInfo.InvariantCulture)).Append("> <")
                    .Append(Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes(char.ConvertFromUtf32(_characters[j])))).Append(">\n");
            result.Append("endbfchar\n");
        }
        return result.Append("endcmap\nCMapName currentdict /CMap defineresource pop\nend\nend\n").ToString();
    }

    /// <summary>
    /// Sums big-endian 32-bit words, with a short tail read as zero-padded; the uint total wraps on
    /// overflow.
    /// </summary>
    private static uint Checksum(byte[] bytes)
    {
        uint result = 0;
        for (var i = 0; i < bytes.Length; i += 4)
            for (var j = 0; j < 4 && i + j < bytes.Length; j++)
                result += (uint)bytes[i + j] << (24 - j * 8);
        return result;
    }

    /// <summary>
    /// TrueType stores all numbers big-endian.
    /// </summary>
    private static ushort U16(byte[] data, int offset) => BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(offset, 2));
    private static short I16(byte[] data, int offset) => BinaryPrimitives.ReadInt16BigEndian(data.AsSpan(offset, 2));
    private static uint U32(byte[] data, int offset) => BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(offset, 4));
    private static void Put16(byte[] data, int offset, int value) => BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(offset, 2), (ushort)value);
    private static void Put32(byte[] data, int offset, uint value) => BinaryPrimitives.WriteUInt32BigEndian(data.AsSpan(offset, 4), value);
}
