namespace PrineVik.Core.Merge;

/// <summary>The user-facing column chosen for one side of a three-way line.</summary>
/// <remarks>
/// These columns are panes in the editor, not durable registry States. They let the user
/// distinguish PowerBuilder file1/file2 from the original ancestor named base.
/// </remarks>
public enum ThreeWayColumn
{
    File1,
    Base,
    File2,
}
