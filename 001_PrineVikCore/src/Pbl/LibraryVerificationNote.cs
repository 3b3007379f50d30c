namespace PrineVik.Core.Pbl;

/// <summary>A rebuild input and the number of libraries it names.</summary>
public sealed record LibraryVerificationInput(string Path, int LibraryCount);

/// <summary>
/// A note about a library met while verifying what a rebuild would use.
/// </summary>
public sealed record LibraryVerificationNote(LibraryVerificationNoteKind Kind, string Path, string? Detail = null)
{
    /// <summary>The rebuild input this reached, or null for a warning raised with nothing to rebuild.</summary>
    public string? Input { get; init; }

    /// <summary>True when this note means the library was not examined at all.</summary>
    public bool LeavesLibrariesUnverified => Kind is LibraryVerificationNoteKind.UnreadableFolder or LibraryVerificationNoteKind.MissingList or LibraryVerificationNoteKind.UnreadableList;
}
