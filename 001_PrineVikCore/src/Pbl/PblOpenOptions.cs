using System.Text;

namespace PrineVik.Core.Pbl;

/// <summary>Options controlling how a PBL byte image is interpreted.</summary>
public sealed record PblOpenOptions
{
    /// <summary>
    /// Code page used to decode metadata strings and source bytes; <see langword="null"/> when not set.
    /// </summary>
    public Encoding? AnsiEncoding { get; init; }

    /// <summary>How many leading bytes the trailer scan may search (default 16&#xA0;MiB).</summary>
    public long TrailerScanLimit { get; init; } = 16L * 1024 * 1024;

    /// <summary>Default options.</summary>
    public static PblOpenOptions Default { get; } = new();
}
