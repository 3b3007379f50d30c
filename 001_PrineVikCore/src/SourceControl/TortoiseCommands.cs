namespace PrineVik.Core.SourceControl;

/// <summary>
/// The command Tortoise runs, decided by the extension it is about to compare.
/// </summary>
public static class TortoiseCommands
{
    /// <summary>PowerBuilder object exports.</summary>
    public static IReadOnlyList<string> ExportExtensions { get; } =
        [".sra", ".srd", ".srf", ".srm", ".srp", ".srj", ".srq", ".srs", ".sru", ".srw"];

    /// <summary>Build description files, which are PowerBuilder files but not exports.</summary>
    public static IReadOnlyList<string> BuildFileExtensions { get; } =
        [".pbw", ".pbt", ".pbsln", ".pbproj", ".pbr", ".gen"];

    /// <summary>PowerBuilder libraries.</summary>
    public static IReadOnlyList<string> LibraryExtensions { get; } = [".pbl", ".pbd"];

    /// <summary>
    /// Every extension the diff tool is registered for: the exports, the build files
    /// and the libraries.
    /// </summary>
    public static IReadOnlyList<string> DiffExtensions { get; } =
        [..ExportExtensions, ..BuildFileExtensions, ..LibraryExtensions];

    /// <summary>The exports and build files, for the merge tool; libraries are not merged.</summary>
    public static IReadOnlyList<string> MergeExtensions { get; } =
        [..ExportExtensions, ..BuildFileExtensions];

    /// <summary>
    /// Normalise throws on a blank extension, so IsLibrary does too; ".PBL" and "pbl" both count as
    /// libraries.
    /// </summary>
    public static bool IsLibrary(string extension) => LibraryExtensions.Contains(Normalise(extension), StringComparer.Ordinal);

    /// <summary>
    /// The Diff command for one extension.
    /// </summary>
    public static string Diff(string executablePath, string extension)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);

        // Libraries get no "-Detect H" switch; every other extension does, in both diff and merge
        // commands.
        var detect = IsLibrary(extension) ? string.Empty : "-Detect H ";
        // %base, %mine, %theirs and %merged are left literal for the client to substitute; paths
        // are quoted so spaces survive.
        return $"\"{executablePath}\" -SDI -Mode TwoWay {detect}-File1 \"%base\" -File2 \"%mine\"";
    }

    /// <summary>
    /// The Merge command, or none for a library.
    /// </summary>
    public static string? Merge(string executablePath, string extension)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);

        if (IsLibrary(extension))
        {
            // Null is the only way a caller learns a kind does not apply; Plan relies on Merge
            // never seeing a library extension.
            return null;
        }

        return $"\"{executablePath}\" -SDI -Mode ThreeWay -Detect H " +
            $"-File1 \"%mine\" -Base \"%base\" -File2 \"%theirs\" -Save \"%merged\"";
    }

    public static string? For(ToolKind kind, string executablePath, string extension)
        => kind == ToolKind.Diff ? Diff(executablePath, extension) : Merge(executablePath, extension);

    /// <summary>True when a stored value names prinevik. Matching the executable rather
    /// than the directory keeps the distinction between staleness and somebody else's
    /// tool when the install location moves.</summary>
    public static bool NamesPrineVik(string? command)
        => command?.Contains("prinevik.exe", StringComparison.OrdinalIgnoreCase) is true;

    /// <summary>Normalises an extension to <c>.lower</c> form. Registry value names are
    /// case-insensitive on the Windows API, so <c>.SRW</c> and <c>.srw</c> are one entry.</summary>
    public static string Normalise(string extension)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(extension);

        var lower = extension.Trim().ToLowerInvariant();
        // " SRW " and "srw" both become ".srw".
        return lower.StartsWith('.') ? lower : "." + lower;
    }
}
