namespace PrineVik.Core.Compare;

/// <summary>
/// PrineVik's object/entry-level classification.
/// </summary>
public enum ChangeStatus
{
    /// <summary>
    /// Renamed states separate a renamed object whose content matches from one that also changed.
    /// </summary>
    Unchanged,
    New,
    Modified,
    Deleted,
    RenamedUnchanged,
    RenamedModified,
}
