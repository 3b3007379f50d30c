using System.Security.Cryptography;
using System.Text;

namespace PrineVik.Core.Text;

/// <summary>
/// A source file's decoded text, split into lines, with the encoding and line terminator it came
/// in so a merged result can be written back the same way.
/// </summary>
public sealed class SourceText
{
    private static readonly UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    private SourceText(string text, PbTextEncoding encoding, bool hasByteOrderMark)
    {
        Text = text;
        Encoding = encoding;
        HasByteOrderMark = hasByteOrderMark;
        var lines = new List<string>();
        string? newLine = null;
        int start = 0;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] is not ('\r' or '\n')) continue;
            lines.Add(text[start..i]);
            int width = text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n' ? 2 : 1;
            newLine ??= text.Substring(i, width);
            i += width - 1;
            start = i + 1;
        }

        // A final terminator ends the last line; it does not open an empty one.
        if (start < text.Length) lines.Add(text[start..]);
        Lines = lines;
        NewLine = newLine ?? PbSourceFile.LineEnding;
    }

    /// <summary>The decoded text, without a byte order mark.</summary>
    public string Text { get; }

    /// <summary>The lines of <see cref="Text"/>, without their terminators.</summary>
    public IReadOnlyList<string> Lines { get; }

    public int LineCount => Lines.Count;

    /// <summary>The file's own line terminator (its first one), or CR+LF when it has none.</summary>
    public string NewLine { get; }

    /// <summary>The encoding the bytes were in.</summary>
    public PbTextEncoding Encoding { get; }

    /// <summary>The bytes opened with a byte order mark.</summary>
    public bool HasByteOrderMark { get; }

    /// <summary>
    /// Decodes a file's bytes: UTF-16 LE or UTF-8 by their byte order mark, UTF-16 LE without one
    /// by its zero bytes, a HEX-ASCII export by its marker, UTF-8 when the bytes are valid UTF-8
    /// beyond ASCII, and otherwise the ANSI code page (Windows-1252 unless <paramref name="ansi"/> is given).
    /// </summary>
    public static SourceText FromBytes(ReadOnlySpan<byte> bytes, Encoding? ansi = null)
    {
        if (bytes.StartsWith(PbSourceFile.Utf16Bom))
            return new SourceText(PbEncodings.Utf16.GetString(bytes[2..]), PbTextEncoding.Utf16Le, true);
        if (bytes.StartsWith(PbSourceFile.Utf8Bom))
            return new SourceText(PbEncodings.Utf8NoBom.GetString(bytes[3..]), PbTextEncoding.Utf8Bom, true);
        if (bytes.Length >= 2 && bytes[0] != 0 && bytes[1] == 0)
            return new SourceText(PbEncodings.Utf16.GetString(bytes), PbTextEncoding.Utf16Le, false);

        ansi ??= PbEncodings.Windows1252;
        if (bytes.StartsWith(System.Text.Encoding.ASCII.GetBytes(PbSourceFile.HexAsciiMarker + PbSourceFile.HeaderTag)))
            return new SourceText(ansi.GetString(bytes), PbTextEncoding.HexAscii, false);
        if (!Ascii.IsValid(bytes))
        {
            try
            {
                return new SourceText(StrictUtf8.GetString(bytes), PbTextEncoding.Utf8, false);
            }
            catch (DecoderFallbackException)
            {
                // Not UTF-8: the ANSI code page reads every byte.
            }
        }

        return new SourceText(ansi.GetString(bytes), PbTextEncoding.Ansi, false);
    }

    public static SourceText FromFile(string path) => FromBytes(File.ReadAllBytes(path));

    /// <summary>Wraps text already decoded, recording the encoding it stands for.</summary>
    public static SourceText FromString(string text, PbTextEncoding encoding)
    {
        ArgumentNullException.ThrowIfNull(text);
        return new SourceText(text, encoding, encoding is PbTextEncoding.Utf8Bom or PbTextEncoding.Utf16Le);
    }
}
