using System.Windows.Controls;

namespace PrineVik.App.Views;

/// <summary>
/// Displays library.
/// </summary>
public partial class LibraryView : UserControl
{
    /// <summary>
    /// Loads the layout; the document model stays in LibraryDocument.
    /// </summary>
    public LibraryView()
    {
        // Only loads the layout. All behaviour comes through bindings to the data context.
        InitializeComponent();
    }
}
