namespace PrineVik.Core.Merge;

/// <summary>
/// The classification of an object in 2-way and 3-way comparison.
/// </summary>
/// <remarks>
/// <see cref="Edited"/>, <see cref="NewRemoved"/> and the two restored states are transient tool
/// results only; they are deliberately not known PowerBuilder file states or registry state names.
/// </remarks>
public enum MergeState
{
    /// <summary>
    /// Persisted-looking and transient states share this enum, so a value name alone cannot tell
    /// which kind it is.
    /// </summary>
    Unchanged,
    New,
    NewRemoved,
    Modified,
    ModifiedRestored,
    Deleted,
    DeletedRestored,
    Edited,

    /// <summary>Some of the item's changes were taken and some put back.</summary>
    Mixed,
}
