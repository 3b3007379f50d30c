/*
 * Turns library verification results into fixed English wording for the screen and the console.
 * State and Kind map each enum value to a short lowercase token and throw on any value outside
 * those listed. Describe builds one sentence per note kind from the note's Path and Detail.
 * FirstFinding reduces a library to a single line, and the run's Summary first formats the counts
 * through the other overload, then adds how many lists or folders went unverified. No state is
 * kept; each method reads only its argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrineVik.Core.Pbl;

/// <summary>How a library's state reads on the screen and in the console.</summary>
public static class LibraryVerificationText
{
    /// <summary>A library's state, named.</summary>
    public static string State(LibraryState state) => state switch
    {
        LibraryState.Valid => "valid",
        LibraryState.Warnings => "warnings",
        LibraryState.Damaged => "damaged",
        LibraryState.Unreadable => "unreadable",
        LibraryState.Missing => "missing",
        _ => throw new ArgumentOutOfRangeException(nameof(state)),
    };

    /// <summary>A gap's kind, named.</summary>
    public static string Kind(LibraryVerificationNoteKind kind) => kind switch
    {
        LibraryVerificationNoteKind.UnreadableFolder => "unreadable-folder",
        LibraryVerificationNoteKind.SourceControlCopy => "source-control-copy",
        LibraryVerificationNoteKind.MissingList => "missing-list",
        LibraryVerificationNoteKind.UnreadableList => "unreadable-list",
        LibraryVerificationNoteKind.SourceLibraryFolder => "source-library-folder",
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };

    /// <summary>A gap's detailed wording, per kind.</summary>
    public static string Describe(LibraryVerificationNote note)
    {
        ArgumentNullException.ThrowIfNull(note);

        // Path and Detail play different roles per kind: for UnreadableFolder and UnreadableList,
        // Detail is placed in parentheses after the path, while MissingList and
        // SourceLibraryFolder put Detail first as the one that names Path.
        return note.Kind switch
        {
            LibraryVerificationNoteKind.UnreadableFolder
                => note.Path + " could not be read to the bottom (" + note.Detail
                   + "); the libraries beneath it were not verified.",
            LibraryVerificationNoteKind.SourceControlCopy
                => note.Path + " is PowerBuilder's source-control copy of the libraries, and was not "
                   + "walked into from the folder above it.",
            LibraryVerificationNoteKind.MissingList
                => note.Detail + " names " + note.Path + ", which is not there; its libraries were not verified.",
            LibraryVerificationNoteKind.UnreadableList
                => $"The library list of {note.Path} could not be read ({note.Detail}).",
            LibraryVerificationNoteKind.SourceLibraryFolder
                => note.Detail + " names " + note.Path + ", a Solution library folder: its objects are "
                   + "sources, which check reads, not a library to verify.",
            _ => throw new ArgumentOutOfRangeException(nameof(note)),
        };
    }

    /// <summary>
    /// A library's most serious finding, as one word-for-word line the tree and the report both write.
    /// </summary>
    public static string FirstFinding(LibraryVerification library)
    {
        ArgumentNullException.ThrowIfNull(library);

        // Missing and Unreadable are answered before the findings are looked at, so their findings
        // never reach this line; an Unreadable library with no FailureMessage gives an empty
        // string.
        if (library.State == LibraryState.Missing)
            return library.ListedBy is { } listed ? "named by " + listed : "not there";
        if (library.State == LibraryState.Unreadable)
            return library.FailureMessage ?? string.Empty;
        if (library.Findings.Count == 0) return string.Empty;

        // OrderByDescending is a stable sort, so among findings sharing the highest Severity the
        // earliest in the list wins; for severities 1, 3, 3 it is the first 3. First cannot fail
        // because the empty case returned above.
        PblFinding worst = library.Findings.OrderByDescending(f => f.Severity).First();
        // A finding with an entry reads as code then the entry in brackets, so code C with entry e
        // gives "C [e]".
        return worst.Entry is { } entry ? worst.Code + " [" + entry + "]" : worst.Code;
    }

    /// <summary>
    /// The summary line a run ends with — the counts, then how many lists or folders could not be read.
    /// </summary>
    public static string Summary(LibraryVerificationRun run)
    {
        ArgumentNullException.ThrowIfNull(run);

        var tail = Summary(run.Counts);
        int gaps = run.Unverified;

        // Zero gaps leaves the counts line alone, one gives the singular sentence, and any other
        // value, for example 3, gives "3 lists or folders could not be read".
        return gaps switch
        {
            0 => tail,
            1 => tail + " 1 list or folder could not be read, and its libraries were not verified.",
            _ => $"{tail} {gaps} lists or folders could not be read, and their libraries were not verified.",
        };
    }

    /// <summary>The counts, each named where it is not zero — <c>1 valid, 2 missing</c>.</summary>
    public static string Summary(LibraryVerificationCounts counts)
    {
        ArgumentNullException.ThrowIfNull(counts);

        var parts = new List<string>();
        if (counts.Valid > 0) parts.Add($"{counts.Valid} valid");
        if (counts.Warnings > 0) parts.Add($"{counts.Warnings} with warnings");
        if (counts.Damaged > 0) parts.Add($"{counts.Damaged} damaged");
        if (counts.Unreadable > 0) parts.Add($"{counts.Unreadable} unreadable");
        if (counts.Missing > 0) parts.Add($"{counts.Missing} missing");

        // The noun follows Total, not the sum of the parts: Valid 1 and Missing 2 with Total 3
        // give "3 libraries: 1 valid, 2 missing." When every count is zero the result is "0
        // libraries." whatever Total holds.
        string noun = counts.Total == 1 ? "library" : "libraries";
        return parts.Count == 0 ? "0 libraries."
            : $"{counts.Total} {noun}: " + string.Join(", ", parts) + ".";
    }
}
