using System.Collections.Generic;
using PrineVik.Core.Model;
using PrineVik.Core.Parsing;
using PrineVik.Core.Pbl;
using PrineVik.Core.Selection;

namespace PrineVik.Core.Hosting;

/// <summary>
/// The kinds of file PrineVik opens, and the ones it refuses to read as a command file.
/// </summary>
/// <remarks>
/// One rule is shared by everything that opens a file, so that they cannot disagree about
/// what a name means.
/// </remarks>
public static class SupportedInputs
{
    /// <summary>
    /// The extensions of a workspace and a target.
    /// </summary>
    private static readonly string[] Coordination = [".pbw", ".pbt"];

    /// <summary>
    /// The extensions of PowerBuilder Solution files that are not opened as inputs.
    /// </summary>
    private static readonly HashSet<string> SolutionFiles = new(
    [
        ".pblmeta",
        ".pra",
    ], StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A workspace or a target, judged by the extension, or <c>null</c>.
    ///
    /// <para>
    /// Anything after an exclamation mark is broken off first, so a
    /// <c>.pbt!name</c> is judged as the target it begins with.
    /// </para>
    /// </summary>
    public static string? WorkspaceOrTargetExtensionOf(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        // What follows the exclamation mark names something inside the file.
        var exclamation = path.IndexOf('!', StringComparison.Ordinal);
        // A leading "!" at index 0 is not a break, and the whole string is judged.
        if (exclamation > 0)
        {
            path = path[..exclamation];
        }

        // A leaf name's extension as Windows opens it rather than as .NET reads it.
        var extension = Path.GetExtension(FileNameAsWindowsWillOpenIt(path));
        foreach (var coordination in Coordination)
        {
            if (string.Equals(extension, coordination, StringComparison.OrdinalIgnoreCase))
            {
                return coordination;
            }
        }

        return null;
    }

    /// <summary>
    /// Whether <paramref name="path"/> is one this program will not read as a command
    /// file: a workspace or a target.
    /// </summary>
    /// <remarks>
    /// A workspace or a target named plainly in the arguments is not what this is about;
    /// only one named behind an at-sign is refused.
    /// </remarks>
    public static bool IsRefusedAsCommandFile(string path) => WorkspaceOrTargetExtensionOf(path) is not null;

    /// <summary>
    /// Whether <paramref name="path"/> looks like something to open.
    /// </summary>
    /// <remarks>
    /// This is how an argument is judged to be a file to open rather than a value a switch
    /// was given.
    /// </remarks>
    public static bool LooksLikeInput(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // An object inside an archive is written as the archive's path and the object's,
        // joined by an exclamation mark.
        if (path.IndexOf('!', StringComparison.Ordinal) is > 0)
        {
            return true;
        }

        // An existing path of any kind, a folder included, counts as something to open.
        if (Path.Exists(path))
        {
            return true;
        }

        // Not there, but still shaped like something that can be opened.
        return IsExpandable(path) || FileSelection.IsSelectionPath(path);
    }

    /// <summary>
    /// Whether <paramref name="path"/> names something the program has a classifier for:
    /// a library, a Solution library's companion file, or a supported source file.
    /// </summary>
    public static bool IsExpandable(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        var extension = Path.GetExtension(path);
        // Checked first, so these Solution extensions are refused even if FileTypeDetector would
        // know them.
        if (SolutionFiles.Contains(extension))
        {
            return false;
        }

        return FileTypeDetector.FromExtension(extension) != PbFileType.Unknown
            || string.Equals(extension, ".pbl", StringComparison.OrdinalIgnoreCase)
            || string.Equals(extension, ".pbd", StringComparison.OrdinalIgnoreCase)
            || IsSolutionCompanion(path);
    }

    /// <summary>
    /// Whether <paramref name="path"/> is one of the files PowerBuilder writes inside the
    /// folder holding a Solution library's .pbl: a per-object <c>.bin</c>.
    /// </summary>
    /// <remarks>
    /// A <c>.bin</c> is claimed by the name of the folder it sits in, which ends in .pbl.
    /// </remarks>
    public static bool IsSolutionCompanion(string path) =>
        Path.GetExtension(path.AsSpan()).Equals(".bin", StringComparison.OrdinalIgnoreCase)
        && Path.GetFileName(Path.GetDirectoryName(path.AsSpan()))
            .EndsWith(".pbl", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether <paramref name="path"/> names a library itself, whatever may follow an
    /// <see cref="InputAddress"/> break.
    /// </summary>
    public static bool NamesALibrary(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // The container an address names rather than what follows the break.
        path = InputAddress.Parse(path).ContainerPath;

        var extension = Path.GetExtension(FileNameAsWindowsWillOpenIt(path));

        return string.Equals(extension, ".pbl", StringComparison.OrdinalIgnoreCase)
            || string.Equals(extension, ".pbd", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Whether <paramref name="path"/> is a library by name but not one this program can
    /// read - a file that exists and that the probe says is no library of its kind.
    /// </summary>
    public static bool IsForeignLibrary(string path)
    {
        if (!NamesALibrary(path))
        {
            return false;
        }

        path = InputAddress.Parse(path).ContainerPath;

        // Only a definite false from the probe counts as foreign, so a file that is missing or
        // that the probe cannot settle is not reported here.
        return File.Exists(path) && PblContainer.Probe(path) is false;
    }

    /// <summary>
    /// Whether <paramref name="path"/> names a whole library, whose objects may be chosen,
    /// rather than one object in it.
    /// </summary>
    /// <remarks>
    /// A .pbl or .pbd counts unless it is a folder. An .exe, .dll or .bin counts only where
    /// it exists and holds a library container.
    /// </remarks>
    public static bool IsWholeLibrary(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // What follows the break is the thing - a library is never one of the objects in it.
        if (InputAddress.Parse(path).IsObjectAddress)
        {
            return false;
        }

        var extension = Path.GetExtension(FileNameAsWindowsWillOpenIt(path));

        if (string.Equals(extension, ".pbl", StringComparison.OrdinalIgnoreCase)
            || string.Equals(extension, ".pbd", StringComparison.OrdinalIgnoreCase))
        {
            // A folder named like a .pbl is not one. See IsSolutionLibraryFolder for what
            // can be done with one.
            return !Directory.Exists(path);
        }

        // A container rather than only an object library: an executable or a .bin may hold
        // one too.
        return (string.Equals(extension, ".exe", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".dll", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".bin", StringComparison.OrdinalIgnoreCase))
            && File.Exists(path)
            && PblContainer.IsContainer(path);
    }

    /// <summary>
    /// Whether <paramref name="path"/> is a PowerBuilder Solution library's folder - a
    /// folder named like a .pbl, holding the library's objects.
    /// </summary>
    public static bool IsSolutionLibraryFolder(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // Behind an address the folder is what is named.
        path = InputAddress.Parse(path).ContainerPath;

        // Unlike IsWholeLibrary, this uses only .pbl; a folder named like a .pbd is not counted.
        return string.Equals(Path.GetExtension(FileNameAsWindowsWillOpenIt(path)), ".pbl",
            StringComparison.OrdinalIgnoreCase)
            && Directory.Exists(path);
    }

    /// <summary>
    /// The leaf name as Windows opens it: cut at the first colon, and without trailing dots
    /// and spaces.
    ///
    /// Shared by every judgment above, so that they cannot disagree about which file a
    /// name means.
    /// </summary>
    private static string FileNameAsWindowsWillOpenIt(string path)
    {
        var leaf = Path.GetFileName(path);

        var colon = leaf.IndexOf(':', StringComparison.Ordinal);
        if (colon >= 0)
        {
            // A colon at the start of the leaf leaves an empty name.
            leaf = leaf[..colon];
        }

        return leaf.TrimEnd('.', ' ');
    }
}
