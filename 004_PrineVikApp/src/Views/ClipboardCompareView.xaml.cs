/*
 * Builds the control from its XAML markup when it is constructed.
 */
using System.Windows.Controls;

namespace PrineVik.App.Views;

public partial class ClipboardCompareView : UserControl
{
    public ClipboardCompareView()
    {
        InitializeComponent();
    }
}
