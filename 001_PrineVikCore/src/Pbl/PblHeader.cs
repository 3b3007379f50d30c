namespace PrineVik.Core.Pbl;

/// <summary>Decoded PBL library header.</summary>
public sealed record PblHeader
{
    /// <summary>Library version tag, e.g. "900.02" or "1200.DB".</summary>
    public required string Version { get; init; }
    /// <summary>
    /// Library creation time as Unix epoch seconds.
    /// </summary>
    public required uint CreatedUnix { get; init; }
    /// <summary>Library comment.</summary>
    public required string Comment { get; init; }
    /// <summary>Optional embedded SCC area; 0/0 when absent.</summary>
    public required uint SccDataOffset { get; init; }
    /// <summary>
    /// SCC data counts as present only when both offset and length are non-zero.
    /// </summary>
    public required uint SccDataLength { get; init; }

    public DateTimeOffset Created => DateTimeOffset.FromUnixTimeSeconds(CreatedUnix);
    public bool HasSccData => SccDataOffset != 0 && SccDataLength != 0;
}
