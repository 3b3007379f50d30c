/*
 * Immutable event data holding two row numbers, a first visible row and a document row, set once
 * at construction.
 */
namespace PrineVik.App.Controls;

public sealed class DiffMinimapScrollEventArgs : EventArgs
{
    public DiffMinimapScrollEventArgs(int firstVisibleRow, int documentRow)
    {
        FirstVisibleRow = firstVisibleRow;
        DocumentRow = documentRow;
    }

    public int FirstVisibleRow { get; }

    public int DocumentRow { get; }
}
