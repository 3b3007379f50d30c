namespace PrineVik.App.ViewModels;

/// <summary>
/// Where a change stands among all changes and among the changes of its item, such as 1 of 3.
/// </summary>
public interface IHasChangePosition
{
    /// <summary>
    /// Ordinals count from 1, as in "1 of 3", and are measured against the matching total.
    /// </summary>
    int ChangeOrdinal { get; }
    int ChangeTotal { get; }
    /// <summary>The change ordinal and total as one line, empty when there is no change.</summary>
    string ChangePosition { get; }
    int WithinItemOrdinal { get; }
    int WithinItemTotal { get; }
}
