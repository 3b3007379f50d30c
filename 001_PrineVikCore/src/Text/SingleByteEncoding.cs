using System.Text;

namespace PrineVik.Core.Text;

/// <summary>
/// A single byte code page built from an explicit table of its high 128 bytes, rather
/// than from the platform.
///
/// <para>
/// On .NET a code page such as Windows-1252 is only available through a separately
/// registered encoding provider; a table makes it exact on every supported platform
/// without one. Bytes below 0x80 decode to the character of the same value, every byte
/// is one character and every character one byte, and a character the table does not
/// hold is written as <c>?</c>.
/// </para>
/// </summary>
public sealed class SingleByteEncoding : Encoding
{
    private readonly string _name;
    /// <summary>
    /// Index is the byte value. Bytes below 0x80 decode to the character with the same code.
    /// </summary>
    private readonly char[] _toChar = new char[256];
    private readonly Dictionary<char, byte> _toByte = new(capacity: 256);

    /// <summary>
    /// Builds the code page from the 128 characters that bytes 0x80..0xFF decode to.
    /// </summary>
    public SingleByteEncoding(string name, ReadOnlySpan<char> high)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        if (high.Length != 128)
            throw new ArgumentException("High table must describe exactly bytes 0x80..0xFF.", nameof(high));

        _name = name;

        for (var i = 0; i < 128; i++)
            _toChar[i] = (char)i;

        for (var i = 0; i < 128; i++)
            _toChar[128 + i] = high[i];

        // Built from the top down, so where two bytes decode to the same character the
        // *lower* one is the one written.
        for (var i = 255; i >= 0; i--)
            _toByte[_toChar[i]] = (byte)i;
    }

    public override string EncodingName => _name;

    public override int GetByteCount(char[] chars, int index, int count)
    {
        ArgumentNullException.ThrowIfNull(chars);
        // Each character is exactly one byte, so the count equals the input length.
        return count;
    }

    public override int GetByteCount(ReadOnlySpan<char> chars) => chars.Length;

    public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
    {
        ArgumentNullException.ThrowIfNull(chars);
        ArgumentNullException.ThrowIfNull(bytes);

        return GetBytes(chars.AsSpan(charIndex, charCount), bytes.AsSpan(byteIndex));
    }

    public override int GetBytes(ReadOnlySpan<char> chars, Span<byte> bytes)
    {
        for (var i = 0; i < chars.Length; i++)
            bytes[i] = _toByte.TryGetValue(chars[i], out var b) ? b : (byte)'?';

        return chars.Length;
    }

    public override int GetCharCount(byte[] bytes, int index, int count)
    {
        ArgumentNullException.ThrowIfNull(bytes);
        return count;
    }

    public override int GetCharCount(ReadOnlySpan<byte> bytes) => bytes.Length;

    public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
    {
        ArgumentNullException.ThrowIfNull(bytes);
        ArgumentNullException.ThrowIfNull(chars);

        return GetChars(bytes.AsSpan(byteIndex, byteCount), chars.AsSpan(charIndex));
    }

    public override int GetChars(ReadOnlySpan<byte> bytes, Span<char> chars)
    {
        for (var i = 0; i < bytes.Length; i++)
            chars[i] = _toChar[bytes[i]];

        return bytes.Length;
    }

    public override int GetMaxByteCount(int charCount) => charCount;

    public override int GetMaxCharCount(int byteCount) => byteCount;
}
