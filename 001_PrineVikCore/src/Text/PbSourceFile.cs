using System.Text;

namespace PrineVik.Core.Text;

/// <summary>
/// The PowerBuilder export wrapper (ED-01, ED-02, ED-03, ED-05).
///
/// <para>
/// Every exported entry *starts* with a header — an entry name and an optional
/// comment — followed by the source itself, and <c>$PBExportComments$</c> joins
/// several comment lines with the two characters <c>~r~n</c>. The comment has to be
/// kept this way: emitting it as a literal newline splits the comment and the rest of
/// the line becomes code in the merged file (CR-18).
/// </para>
/// </summary>
public static class PbSourceFile
{
    /// <summary>The marker that opens the header line (ED-01).</summary>
    public const string HeaderTag = "$PBExportHeader$";

    /// <summary>The marker that opens the comment line; at most one such line (ED-03).</summary>
    public const string CommentsTag = "$PBExportComments$";

    /// <summary>The object comments marker.</summary>
    public const string ObjectCommentsTag = "//objectcomments";

    /// <summary>
    /// The line ending of the preamble, fixed at CR+LF (ED-02).
    /// </summary>
    public const string LineEnding = "\r\n";

    /// <summary>The marker that flags a HEX-ASCII file (ED-13).</summary>
    public const string HexAsciiMarker = "HA";

    private const char ByteOrderMarkChar = '\uFEFF';

    /// <summary>The byte order mark of a UTF-16 little endian file (ED-05).</summary>
    public static ReadOnlySpan<byte> Utf16Bom => [0xFF, 0xFE];

    /// <summary>
    /// Whether a header line starts with the HEX-ASCII marker directly followed by the
    /// header tag (ED-13).
    /// </summary>
    public static bool HasHexAsciiMarker(string headerLine)
    {
        ArgumentNullException.ThrowIfNull(headerLine);
        // Only an exact "HA" directly before the tag counts, compared without regard to case. A
        // leading BOM character or spaces prevent the match.
        return headerLine.StartsWith(HexAsciiMarker + HeaderTag, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The preamble for one entry: the header line, then the comment line if there is a
    /// comment, encoded together, with a UTF-16 byte order mark in front when the
    /// encoding is UTF-16 little endian.
    /// </summary>
    public static byte[] Preamble(string entryName, string comment, Encoding encoding)
    {
        ArgumentNullException.ThrowIfNull(entryName);
        ArgumentNullException.ThrowIfNull(comment);
        ArgumentNullException.ThrowIfNull(encoding);

        var builder = new StringBuilder(entryName.Length + comment.Length + 64);
        // The header line always ends in CR+LF, whatever line endings the body uses.
        builder.Append(HeaderTag).Append(entryName).Append(LineEnding);

        // `~r~n` separates comment lines. A genuine CR or LF inside a comment would split
        // the comment and turn the rest of the line into code (CR-18).
        if (comment.Length > 0)
            builder.Append(CommentsTag).Append(Escape(comment)).Append(LineEnding);

        // The preamble is encoded in one call, so the header and comment share the encoding and no
        // BOM comes from the encoder itself.
        var bytes = encoding.GetBytes(builder.ToString());

        // A byte order mark at the start is what tells the next reader the preamble is
        // UTF-16: PowerBuilder writes one on every UTF-16 .sr? file and never on an ANSI
        // one, and without it the header line below is read as ANSI text and its name
        // is never found (BN-01).
        if (!IsUtf16LittleEndian(encoding))
            return bytes;

        var withBom = new byte[Utf16Bom.Length + bytes.Length];
        Utf16Bom.CopyTo(withBom);
        bytes.CopyTo(withBom, Utf16Bom.Length);
        return withBom;
    }

    /// <summary>
    /// Whether <paramref name="encoding"/> is a UTF-16 little endian encoding, by *value*
    /// rather than by identity.
    /// </summary>
    private static bool IsUtf16LittleEndian(Encoding encoding) =>
        encoding is UnicodeEncoding && encoding.CodePage == 1200;

    /// <summary>
    /// Encodes a merged text as UTF-16 with a byte order mark: a leading byte order mark
    /// character and the HEX-ASCII marker are dropped, and every line ending is written
    /// as <see cref="LineEnding"/>.
    /// </summary>
    public static byte[] FromMergedText(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        // A decoded BOM character is dropped, so that the one added below is the only BOM.
        if (text.Length > 0 && text[0] == ByteOrderMarkChar)
            text = text[1..];

        // The marker check runs after the BOM is removed, because a leading BOM would hide the
        // marker.
        if (HasHexAsciiMarker(text))
            text = text[HexAsciiMarker.Length..];

        // Only this UTF-16 path rewrites line endings. The UTF-8 and Windows-1252 paths keep the
        // text's own endings.
        var normalised = NormaliseLineEndings(text);
        var body = PbEncodings.Utf16.GetBytes(normalised);

        var withBom = new byte[Utf16Bom.Length + body.Length];
        Utf16Bom.CopyTo(withBom);
        body.CopyTo(withBom, Utf16Bom.Length);
        return withBom;
    }

    /// <summary>
    /// Encodes a merged text for its source encoding: the two UTF-8 kinds as UTF-8, the
    /// second of them with a byte order mark, and every other kind through
    /// <see cref="FromMergedText(string)"/> (ED-18).
    /// </summary>
    public static byte[] FromMergedText(string text, PbTextEncoding sourceEncoding)
    {
        ArgumentNullException.ThrowIfNull(text);

        // Every encoding but the two UTF-8 ones takes the UTF-16 path.
        if (sourceEncoding is not (PbTextEncoding.Utf8 or PbTextEncoding.Utf8Bom))
            return FromMergedText(text);

        if (text.Length > 0 && text[0] == ByteOrderMarkChar)
            text = text[1..];

        var body = PbEncodings.Utf8NoBom.GetBytes(text);
        // For Utf8 the result is the raw body with no BOM.
        if (sourceEncoding == PbTextEncoding.Utf8)
            return body;

        // A byte order mark, so a tool that sniffs for one still reads the body as UTF-8.
        var withBom = new byte[Utf8Bom.Length + body.Length];
        Utf8Bom.CopyTo(withBom);
        body.CopyTo(withBom, Utf8Bom.Length);
        return withBom;
    }

    /// <summary>The UTF-8 byte order mark (ED-18).</summary>
    public static ReadOnlySpan<byte> Utf8Bom => [0xEF, 0xBB, 0xBF];

    /// <summary>
    /// Encodes a merged file in the encoding its source arrived in: Windows-1252 for the
    /// Windows-1252 and HEX-ASCII kinds, UTF-16 little endian (with a byte order mark
    /// unless <paramref name="hasByteOrderMark"/> is false) for UTF-16, and otherwise as
    /// <see cref="FromMergedText(string, PbTextEncoding)"/> does.
    /// </summary>
    public static byte[] FromMergedBuildFile(string text, PbTextEncoding sourceEncoding, bool hasByteOrderMark = true)
    {
        ArgumentNullException.ThrowIfNull(text);

        // The two labels that mean Windows-1252.
        if (sourceEncoding is PbTextEncoding.Ansi or PbTextEncoding.HexAscii)
            return PbEncodings.Windows1252.GetBytes(text);

        if (sourceEncoding == PbTextEncoding.Utf16Le)
        {
            if (text.Length > 0 && text[0] == '\uFEFF')
                text = text[1..];

            var body = PbEncodings.Utf16.GetBytes(text);

            // With hasByteOrderMark false, the body is returned with no BOM even though any
            // leading BOM character has already been removed.
            if (!hasByteOrderMark)
                return body;

            // A Unicode file opens the export with a byte order mark (ED-05).
            var withBom = new byte[Utf16Bom.Length + body.Length];
            Utf16Bom.CopyTo(withBom);
            body.CopyTo(withBom, Utf16Bom.Length);
            return withBom;
        }

        return FromMergedText(text, sourceEncoding);
    }

    /// <summary>
    /// Returns a copy of <paramref name="text"/> with every CR, LF and CR+LF written as
    /// <see cref="LineEnding"/>.
    /// </summary>
    private static string NormaliseLineEndings(string text)
    {
        var builder = new StringBuilder(text.Length + 16);

        for (var i = 0; i < text.Length; i++)
        {
            var character = text[i];
            // A lone CR, a lone LF and a CR+LF pair each become one CR+LF. For example, "a\r\r\nb"
            // becomes "a\r\n\r\nb".
            if (character == '\r')
            {
                builder.Append(LineEnding);
                if (i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
            }
            else if (character == '\n')
            {
                builder.Append(LineEnding);
            }
            else
            {
                builder.Append(character);
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// <c>$PBExportComments$</c> keeps at most one comment line, so the CR, LF and tab a
    /// PowerBuilder comment carries are written the way a source writes them: as
    /// <c>~r</c>, <c>~n</c> and <c>~t</c>. A tilde is doubled, so a literal <c>~r</c>
    /// round-trips as text rather than as a line break.
    /// </summary>
    public static string Escape(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        var builder = new StringBuilder(text.Length + 8);
        foreach (var character in text)
        {
            switch (character)
            {
                case '\r':
                    builder.Append("~r");
                    break;
                case '\n':
                    builder.Append("~n");
                    break;
                case '\t':
                    builder.Append("~t");
                    break;
                // Tildes are doubled so that text such as "~r" is written as "~~r" and reads back
                // as "~r", not as a CR.
                case '~':
                    builder.Append("~~");
                    break;
                default:
                    builder.Append(character);
                    break;
            }
        }

        return builder.ToString();
    }

    /// <summary>Undoes <see cref="Escape"/>, so the header grid can show the comment as PowerBuilder shows it.</summary>
    /// <remarks>
    /// The upper case spellings (<c>~R</c>, <c>~N</c> and <c>~T</c>) are undone too.
    /// </remarks>
    public static string Unescape(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        var builder = new StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            // A tilde in the last position has nothing after it and is kept as it is.
            if (text[i] != '~' || i + 1 >= text.Length)
            {
                builder.Append(text[i]);
                continue;
            }

            switch (text[++i])
            {
                case 'R':
                case 'r':
                    builder.Append('\r');
                    break;
                case 'N':
                case 'n':
                    builder.Append('\n');
                    break;
                case 'T':
                case 't':
                    builder.Append('\t');
                    break;
                case '~':
                    builder.Append('~');
                    break;
                // An unknown pair such as "~x" yields just "x", and the tilde is dropped.
                default:
                    builder.Append(text[i]);
                    break;
            }
        }

        return builder.ToString();
    }
}
