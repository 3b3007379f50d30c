using System.Globalization;
using PrineVik.App.Mvvm;
using PrineVik.Core.Compare;

namespace PrineVik.App.ViewModels;

/// <summary>
/// A row in the comparison summary: one object in either side, with its status and sizes.
/// </summary>
public sealed class SummaryLine : ObservableObject
{
    private bool _isSelected;

    public SummaryLine(SummaryRow row)
    {
        // Every property reads through Row, so a null row would fail on first binding rather than
        // here.
        ArgumentNullException.ThrowIfNull(row);
        Row = row;
    }

    public SummaryRow Row { get; }

    public string Name => Row.Name;

    public override string? ToString() => Name;

    /// <summary>The change status of the object.</summary>
    public ChangeStatus Status => Row.Status;

    /// <summary>The Status, as the word shown in the summary list.</summary>
    public string StatusText => CompareSummaryDocument.Describe(Row.Status);

    /// <summary>What kind of object this is.</summary>
    public string TypeLabel => Row.TypeLabel;

    /// <summary>The size of the object in the original file, if it exists there.</summary>
    public string OldSizeText => Row.Old is null ? "" : Size(Row.OldSize);

    /// <summary>The size of the object in the new file, if it exists there.</summary>
    public string NewSizeText => Row.New is null ? "" : Size(Row.NewSize);

    /// <summary>Whether the row is selected in the grid.</summary>
    public bool IsSelected
    {
        get => _isSelected;
        // Only selection is mutable here; the other properties are fixed by Row and never raise
        // change notifications.
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// Grouped digits in the user's culture, so 1234567 shows as "1,234,567" in en-US.
    /// </summary>
    private static string Size(int bytes) => bytes.ToString("N0", CultureInfo.CurrentCulture);
}

/// <summary>Asks the shell to open a compare tab for one summary row.</summary>
public sealed class SummaryDrillDownEventArgs(SummaryRow row) : EventArgs
{
    public SummaryRow Row { get; } = row;
}

/// <summary>Asks the shell to open a report document for the current filtered summary.</summary>
public sealed class SummaryReportEventArgs(
    SummaryReportKind kind,
    IReadOnlyList<SummaryRow> rows,
    ChangeCounts counts) : EventArgs
{
    public SummaryReportKind Kind { get; } = kind;

    public IReadOnlyList<SummaryRow> Rows { get; } = rows;

    public ChangeCounts Counts { get; } = counts;
}
