using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using PrineVik.Core.Compare;
using PrineVik.Core.Hosting;
using PrineVik.Core.Text;

namespace PrineVik.Core.Pbl;

/// <summary>
/// Validates a set of named things: each one is a library, and a list of them is expanded first.
/// </summary>
/// <remarks>
/// <para>
/// A path may be a library, a folder searched for libraries, or a workspace, target, Solution or
/// Project file whose libraries are expanded. A library reached twice is verified once.
/// </para>
/// <para>
/// <b>The checks are <see cref="PblValidator"/>'s.</b> A library's findings are the validator's own,
/// handed upward unchanged.
/// </para>
/// <para>
/// <b>The verdict names what was found.</b> <c>Valid</c> is <i>nothing</i> — no errors and no
/// warnings; any warning makes it <c>Warnings</c>, and any error <c>Damaged</c>.
/// </para>
/// </remarks>
public static partial class LibraryVerifier
{
    /// <summary>Expands the paths into the libraries they stand for, each library once.</summary>
    public static LibraryVerificationPlan Plan(IReadOnlyList<string> paths, CancellationToken cancellation = default)
    {
        ArgumentNullException.ThrowIfNull(paths);

        var inputs = new List<LibraryVerificationInput>();
        var libraries = new List<LibraryCandidate>();
        var notes = new List<LibraryVerificationNote>();
        var lists = new List<string>();
        // Keys are full paths compared without case, so "C:\a.pbl" and "c:\A.PBL" reached from two
        // lists count as one library, and only the first reaching keeps it.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (string path in paths)
        {
            cancellation.ThrowIfCancellationRequested();

            var reached = new List<LibraryCandidate>();
            // Notes already in the list belong to earlier paths; only those from this index on are
            // relabelled with this path.
            int firstNote = notes.Count;
            Expand(path, reached, notes, lists, cancellation);

            // Every gap this path ran into is told as this path's.
            for (int i = firstNote; i < notes.Count; i++)
                notes[i] = notes[i] with { Input = path };

            foreach (LibraryCandidate library in reached)
            {
                if (seen.Add(FullPathOf(library.Path)))
                    libraries.Add(library);
            }

            // The count is of what this path reached, duplicates included, so an input still
            // reports its libraries when an earlier path already claimed them.
            inputs.Add(new LibraryVerificationInput(path, reached.Count));
        }

        return new LibraryVerificationPlan(inputs, libraries, notes) { Lists = lists };
    }

    /// <summary>Verifies one library: missing, unreadable, or the validator's verdict on it.</summary>
    public static LibraryVerification VerifyOne(LibraryCandidate library, PblValidationOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(library);

        // A missing file is reported as missing, not thrown, so one absent entry in a list never
        // stops the run.
        if (!File.Exists(library.Path))
        {
            return new LibraryVerification(library.Path, library.ListedBy, LibraryState.Missing, null,
                Array.Empty<PblFinding>(), null, null);
        }

        try
        {
            using PblContainer container = PblContainer.Open(library.Path, null);

            PblValidationReport report = PblValidator.Validate(container, options);
            // Errors outrank warnings: a report with both is Damaged.
            LibraryState state = report.ErrorCount > 0 ? LibraryState.Damaged
                : report.WarningCount > 0 ? LibraryState.Warnings
                : LibraryState.Valid;

            return new LibraryVerification(library.Path, library.ListedBy, state, container.Flavour,
                report.Findings, null, null);
        }
        catch (PblException ex)
        {
            // A file that opens but does not parse as a library is NotALibrary; a file the system
            // would not let us read is Unreadable. Other exceptions propagate.
            return Unreadable(library, LibraryReadFailure.NotALibrary, ex.Message);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Unreadable(library, LibraryReadFailure.Unreadable, ex.Message);
        }
    }

    /// <summary>Plans the paths, then verifies each library the plan reached.</summary>
    public static LibraryVerificationRun Verify(IReadOnlyList<string> paths, PblValidationOptions? options = null,
        CancellationToken cancellation = default)
    {
        LibraryVerificationPlan plan = Plan(paths, cancellation);
        var results = new List<LibraryVerification>();

        foreach (LibraryCandidate library in plan.Libraries)
        {
            cancellation.ThrowIfCancellationRequested();
            results.Add(VerifyOne(library, options));
        }

        return new LibraryVerificationRun(plan.Inputs, results, plan.Notes);
    }

    /// <summary>Whether a path is a folder, a library, or a list of libraries.</summary>
    public static bool StandsForLibraries(string path)
    {
        ArgumentNullException.ThrowIfNull(path);

        if (Directory.Exists(path)) return true;
        if (!File.Exists(path)) return false;

        // Probe may return null when it cannot tell, and only a definite true counts here.
        return SupportedInputs.NamesALibrary(path) || ListsLibraries(path) || PblContainer.Probe(path) == true;
    }

    /// <summary>The library lists that are expanded.</summary>
    /// <remarks>
    /// A target names its libraries in a <c>LibList</c>, a workspace its targets, a Solution its
    /// Projects and a Project its libraries — the last two as <c>Path</c> attributes in their own XML.
    /// A list this does not name is simply not one.
    /// </remarks>
    private enum ListKind { Workspace, Target, Solution, Project }

    private static ListKind? ListKindOf(string path) =>
        Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".pbw" => ListKind.Workspace,
            ".pbt" => ListKind.Target,
            ".pbsln" => ListKind.Solution,
            ".pbproj" => ListKind.Project,
            _ => null,
        };

    /// <summary>Whether the path is an existing library list.</summary>
    private static bool ListsLibraries(string path) => ListKindOf(path) is not null && File.Exists(path);

    /// <summary>Expands one path into the libraries it stands for.</summary>
    /// <remarks>
    /// A folder is searched to the bottom for the files that name a library. A list that exists is
    /// expanded, and anything else is taken as a library.
    /// </remarks>
    private static void Expand(
        string path, List<LibraryCandidate> reached, List<LibraryVerificationNote> notes,
        List<string> lists, CancellationToken cancellation)
    {
        if (Directory.Exists(path))
        {
            // The Old side is passed only because the expander needs one; nothing here compares
            // sides.
            FileSetExpansion folder = FileSetExpander.Expand([path], ComparisonSide.Old, cancellation);

            reached.AddRange(folder.Files.Where(SupportedInputs.NamesALibrary)
                .Select(f => new LibraryCandidate(f, null)));

            foreach (FileSetNote note in folder.Notes)
            {
                // Only unreadable folders and source-control copies become notes; other kinds of
                // expander note are dropped.
                if (note.Kind == FileSetNoteKind.UnreadableFolder)
                    notes.Add(new LibraryVerificationNote(
                        LibraryVerificationNoteKind.UnreadableFolder, note.Name, note.Detail));
                else if (note.Kind == FileSetNoteKind.SourceControlCopy)
                    notes.Add(new LibraryVerificationNote(
                        LibraryVerificationNoteKind.SourceControlCopy, note.Name, null));
            }

            return;
        }

        // A list-like name that does not exist falls through to being a library candidate, so it
        // is later reported as missing rather than silently lost.
        if (ListKindOf(path) is { } kind && File.Exists(path))
            ExpandList(path, kind, reached, notes, lists, cancellation);
        else
            reached.Add(new LibraryCandidate(path, null));
    }

    /// <summary>The libraries one list names, and the lists beneath it.</summary>
    private static void ExpandList(
        string list, ListKind kind, List<LibraryCandidate> reached, List<LibraryVerificationNote> notes,
        List<string> lists, CancellationToken cancellation)
    {
        cancellation.ThrowIfCancellationRequested();
        // The list is recorded before it is read, so an unreadable list still appears among the
        // lists.
        lists.Add(list);

        IReadOnlyList<string> entries;
        string folder;

        try
        {
            entries = kind switch
            {
                ListKind.Workspace => WorkspaceTargets(list),
                ListKind.Target => TargetLibraries(list),
                ListKind.Solution => XmlPaths(list, "Solution", "Projects", "Project"),
                _ => XmlPaths(list, "Project", "Libraries", "Library"),
            };
        }
        catch (XmlException xml)
        {
            notes.Add(new LibraryVerificationNote(
                LibraryVerificationNoteKind.UnreadableList, list,
                $"it is not well-formed XML at line {xml.LineNumber}, position {xml.LinePosition}"));
            return;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or FormatException)
        {
            notes.Add(new LibraryVerificationNote(LibraryVerificationNoteKind.UnreadableList, list, ex.Message));
            return;
        }

        // A list's entries stand where its own file stands, and on the machine that wrote it.
        folder = list[..Math.Max(list.LastIndexOfAny(['\\', '/']), 0)];

        foreach (string entry in entries)
        {
            // Nested lists recurse one level only: a workspace's targets are expanded as targets
            // and a Solution's Projects as Projects, neither of which recurses further.
            string resolved = Join(folder, entry, spelledLike: list);

            // A workspace's targets and a Solution's Projects are lists in turn, to be expanded.
            if (kind is ListKind.Workspace or ListKind.Solution)
            {
                if (File.Exists(resolved))
                    ExpandList(resolved,
                        kind == ListKind.Workspace ? ListKind.Target : ListKind.Project,
                        reached, notes, lists, cancellation);
                else
                    notes.Add(new LibraryVerificationNote(
                        LibraryVerificationNoteKind.MissingList, resolved, list));
                // Nested list entries never become library candidates themselves.
                continue;
            }

            if (Directory.Exists(resolved))
            {
                // A folder written into a Project is one of the Solution's source folders, its objects
                // are sources, and reading it as a library would fail.
                notes.Add(new LibraryVerificationNote(
                    LibraryVerificationNoteKind.SourceLibraryFolder, resolved, list));
                continue;
            }

            reached.Add(new LibraryCandidate(resolved, list));
        }
    }

    /// <summary>A workspace's targets, in the numbers its own file gives them.</summary>
    private static List<string> WorkspaceTargets(string workspace)
    {
        var targets = new List<(int Number, string Path)>();
        bool inTargets = false;

        foreach (string raw in SourceText.FromFile(workspace).Lines)
        {
            string line = raw.Trim();

            if (BeginTargets().IsMatch(line))
                inTargets = true;
            else if (line.StartsWith("@end", StringComparison.OrdinalIgnoreCase))
                inTargets = false;
            else if (inTargets)
                Target(line);
        }

        // Targets come back in their written number order, not file order; "2 \"b.pbt\"" before "1
        // \"a.pbt\"" yields a, then b.
        return targets.OrderBy(t => t.Number).Select(t => t.Path).ToList();

        void Target(string line)
        {
            Match match = NumberedEntry().Match(line);
            // Lines in the Targets block that are not numbered entries are skipped rather than
            // failing the list.
            if (!match.Success) return;

            // NumberStyles.None with a digits-only match means the only failure left is overflow,
            // e.g. "99999999999".
            if (!int.TryParse(match.Groups["number"].Value, NumberStyles.None,
                CultureInfo.InvariantCulture, out int number))
            {
                throw new FormatException("a target number is out of range");
            }

            targets.Add((number, Unescape(match.Groups["value"].Value)));
        }
    }

    /// <summary>A target's <c>LibList</c> — the whole of its libraries, in the order they are searched.</summary>
    private static List<string> TargetLibraries(string target)
    {
        foreach (string raw in SourceText.FromFile(target).Lines)
        {
            Match match = LibList().Match(raw.Trim());
            if (!match.Success) continue;

            // Only the first LibList line is used; empty items from "a.pbl;;b.pbl;" are dropped.
            return Unescape(match.Groups["value"].Value).Split(';')
                .Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        }

        // FormatException is caught by ExpandList and turned into an UnreadableList note.
        throw new FormatException("it has no LibList");
    }

    /// <summary>The paths a project or a Solution writes, under the elements that group them.</summary>
    private static List<string> XmlPaths(string file, string root, string group, string item)
    {
        var document = XDocument.Parse(SourceText.FromFile(file).Text);

        // The local name is compared so a namespaced root still matches; an empty document throws
        // XmlException before this.
        if (document.Root!.Name.LocalName != root)
            throw new FormatException($"its root element is not <{root}>");

        return document.Root.Elements()
            .Where(e => e.Name.LocalName == group)
            .Elements().Where(e => e.Name.LocalName == item)
            .Select(e => (string?)e.Attribute("Path")).OfType<string>()
            .Where(p => p.Trim().Length > 0).Select(p => p.Trim()).ToList();
    }

    /// <summary>
    /// An entry on the machine that wrote its list, sitting <i>in</i> it as the list is found here.
    /// </summary>
    /// <remarks>
    /// A rooted entry, or one under no folder, is taken as written. Otherwise the parts are joined with
    /// <c>/</c> where the list's own path uses <c>/</c> and never <c>\</c>, and with <c>\</c> elsewhere.
    /// <c>..</c> takes off the folder before it, unless that is a drive, <c>..</c> or <c>.</c>.
    /// </remarks>
    internal static string Join(string folder, string entry, string? spelledLike = null)
    {
        if (Path.IsPathRooted(entry) || folder.Length == 0) return entry;

        string example = spelledLike ?? folder;
        // A list path mixing both separators is joined with backslashes. For "/srv/w/app.pbw" and
        // entry "lib\a.pbl" the result is "/srv/w/lib/a.pbl".
        char separator = example.Contains('/', StringComparison.Ordinal)
                         && !example.Contains('\\', StringComparison.Ordinal)
                             ? '/' : '\\';

        var parts = folder.Split(['\\', '/']).ToList();
        // A trailing separator on the folder leaves an empty last part, dropped so the join does
        // not double it.
        if (parts[^1].Length == 0) parts.RemoveAt(parts.Count - 1);

        foreach (string part in entry.Split(['\\', '/']))
        {
            if (part.Length == 0 || part == ".") continue;

            // An empty last part comes from a leading separator, the root of "/srv"; it and a
            // drive like "C:" are never removed, so "C:" + "..\a.pbl" gives "C:\..\a.pbl".
            bool removable = parts.Count > 0 && parts[^1] is not ".." and not "."
                             && !parts[^1].EndsWith(':') && parts[^1].Length > 0;

            if (part == ".." && removable) parts.RemoveAt(parts.Count - 1);
            else parts.Add(part);
        }

        // Entries that cancel out the whole folder, such as "x" joined with "..", give ".".
        return parts.Count == 0 ? "." : string.Join(separator, parts);
    }

    private static LibraryVerification Unreadable(LibraryCandidate library,
        LibraryReadFailure failure, string message)
        => new(library.Path, library.ListedBy, LibraryState.Unreadable, null,
            Array.Empty<PblFinding>(), failure, message);

    /// <summary>
    /// The full path a library is told apart by, or the path as given where it has no full path.
    /// </summary>
    private static string FullPathOf(string path)
    {
        try
        {
            // An unresolvable path is kept as given, so duplicates of it are matched by their
            // spelling alone.
            return Path.GetFullPath(path);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return path;
        }
    }

    /// <summary>Unwinds PowerBuilder's doubled backslashes back to the single ones a path holds.</summary>
    private static string Unescape(string value) => value.Replace(@"\\", @"\", StringComparison.Ordinal);

    [GeneratedRegex(@"^@begin\s+Targets\b", RegexOptions.IgnoreCase)]
    private static partial Regex BeginTargets();

    /// <summary>
    /// The quoted value is greedy to the last quote on the line, so quotes inside a path stay in
    /// it.
    /// </summary>
    [GeneratedRegex(@"^(?<number>\d+)\s+""(?<value>.*)""\s*;?$")]
    private static partial Regex NumberedEntry();

    [GeneratedRegex(@"^LibList\s+""(?<value>.*)""\s*;?$", RegexOptions.IgnoreCase)]
    private static partial Regex LibList();
}
