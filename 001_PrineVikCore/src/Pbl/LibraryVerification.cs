namespace PrineVik.Core.Pbl;

/// <summary>
/// The verdict on one library of a <see cref="LibraryVerificationRun"/>.
/// </summary>
/// <remarks>
/// <see cref="Path"/> is the path of the library; <see cref="ListedBy"/>
/// is what listed it, if anything. <see cref="Failure"/> and
/// <see cref="FailureMessage"/> are set only when the library could not
/// be read.
/// </remarks>
public sealed record LibraryVerification(
    string Path,
    string? ListedBy,
    LibraryState State,
    PblFlavour? Flavour,
    IReadOnlyList<PblFinding> Findings,
    LibraryReadFailure? Failure = null,
    string? FailureMessage = null)
{
    /// <summary>The findings of <see cref="PblFindingSeverity.Error"/> severity.</summary>
    public int ErrorCount => Findings.Count(f => f.Severity == PblFindingSeverity.Error);

    /// <summary>The findings of <see cref="PblFindingSeverity.Warning"/> severity.</summary>
    public int WarningCount => Findings.Count(f => f.Severity == PblFindingSeverity.Warning);
}

/// <summary>How many of a run's libraries fall to each state.</summary>
public sealed record LibraryVerificationCounts(
    int Valid,
    int Warnings,
    int Damaged,
    int Unreadable,
    int Missing)
{
    /// <summary>Every library the run counted, whatever its state.</summary>
    public int Total => Valid + Warnings + Damaged + Unreadable + Missing;

    /// <summary>Counts the libraries of <paramref name="libraries"/> by state.</summary>
    public static LibraryVerificationCounts Of(IEnumerable<LibraryVerification> libraries)
    {
        // An empty sequence is allowed and yields all-zero counts, so Total is 0.
        ArgumentNullException.ThrowIfNull(libraries);

        // One slot per LibraryState, indexed by the enum's numeric value; this assumes the five
        // states are numbered 0 to 4, so a new state or renumbering would throw or miscount.
        var tally = new int[5];
        // The sequence is enumerated exactly once, so a lazy query is evaluated only here.
        foreach (var library in libraries)
        {
            // A state outside that range throws IndexOutOfRangeException rather than being
            // skipped.
            tally[(int)library.State]++;
        }

        // Arguments follow the record's order, Valid through Missing; swapping two would silently
        // mislabel counts since all are int.
        return new(tally[(int)LibraryState.Valid], tally[(int)LibraryState.Warnings],
            tally[(int)LibraryState.Damaged], tally[(int)LibraryState.Unreadable],
            tally[(int)LibraryState.Missing]);
    }
}

/// <summary>
/// A whole library verification run: its inputs, the verdict on each
/// library, the <see cref="LibraryVerificationNote"/>s on what was not
/// verified, and the <see cref="LibraryVerificationCounts"/> of the verdicts.
/// </summary>
public sealed record LibraryVerificationRun(
    IReadOnlyList<LibraryVerificationInput> Inputs,
    IReadOnlyList<LibraryVerification> Libraries,
    IReadOnlyList<LibraryVerificationNote> Notes)
{
    // Computed once, when the run is created.
    /// <summary>How the run's libraries fall to each of <see cref="LibraryState"/>.</summary>
    public LibraryVerificationCounts Counts { get; } = LibraryVerificationCounts.Of(Libraries);

    /// <summary>
    /// The number of notes that leave libraries unverified.
    /// </summary>
    public int Unverified => Notes.Count(n => n.LeavesLibrariesUnverified);

    /// <summary>
    /// <c>true</c> when no library is damaged, unreadable or missing and no
    /// note leaves libraries unverified; libraries with warnings still count
    /// as valid.
    /// </summary>
    public bool Valid =>
        Counts.Damaged + Counts.Unreadable + Counts.Missing + Unverified == 0;
}
