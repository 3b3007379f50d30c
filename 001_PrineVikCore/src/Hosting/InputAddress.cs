namespace PrineVik.Core.Hosting;

/// <summary>
/// Where a document comes from: a path of source on disk, or one object inside a library,
/// written as <c>mypbl.pbl!w_main</c>.
/// </summary>
/// <param name="ContainerPath">The library holding <paramref name="EntryName"/>, or the path of the source itself.</param>
/// <param name="EntryName">The object inside the library; null when the address is source on disk.</param>
public readonly record struct InputAddress(string ContainerPath, string? EntryName)
{
    /// <summary>True when the address names an object inside a library rather than a file of source.</summary>
    public bool IsObjectAddress => EntryName is not null;

    /// <summary>
    /// Reads an address: a path, optionally followed by <c>!ENTRY</c>. A plain path - including
    /// one that carries no extension at all - is source on disk.
    /// </summary>
    public static InputAddress Parse(string path)
    {
        ArgumentNullException.ThrowIfNull(path);

        // An existing path wins over any reading of it as an address.
        if (File.Exists(path) || Directory.Exists(path))
        {
            return new InputAddress(path, null);
        }

        // A `!` after an existing file separates the library from the name inside it.
        for (var separator = path.LastIndexOf('!'); separator > 0; separator = path.LastIndexOf('!', separator - 1))
        {
            if (File.Exists(path[..separator]))
            {
                return new InputAddress(path[..separator], path[(separator + 1)..]);
            }
        }

        // When no prefix exists on disk, a prefix is accepted if its extension names a library or
        // an executable. This lets addresses to files not yet present still be split.
        for (var separator = path.LastIndexOf('!'); separator > 0; separator = path.LastIndexOf('!', separator - 1))
        {
            var extension = Path.GetExtension(path.AsSpan()[..separator]);

            if (extension.Equals(".pbl", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".pbd", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".exe", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".dll", StringComparison.OrdinalIgnoreCase))
            {
                return new InputAddress(path[..separator], path[(separator + 1)..]);
            }
        }

        // As a last resort the first '!' is used. A '!' at the start, or no '!' at all, leaves the
        // whole string as a path.
        var last = path.IndexOf('!', StringComparison.Ordinal);
        return last <= 0 ? new InputAddress(path, null) : new InputAddress(path[..last], path[(last + 1)..]);
    }
}
