using PrineVik.Core.Merge;

namespace PrineVik.App.ViewModels;

/// <summary>
/// A place a change starts in one side's pane of the three-way merge.
/// </summary>
/// <param name="Side">The pane: File1 or File2.</param>
/// <param name="RowIndex">The row in that side's own rows.</param>
/// <param name="BaseLine">The last ancestor line at or before the row, for ordering stops from both
/// panes by where they lie in the ancestor.</param>
public sealed record ChangeStop(MergeSide Side, int RowIndex, int BaseLine);
