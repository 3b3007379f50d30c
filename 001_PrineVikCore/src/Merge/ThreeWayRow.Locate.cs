using PrineVik.Core.Diff;

namespace PrineVik.Core.Merge;

public sealed partial record ThreeWayRow
{
    /// <summary>
    /// The side a column's text comes from, and that side's row: File1 reads the left row, File2
    /// the right one, and Base whichever side kept a base line, left first (as BaseLine does).
    /// </summary>
    public (MergeSide Side, DiffRow? Row) Locate(ThreeWayColumn column) => column switch
    {
        ThreeWayColumn.File1 => (MergeSide.File1, Left),
        ThreeWayColumn.File2 => (MergeSide.File2, Right),
        _ when Left?.OldLine is not null => (MergeSide.File1, Left),
        _ => (MergeSide.File2, Right),
    };
}
