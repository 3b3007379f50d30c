namespace PrineVik.App.Controls;

using PrineVik.App.ViewModels;

/// <summary>The status-line icon for an item's result state.</summary>
public enum MergeIcon
{
    /// <summary>
    /// None means no icon is drawn for the item.
    /// </summary>
    None,
    New, NewRemoved,
    Modified, ModifiedRestored,
    Deleted, DeletedRestored,
    Edited,
    RenamedUnchanged, RenamedModified,
}
