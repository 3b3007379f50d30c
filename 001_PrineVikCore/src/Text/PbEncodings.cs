using System.Text;

namespace PrineVik.Core.Text;

/// <summary>
/// The encodings the export uses, each a single shared instance.
///
/// <para>
/// A text that crosses the comparison boundary is decoded with the <i>same</i> object it
/// was encoded with, never with an equivalent one built later, because
/// <see cref="Encoding"/> instances may differ in how they report bytes that cannot be
/// decoded.
/// </para>
/// </summary>
public static class PbEncodings
{
    /// <summary>
    /// Unicode, little endian, writing no byte order mark of its own; the writer adds
    /// one where it is wanted (ED-05).
    /// </summary>
    public static readonly Encoding Utf16 = new UnicodeEncoding(bigEndian: false, byteOrderMark: false);

    /// <summary>UTF-8 without a byte order mark (ED-18).</summary>
    public static readonly Encoding Utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    /// <summary>
    /// Windows-1252 from a fixed table, so every byte value round-trips, including the
    /// five that code page leaves undefined: those decode to the C1 control character of
    /// the same value.
    /// </summary>
    public static readonly Encoding Windows1252 = new SingleByteEncoding("Windows-1252", BuildCp1252High());

    /// <summary>
    /// Bytes 0x80..0xFF for Windows-1252. The five undefined slots (0x81, 0x8D, 0x8F,
    /// 0x90 and 0x9D) map to the character with the same value.
    /// </summary>
    private static char[] BuildCp1252High()
    {
        // Index 0 of this array is byte 0x80, and each slot i holds the character for byte 0x80 +
        // i.
        var high = new char[0x80];

        // 0x80-0x9F: the punctuation block.
        var punctuation = new[]
        {
            '€', '\u0081', '‚', 'ƒ', '„', '…', '†', '‡', 'ˆ', '‰', 'Š', '‹', 'Œ', '\u008D', 'Ž', '\u008F',
            '\u0090', '‘', '’', '“', '”', '•', '–', '—', '˜', '™', 'š', '›', 'œ', '\u009D', 'ž', 'Ÿ',
        };
        // This fills slots 0x00 to 0x1F, which are bytes 0x80 to 0x9F. The loop below fills the
        // rest.
        punctuation.CopyTo(high, 0);

        // 0xA0-0xFF: exactly Latin-1 offset by 0x80.
        for (var i = 0x20; i < 0x80; i++)
            high[i] = (char)(0x80 + i);

        return high;
    }
}
