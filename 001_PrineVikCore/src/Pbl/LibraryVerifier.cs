namespace PrineVik.Core.Pbl;

/// <summary>
/// A library path considered for verification, and what listed it.
/// </summary>
public sealed record LibraryCandidate(string Path, string ListedBy);

/// <summary>
/// NotPbl, Unreadable and Unverified mark a library as not examined; Missing and NoSourceDrive do
/// not.
/// </summary>
public enum LibraryVerificationNoteKind
{
    /// <summary>The candidate is not in the PBL format.</summary>
    NotPbl,
    /// <summary>The library file is missing.</summary>
    Missing,
    /// <summary>The file exists but is not a library whose objects anything here reads.</summary>
    Unreadable,
    /// <summary>
    /// A resource library that exists but could not be examined: it is not a real PBL
    /// container, or it failed structural checks.
    /// </summary>
    Unverified,
    /// <summary>An overlay matched a library that exists only on a drive this run did not see.</summary>
    NoSourceDrive,
}
