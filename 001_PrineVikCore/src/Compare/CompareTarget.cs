using PrineVik.Core.Parsing;
using PrineVik.Core.Pbl;
using Model = PrineVik.Core.Model;

namespace PrineVik.Core.Compare;

/// <summary>
/// One side of a comparison: a workspace file, or one entry inside a PBL.
/// </summary>
/// <remarks>
/// A PBL entry has no path of its own, so the container path and the entry
/// name are kept together in one value.
/// </remarks>
public sealed record CompareTarget(string Path, string? Entry = null)
{
    /// <summary>True when this names an entry inside a container, not a file.</summary>
    public bool IsEntry => Entry is not null;

    /// <summary>The entry name, or the file name when this is a plain file.</summary>
    public string Name => Entry ?? System.IO.Path.GetFileName(Path);

    /// <summary>
    /// The "!" form joins container and entry, for example "app.pbl!w_main.srw".
    /// </summary>
    public override string ToString() => IsEntry ? $"{Path}!{Entry}" : Path;

    /// <summary>
    /// Reads the bytes. A container entry pays one open-and-close per call;
    /// batch paths that read many entries of one container should open the
    /// container once and use <see cref="Read(PblContainer)"/>.
    /// </summary>
    public byte[] Read()
    {
        if (!IsEntry) return File.ReadAllBytes(Path);

        // The container is opened and disposed within this call, so repeated calls reopen it each
        // time.
        using var container = PblContainer.Open(Path);
        return Read(container);
    }

    /// <summary>Reads the bytes from an already-open container.</summary>
    public byte[] Read(PblContainer container)
    {
        ArgumentNullException.ThrowIfNull(container);
        // A plain file ignores the given container and is read from its path.
        if (!IsEntry) return File.ReadAllBytes(Path);

        var entry = container.Find(Entry!) ??
            throw new PblException($"Entry '{Entry}' not found in {Path}.");

        // Requires the whole entry to be in the file.
        try
        {
            container.EnsureComplete(entry);
        }
        catch (PblException exception)
        {
            throw new IOException(exception.Message, exception);
        }

        // Source entries are rebuilt as export text; every other kind returns its raw payload
        // bytes.
        return entry.Kind is PblEntryKind.Source
            ? PbExport.ExportSource(container, entry)
            : container.ReadPayload(entry);
    }

    /// <summary>
    /// Parses either kind of target. <paramref name="detect"/> is forwarded to
    /// <see cref="ParserRegistry.ParseBytes"/>.
    /// </summary>
    public Model.ParsedDocument Parse(
        ParseOptions? options = null, DetectMode detect = DetectMode.None) =>
        ParserRegistry.ParseBytes(Read(), Name, options, detect);
}
