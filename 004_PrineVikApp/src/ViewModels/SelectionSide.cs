namespace PrineVik.App.ViewModels;

/// <summary>The old or the new side of a comparison.</summary>
public enum SelectionSide
{
    /// <summary>
    /// Old is the left side and New is the right.
    /// </summary>
    Old,
    New,
}
