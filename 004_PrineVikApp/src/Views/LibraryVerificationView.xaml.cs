using System.Windows.Controls;
using System.Windows.Input;
using PrineVik.App.ViewModels;

namespace PrineVik.App.Views;

/// <summary>
/// Displays verification of all libraries in a workpad.
/// </summary>
public partial class LibraryVerificationView : UserControl
{
    /// <summary>
    /// Enter is bound per data-context because the document is
    /// replaced whenever PBL input changes.
    /// </summary>
    public LibraryVerificationView()
    {
        InitializeComponent();
        // Subscribed before any DataContext arrives, so the first document also gets its Enter
        // binding.
        DataContextChanged += OnDataContextChanged;

        // Double-click opens a library. A single press only selects, so reading
        // the table never opens anything; Enter opens the highlighted row.
        LibraryList.MouseDoubleClick += OnRowActivated;
    }

    /// <summary>
    /// Installs the Enter binding whenever the document changes, so it stays tied to the
    /// current document object when the input is rebuilt.
    /// </summary>
    private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        // Cleared first so Enter never runs the command of a document that has been replaced. Any
        // other binding on the list is cleared with it. With no document or a different type, no
        // binding is added, so Enter does nothing.
        LibraryList.InputBindings.Clear();
        if (this.DataContext is not LibraryVerificationDocument document)
        {
            return;
        }

        LibraryList.InputBindings.Add(new KeyBinding(document.OpenLibraryCommand, Key.Enter, ModifierKeys.None));
    }

    /// <summary>
    /// Opens the row under a double-click — and only a row. A single press merely selects,
    /// the way every Explorer list does, so reading the table never launches a window. The
    /// source has to be checked because a double-click on the truncated path text is still a
    /// <c>ListViewItem</c> press, while one on the list's own blank area below the rows must
    /// not read whatever happens to be selected as a request to open it.
    /// </summary>
    private void OnRowActivated(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // The source is checked so that a double-click on the blank area below the rows, or on a
        // header, opens nothing even when a row is selected.
        if (this.DataContext is not LibraryVerificationDocument document
            || e.OriginalSource is not System.Windows.DependencyObject source
            || !IsRow(source))
        {
            return;
        }

        var command = document.OpenLibraryCommand;
        // A double-click calls the command directly, bypassing the enabled state the button
        // follows, so CanExecute is checked here.
        if (command.CanExecute(null))
        {
            command.Execute(null);
        }
    }

    /// <summary>Whether the element, or any of its visual ancestors, is a ListViewItem.</summary>
    private static bool IsRow(System.Windows.DependencyObject? source)
    {
        // Walks up visual parents until a ListViewItem is found or the root is passed.
        for (var current = source; current is not null; current = System.Windows.Media.VisualTreeHelper.GetParent(current))
        {
            if (current is ListViewItem)
            {
                return true;
            }
        }

        return false;
    }
}
