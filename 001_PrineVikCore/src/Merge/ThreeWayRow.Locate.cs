namespace PrineVik.Core.Merge;

public sealed partial record ThreeWayRow
{
    /// <summary>
    /// The side a column's text comes from, and the row's index in that side's own rows: File1
    /// reads the left, File2 the right, and Base whichever side kept a base line, left first (as
    /// BaseLine does). A column whose side has no row here reads the other side.
    /// </summary>
    public (MergeSide Side, int Row) Locate(ThreeWayColumn column)
    {
        bool left = column switch
        {
            ThreeWayColumn.File1 => LeftIndex is not null,
            ThreeWayColumn.File2 => RightIndex is null,
            _ => Left?.OldLine is not null || Right?.OldLine is null && LeftIndex is not null,
        };
        return left ? (MergeSide.File1, LeftIndex!.Value) : (MergeSide.File2, RightIndex!.Value);
    }
}
