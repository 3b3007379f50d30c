using System.Globalization;
using System.IO;
using PrineVik.App.Resources;
using PrineVik.Core.Pbl;

namespace PrineVik.App.ViewModels;

/// <summary>
/// One line of the library-verification view: a library, and what it came to.
///
/// The indicator leads the line and the words say the same thing a second time, so the
/// picture never stands in for the words. A library that cannot be opened and one that
/// opens but carries errors both read as trouble - but they are not the same trouble,
/// and the line is where that is said.
/// </summary>
public sealed class VerificationLine
{
    public VerificationLine(LibraryVerification library)
    {
        ArgumentNullException.ThrowIfNull(library);
        Library = library;

        var findings = new List<FindingLine>();
        // Errors before warnings, so the first finding is the one that decides whether
        // the library is gone rather than the one that is noted in passing.
        findings.AddRange(library.Findings.OrderByDescending(f => f.Severity).Select(f => new FindingLine(f)));
        Findings = findings;
    }

    public LibraryVerification Library { get; }

    /// <summary>
    /// Mirrors the verification itself; this line computes no state of its own.
    /// </summary>
    public LibraryState State => Library.State;

    public string StateText => Library.State switch
    {
        LibraryState.Valid => Strings.Verification_StateValid,
        LibraryState.Warnings => Strings.Verification_StateWarnings,
        LibraryState.Damaged => Strings.Verification_StateDamaged,
        LibraryState.Unreadable => Strings.Verification_StateUnreadable,
        _ => Strings.Verification_StateMissing,
    };

    /// <summary>A library found damaged, a library PowerBuilder could not open, or a
    /// library the list names and the disk does not hold.</summary>
    public bool IsProblem => Library.State is LibraryState.Damaged or LibraryState.Unreadable
        or LibraryState.Missing;

    /// <summary>Whether this library stands on its own to be opened and read.</summary>
    public bool CanOpen => Library.State is LibraryState.Valid or LibraryState.Warnings or LibraryState.Damaged;

    /// <summary>The library on its own, for the line to be read down a pane.</summary>
    public string Name => Path.GetFileName(Library.Path);

    /// <summary>The folder it sits in, or an empty string when the path has none.</summary>
    public string Folder => Path.GetDirectoryName(Library.Path) ?? string.Empty;

    /// <summary>
    /// Blank, not zero, for a library that could not be opened, because its counts were never read
    /// and a 0 would claim it was clean.
    /// </summary>
    public string ErrorsText => CanOpen
        ? Library.ErrorCount.ToString(CultureInfo.CurrentCulture) : string.Empty;
    public string WarningsText => CanOpen
        ? Library.WarningCount.ToString(CultureInfo.CurrentCulture) : string.Empty;

    /// <summary>What the library found, in a word or a sentence - errors before
    /// warnings, and the failure for a library that said nothing itself.</summary>
    public string FirstFinding => Library.State switch
    {
        // The engine's own words: they are what -CI would have printed, and they carry
        // the code PowerBuilder raised when it had one.
        LibraryState.Unreadable => Library.FailureMessage ?? string.Empty,
        LibraryState.Missing when Library.ListedBy is { } list
            => Format(Strings.Verification_NamedBy, Path.GetFileName(list)),
        LibraryState.Missing => Strings.Verification_NotThere,
        _ => Findings.Count == 0 ? string.Empty : Findings[0].ToString(),
    };

    public IReadOnlyList<FindingLine> Findings { get; }

    /// <summary>What was read off this library, once, at the head of its pane.</summary>
    public string Heading
        => Library.State switch
        {
            LibraryState.Unreadable
                => Format(Strings.Verification_HeadingUnreadable, Library.Path, Library.FailureMessage),
            LibraryState.Missing => Library.ListedBy is { } list
                ? Format(Strings.Verification_HeadingMissingListed, Library.Path, list)
                : Format(Strings.Verification_HeadingMissing, Library.Path),
            _ => Findings.Count == 0
                ? Format(Strings.Verification_HeadingClean, Library.Path)
                : Format(Strings.Verification_HeadingFindings,
                    Library.Path,
                    Strings.Counted(Library.ErrorCount, Strings.Count_Errors_One, Strings.Count_Errors),
                    Strings.Counted(Library.WarningCount, Strings.Count_Warnings_One, Strings.Count_Warnings)),
        };

    /// <summary>
    /// Name and state as one string, so a screen reader or UI automation reads both rather than
    /// only the indicator.
    /// </summary>
    public override string ToString() => Format(Strings.Verification_Automation, Name, StateText);

    private static string Format(string format, params object[] arguments)
        => string.Format(CultureInfo.CurrentCulture, format, arguments);
}
