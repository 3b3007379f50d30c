using PrineVik.Core.Hosting;

namespace PrineVik.Core.Compare;

/// <summary>
/// Which side of a comparison a path belongs to.
/// </summary>
public enum ComparisonSide
{
    /// <summary>The baseline side.</summary>
    Old,
    /// <summary>The changed side.</summary>
    New,
}

/// <summary>
/// What one caveat about the set of files a side was given is about.
/// </summary>
public enum FileSetNoteKind
{
    /// <summary>Several inputs on one side carry the same name, so none of them was paired.</summary>
    AmbiguousName,
    /// <summary>An input was named that does not exist.</summary>
    MissingInput,
    /// <summary>A folder could not be read to the bottom; what is beneath it is missing from the set.</summary>
    UnreadableFolder,
    /// <summary>An input is not a PowerBuilder library and was left out.</summary>
    NotALibrary,
    /// <summary>An input is not the format its extension names, and was compared as text.</summary>
    NotItsFormat,
    /// <summary>
    /// <c>.pbd</c> files sit beside the <c>.pbl</c> they were built from and were left out; the
    /// library is compared from its source.
    /// </summary>
    CompiledBesideSource,
    /// <summary>Compiled forms of objects whose source is also on the same side were set aside.</summary>
    CompiledSetAside,
    /// <summary>
    /// A <c>ws_objects</c> folder, PowerBuilder's source-control copy of the libraries, was not
    /// walked into from the folder above it.
    /// </summary>
    SourceControlCopy,
    /// <summary>An entry cannot be read whole, so it is listed as modified without being compared.</summary>
    UnreadableEntry,
    /// <summary>A set holds several differing entries for one name, so none of them was paired.</summary>
    EntryWithConflictingDuplicates,
}

/// <summary>
/// One caveat about the set a compare was built from.
/// </summary>
public sealed record FileSetNote(
    FileSetNoteKind Kind,
    ComparisonSide Side,
    string Name,
    IReadOnlyList<string> Paths,
    string? Detail = null);

/// <summary>
/// What a list of inputs expands into: the files to compare, and the notes collected on the way.
/// </summary>
public sealed record FileSetExpansion(
    IReadOnlyList<string> Files,
    IReadOnlyList<FileSetNote> Notes);

/// <summary>
/// Expands what the caller named into the file set a compare is performed on.
/// </summary>
public static class FileSetExpander
{
    /// <summary>
    /// The directories PowerBuilder creates beside a project's source for its build output.
    /// Matched case-insensitively.
    /// </summary>
    private static readonly HashSet<string> BuildOutput = new(
        [".pb", "build"],
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Whether <paramref name="folder"/> is left out of a walk: a <c>_BackupFiles</c> folder
    /// anywhere, and the build output folders when they sit beside a project file.
    /// </summary>
    private static bool IsSolutionOutput(string folder, bool besideAProject)
    {
        var name = Path.GetFileName(folder);
        return string.Equals(name, "_BackupFiles",
                   StringComparison.OrdinalIgnoreCase) ||
               (besideAProject && BuildOutput.Contains(name));
    }

    /// <summary>
    /// Walks <paramref name="folder"/> depth-first in name order and passes <paramref name="take"/>
    /// every expandable file beneath it.
    /// </summary>
    /// <remarks>
    /// Folders are keyed by their resolved link target, so a folder reached twice is walked once.
    /// A <c>ws_objects</c> folder is noted rather than walked, and a folder that cannot be read is
    /// noted with what went wrong. A folder given with forward slashes only hands its paths on
    /// in that form.
    /// </remarks>
    private static void Walk(string folder, ComparisonSide side, Action<string> take,
        List<FileSetNote> notes, CancellationToken cancellation)
    {
        var forward = folder.Contains('/', StringComparison.Ordinal)
                      && !folder.Contains('\\', StringComparison.Ordinal);
        string Forward(string path) => forward ? path.Replace('\\', '/') : path;

        var seenFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var pending = new Stack<string>();
        if (seenFolders.Add(Resolve(folder)))
        {
            pending.Push(folder);
        }

        while (pending.Count > 0)
        {
            cancellation.ThrowIfCancellationRequested();
            var current = pending.Pop();
            try
            {
                foreach (var file in Directory.EnumerateFiles(current)
                             .Where(file =>
                             {
                                 cancellation.ThrowIfCancellationRequested();
                                 return SupportedInputs.IsExpandable(file);
                             })
                             .Order(StringComparer.OrdinalIgnoreCase))
                {
                    cancellation.ThrowIfCancellationRequested();
                    take(Forward(file));
                }
                cancellation.ThrowIfCancellationRequested();
                // Build output folders are only skipped beside a project file.
                var holdsAProject = Directory.EnumerateFiles(current, "*.pbproj").Any();
                // Children are pushed in reverse order so they are walked in name order.
                foreach (var child in Directory.EnumerateDirectories(current)
                             .Where(child =>
                             {
                                 cancellation.ThrowIfCancellationRequested();
                                 return !IsSolutionOutput(child, holdsAProject);
                             })
                             .Order(StringComparer.OrdinalIgnoreCase)
                             .Reverse())
                {
                    cancellation.ThrowIfCancellationRequested();
                    if (string.Equals(Path.GetFileName(child),
                            "ws_objects",
                            StringComparison.OrdinalIgnoreCase))
                    {
                        notes.Add(new FileSetNote(
                            FileSetNoteKind.SourceControlCopy, side, Forward(child),
                            [Forward(child)]));
                        continue;
                    }
                    // A directory link is keyed by its target, so the same folder behind it is
                    // not walked twice under two names.
                    if (seenFolders.Add(Resolve(child)))
                    {
                        pending.Push(child);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException
                                             or UnauthorizedAccessException
                                             or System.Security.SecurityException)
            {
                // What sits beneath an unreadable folder is missing from the set.
                notes.Add(new FileSetNote(
                    FileSetNoteKind.UnreadableFolder,
                    side,
                    current,
                    [],
                    ex.Message));
            }
        }

    }

    /// <summary>
    /// The final target of <paramref name="path"/> when it is a link, otherwise its full path.
    /// When the link cannot be resolved, the full path is used.
    /// </summary>
    private static string Resolve(string path)
    {
        try
        {
            return new DirectoryInfo(path).ResolveLinkTarget(returnFinalTarget: true)?.FullName
                   ?? FullPathOf(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return FullPathOf(path);
        }
    }

    /// <summary>
    /// The full path of <paramref name="path"/>, or the path itself when it cannot be made
    /// full: an invalid or unsupported spelling, or one that is too long.
    /// </summary>
    private static string FullPathOf(string path)
    {
        try
        {
            return Path.GetFullPath(path);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return path;
        }
    }

    /// <summary>
    /// Expands <paramref name="paths"/> into the files a compare over them uses: a file stands
    /// for itself, a folder for the files recognised beneath it (recursively, in name order,
    /// with duplicates settled by <see cref="FullPathOf"/>), and every other name for a
    /// <see cref="FileSetNoteKind.MissingInput"/> note. Blank names are skipped.
    /// </summary>
    public static FileSetExpansion Expand(IReadOnlyList<string> paths, ComparisonSide side = ComparisonSide.Old)
        => Expand(paths, side, CancellationToken.None);

    /// <summary>
    /// The cancellable form of <see cref="Expand(IReadOnlyList{string}, ComparisonSide)"/>: a
    /// walk checks the token between folders and between the entries of one, so an expansion
    /// can be stopped while it is still enumerating.
    /// </summary>
    public static FileSetExpansion Expand(
        IReadOnlyList<string> paths,
        ComparisonSide side,
        CancellationToken cancellation)
    {
        ArgumentNullException.ThrowIfNull(paths);
        cancellation.ThrowIfCancellationRequested();
        var expanded = new List<string>();
        var notes = new List<FileSetNote>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        void Take(string path)
        {
            if (seen.Add(FullPathOf(path)))
            {
                expanded.Add(path);
            }
        }

        foreach (var raw in paths)
        {
            cancellation.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(raw))
            {
                continue;
            }

            if (File.Exists(raw))
            {
                Take(raw);
            }
            else if (Directory.Exists(raw))
            {
                Walk(raw, side, Take, notes, cancellation);
            }
            else
            {
                notes.Add(new FileSetNote(FileSetNoteKind.MissingInput, side, raw, []));
            }
        }

        cancellation.ThrowIfCancellationRequested();
        return new FileSetExpansion(expanded, notes);
    }
}

/// <summary>
/// The human-readable form of every note.
/// </summary>
public static class FileSetNoteText
{
    /// <summary>The ASCII name of a note kind, for machine-readable surfaces.</summary>
    public static string Kind(FileSetNoteKind kind) => kind switch
    {
        FileSetNoteKind.AmbiguousName => "ambiguous-name",
        FileSetNoteKind.MissingInput => "missing-input",
        FileSetNoteKind.UnreadableFolder => "unreadable-folder",
        FileSetNoteKind.NotALibrary => "not-a-library",
        FileSetNoteKind.NotItsFormat => "not-its-format",
        FileSetNoteKind.CompiledBesideSource => "compiled-beside-source",
        FileSetNoteKind.CompiledSetAside => "compiled-set-aside",
        FileSetNoteKind.SourceControlCopy => "source-control-copy",
        FileSetNoteKind.UnreadableEntry => "unreadable-entry",
        FileSetNoteKind.EntryWithConflictingDuplicates => "entry-with-conflicting-duplicates",
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };

    /// <summary>The name a side is shown by.</summary>
    public static string Side(ComparisonSide side) =>
        side == ComparisonSide.Old ? "old" : "new";

    /// <summary>
    /// The sentence a note reads as.
    /// </summary>
    public static string Describe(FileSetNote note)
    {
        ArgumentNullException.ThrowIfNull(note);
        var side = note.Side == ComparisonSide.Old ? "old" : "new";
        var count = note.Paths.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
        return note.Kind switch
        {
            FileSetNoteKind.AmbiguousName =>
                $"{count} inputs on the {side} side are named {note.Name}, so none of them was paired.",
            FileSetNoteKind.MissingInput =>
                $"{note.Name} does not exist, so the {side} side is compared without it.",
            FileSetNoteKind.UnreadableFolder =>
                $"{note.Name} could not be read to the bottom ({note.Detail}); what is beneath it is missing from the {side} side.",
            FileSetNoteKind.NotALibrary =>
                $"{note.Name} is not a PowerBuilder library, and was left out of the {side} side.",
            FileSetNoteKind.NotItsFormat =>
                $"{note.Name} is not the format its extension names, and was compared as text: {note.Detail}",
            FileSetNoteKind.CompiledBesideSource =>
                $"{count} .pbd file(s) on the {side} side sit beside the .pbl they were built from, and were left out: the library is compared from its source.",
            FileSetNoteKind.CompiledSetAside =>
                $"{count} compiled form(s) of objects whose source is also on the {side} side were set aside: the source is compared.",
            FileSetNoteKind.SourceControlCopy =>
                $"{note.Name} is PowerBuilder's source-control copy of the libraries, and was not walked into from the folder above it.",
            FileSetNoteKind.UnreadableEntry =>
                $"{note.Name} on the {side} side cannot be read whole ({note.Detail}), so it is listed as modified without being compared.",
            FileSetNoteKind.EntryWithConflictingDuplicates =>
                $"{count} differing entries on the {side} side are named {note.Name}, so none of them was paired.",
            _ => throw new ArgumentOutOfRangeException(nameof(note)),
        };
    }
}
