namespace PrineVik.Core.Pbl;

/// <summary>PBL/PBD read-path failure for an unsupported or malformed library.</summary>
public sealed class PblException : Exception
{
    public PblException(string message) : base(message) { }

    public PblException(string message, Exception innerException) : base(message, innerException) { }

    /// <summary>
    /// Appends the offset in hex, e.g. 1536 renders as "(at offset 0x600)", and records it in
    /// Offset.
    /// </summary>
    public PblException(string message, long offset)
        : base($"{message} (at offset 0x{offset:X})")
    {
        // Only this constructor sets Offset; the others leave it null.
        Offset = offset;
    }

    /// <summary>File offset of the failing structure, when known.</summary>
    public long? Offset { get; }
}
