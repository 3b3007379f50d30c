/*
 * The kinds of note a library verification can raise about folders, lists and copies.
 */
namespace PrineVik.Core.Pbl;

public enum LibraryVerificationNoteKind
{
    UnreadableFolder,
    SourceControlCopy,
    MissingList,
    UnreadableList,
    SourceLibraryFolder,
}
