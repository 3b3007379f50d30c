using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using PrineVik.Core.Text;

namespace PrineVik.Core.Pbl;

/// <summary>
/// Exports PB library entries in the format the native PowerBuilder IDE emits.
/// </summary>
/// <remarks>
/// <para>
/// A source entry is exported as its <c>$PBExportHeader$</c> preamble (and <c>$PBExportComments$</c>
/// where the entry has a comment), then the raw source bytes unchanged. If the PBL has a matching
/// <c>.bin</c> binary companion entry, a PowerBuilder-authored text section follows the source:
/// <c>\r\nStart of PowerBuilder Binary Data Section : Do NOT Edit\r\n</c>, then
/// <c>09&lt;name&gt; \r\n</c>, then, for each 1996-byte chunk of the <c>.bin</c>,
/// <c>26</c> + 499 lowercase-hex words + <c>\r\n</c>, then
/// <c>19&lt;name&gt; \r\nEnd of PowerBuilder Binary Data Section : No Source Expected After This Point\r\n</c>.
/// </para>
/// <para>
/// The preamble and the binary section are written in the library's own text encoding.
/// </para>
/// </remarks>
public static class PbExport
{
    private const string Crlf = "\r\n";
    private const string BinaryStartTag = "Start of PowerBuilder Binary Data Section : Do NOT Edit";
    private const string BinaryEndTag = "End of PowerBuilder Binary Data Section : No Source Expected After This Point";
    private const string BinaryOpenRecord = "09";
    private const string BinaryDataRecord = "26";
    private const string BinaryCloseRecord = "19";
    private const string HexDigits = "0123456789abcdef";
    private const int BinaryRecordBytes = 1996;

    /// <summary>
    /// Exports a PBL source entry: the PowerBuilder-authored preamble
    /// (<c>$PBExportHeader$</c> / optional <c>$PBExportComments$</c>), the entry's raw bytes
    /// unchanged, and — when the library has a matching <c>.bin</c> entry — the
    /// PowerBuilder-authored binary-data section appended after those exact bytes.
    /// </summary>
    /// <remarks>
    /// Legacy <c>.mode</c> decoding is intentionally not applied here; this returns the raw bytes
    /// plus PowerBuilder export framing. Callers that need decoded text should use
    /// <c>LegacyModeDecoder</c> directly on the entry payload.
    /// </remarks>
    /// <exception cref="ArgumentNullException"><paramref name="container"/> or <paramref name="entry"/> is <see langword="null"/>.</exception>
    /// <exception cref="PblException">The entry isn't a source entry (<see cref="PblEntryClassifier.IsSource"/>).</exception>
    public static byte[] ExportSource(PblContainer container, PblEntry entry)
    {
        ArgumentNullException.ThrowIfNull(container);
        ArgumentNullException.ThrowIfNull(entry);
        if (!PblEntryClassifier.IsSource(entry.Name))
            throw new PblException($"'{entry.Name}' is not a source entry — extract the raw payload instead.");

        return ExportSource(container, entry, container.ReadEntry(entry));
    }

    /// <summary>
    /// <see cref="ExportSource(PblContainer,PblEntry)"/> over content the caller already read —
    /// for callers that have it to hand, so the entry is read once.
    /// </summary>
    internal static byte[] ExportSource(PblContainer container, PblEntry entry, PblEntryContent content)
    {
        Encoding ansi = container.TextEncoding;
        using var output = new MemoryStream(content.Payload.Length + 256);

        // The preamble is written in the library's own text encoding, like the payload it precedes.
        output.Write(PbSourceFile.Preamble(entry.Name, content.Comment, ansi));
        output.Write(content.Payload);

        // A class's .bin companion follows the source bytes.
        PblEntry? companion = container.Find(PblEntryClassifier.BaseName(entry.Name) + ".bin");
        if (companion is not null)
            WriteBinarySection(output, ansi, companion.Name, container.ReadPayload(companion));

        return output.ToArray();
    }

    /// <summary>
    /// The <c>09</c>/<c>26</c>/<c>19</c> text section of a PB binary-data section: 1996 payload bytes
    /// per record, each 4-byte group written as eight lowercase-hex digits, last byte first, with no
    /// separators, padding to the record boundary as <c>00</c>.
    /// </summary>
    private static void WriteBinarySection(Stream output, Encoding encoding, string name,
        ReadOnlySpan<byte> payload)
    {
        var buffer = new StringBuilder(2 * BinaryRecordBytes + 4);

        // "\r\n" + start tag + "\r\n", then the open record: "09" + name + space + "\r\n"
        buffer.Append("\r\n")
            .Append(BinaryStartTag).Append("\r\n")
            .Append(BinaryOpenRecord).Append(name).Append(' ').Append("\r\n");
        output.Write(encoding.GetBytes(buffer.ToString()));

        // Binary records of 1996 bytes -> "26" + 499 lowercase-hex words + "\r\n"
        for (int offset = 0; offset < payload.Length; offset += BinaryRecordBytes)
        {
            buffer.Clear();
            buffer.Append(BinaryDataRecord);
            AppendRecord(buffer, payload, offset);
            buffer.Append("\r\n");
            output.Write(encoding.GetBytes(buffer.ToString()));
        }

        // close-tag + name + space + "\r\n" + end tag + "\r\n"
        buffer.Clear();
        buffer.Append(BinaryCloseRecord).Append(name).Append(' ').Append("\r\n");
        buffer.Append(BinaryEndTag).Append("\r\n");
        output.Write(encoding.GetBytes(buffer.ToString()));
    }

    /// <summary>Appends 1996 payload bytes (from <paramref name="offset"/>, zero-padded) as lowercase-hex words.</summary>
    private static void AppendRecord(StringBuilder sb, ReadOnlySpan<byte> payload, int offset)
    {
        for (int i = 0; i < BinaryRecordBytes; i += 4)
        {
            // each 4-byte group printed last byte first
            for (int b = 3; b >= 0; b--)
            {
                int idx = offset + i + b;
                byte value = idx < payload.Length ? payload[idx] : (byte)0;
                sb.Append(HexDigits[value >> 4]).Append(HexDigits[value & 0x0f]);
            }
        }
    }

    /// <summary>
    /// Reads the object name from a PowerBuilder source export's
    /// <c>$PBExportHeader$&lt;name&gt;</c> header line (terminated by CR or LF), or returns
    /// <see langword="null"/> when the bytes aren't a source export.
    /// </summary>
    public static string? ReadExportHeaderName(ReadOnlySpan<byte> fileStart)
    {
        // The encoding is decided by a byte order mark, or by the shape of the first bytes.
        string probe = SniffText(fileStart);

        // The header is searched for anywhere in the text, not only at its start: control bytes may
        // stand before it.
        int header = probe.IndexOf("$PBExportHeader$", StringComparison.OrdinalIgnoreCase);
        if (header < 0) return null;

        int start = header + "$PBExportHeader$".Length;
        int end = probe.IndexOfAny(['\r', '\n'], start);
        string name = (end < 0 ? probe[start..] : probe[start..end]).Trim();
        return name.Length > 0 ? name : null;
    }

    /// <summary>
    /// The export's text as bytes say it is: UTF-8 or UTF-16 where a byte order mark or the export's
    /// shape says so, Windows-1252 otherwise. Only the bytes it is handed are decoded.
    /// </summary>
    private static string SniffText(ReadOnlySpan<byte> raw)
    {
        if (raw.Length >= 2 && raw[0] == 0xFF && raw[1] == 0xFE)
            return PbEncodings.Utf16.GetString(raw[2..]);
        if (raw.Length >= 3 && raw[0] == 0xEF && raw[1] == 0xBB && raw[2] == 0xBF)
            return PbEncodings.Utf8NoBom.GetString(raw[3..]);

        // No byte order mark, and a UTF-16 export says so in its bytes: `$PBExportHeader$` is ASCII,
        // so in `24 00 50 00 42` the NULs fall on the odd positions.
        if (raw.Length >= 4 && raw[1] == 0 && raw[3] == 0)
            return PbEncodings.Utf16.GetString(raw);

        return PbEncodings.Windows1252.GetString(raw);
    }
}
