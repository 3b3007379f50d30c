using PrineVik.Core.Compare;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrineVik.App.Views;

public partial class CompareSummaryView : UserControl
{
    public CompareSummaryView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        // Complete a rename pair before the list handles the click itself.
        RowList.PreviewMouseLeftButtonDown += OnPreviewRowClicked;
        RowList.MouseDoubleClick += OnRowActivated;
    }

    /// <summary>
    /// A plain click on the other half of a rename pair — a deleted and a new row —
    /// adds that row to the one already selected, so both halves are selected together.
    /// </summary>
    private void OnPreviewRowClicked(object sender, MouseButtonEventArgs e)
    {
        // With Ctrl or Shift held, the list's own multi-selection applies.
        if (Keyboard.Modifiers != ModifierKeys.None) return;
        if (e.OriginalSource is not DependencyObject source) return;
        // Clicks outside a row, such as on blank space or the header, are left to the list.
        if (ItemsControl.ContainerFromElement(RowList, source) is not ListViewItem container) return;
        if (container.DataContext is not ViewModels.SummaryLine line) return;

        // The selection is copied before it changes.
        var selected = RowList.SelectedItems.OfType<ViewModels.SummaryLine>().ToArray();
        if (!CompletesRenamePair(selected, line)) return;

        container.IsSelected = true;
        container.Focus();
        // Handling the click stops the list from replacing the selection with the clicked row
        // alone.
        e.Handled = true;
    }

    /// <summary>
    /// The pair to complete: exactly one other row is selected, and of the two,
    /// one is deleted and the other new.
    /// </summary>
    internal static bool CompletesRenamePair(IReadOnlyList<ViewModels.SummaryLine> selected, ViewModels.SummaryLine candidate)
        => selected.Count == 1
           && !ReferenceEquals(selected[0], candidate)
           && (selected[0].Status == ChangeStatus.Deleted && candidate.Status == ChangeStatus.New
               || selected[0].Status == ChangeStatus.New && candidate.Status == ChangeStatus.Deleted);

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Cleared first, so no previous document's command stays bound. Any other data context
        // leaves no bindings.
        RowList.InputBindings.Clear();
        if (DataContext is not ViewModels.CompareSummaryDocument d) return;

        // Enter opens the selection's comparison, like double-clicking a row.
        RowList.InputBindings.Add(new KeyBinding(d.DrillDownCommand, Key.Enter, ModifierKeys.None));
        // Ctrl+Enter does the same as Enter.
        RowList.InputBindings.Add(new KeyBinding(d.DrillDownCommand, Key.Enter, ModifierKeys.Control));
    }

    /// <summary>A double-click on a row opens the selection's comparison; elsewhere in the list it does nothing.</summary>
    private void OnRowActivated(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not ViewModels.CompareSummaryDocument d) return;
        // Double-clicks on the header, scroll bar or empty space are ignored.
        if (e.OriginalSource is not DependencyObject source || !IsRow(source)) return;
        if (d.DrillDownCommand.CanExecute(null)) d.DrillDownCommand.Execute(null);
    }

    /// <summary>Whether the element lies inside a row of the list.</summary>
    private static bool IsRow(DependencyObject source)
    {
        for (var o = source; o != null; o = System.Windows.Media.VisualTreeHelper.GetParent(o))
            if (o is ListViewItem) return true;
        return false;
    }
}
