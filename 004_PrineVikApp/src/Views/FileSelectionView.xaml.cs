using System.Windows;
using System.Windows.Controls;
using PrineVik.App.ViewModels;
using PrineVik.Core.Selection;

namespace PrineVik.App.Views;

/// <summary>The code behind the two chooser lists: dropping files on a side adds them there.</summary>
public partial class FileSelectionView : UserControl
{
    public FileSelectionView()
    {
        InitializeComponent();

        Attach(OldList, SelectionSide.Old);
        Attach(NewList, SelectionSide.New);
    }

    private void Attach(ListBox list, SelectionSide side)
    {
        list.DragOver += OnDragOver;
        list.Drop += (_, e) => OnDrop(e, side);
    }

    private static void OnDragOver(object sender, DragEventArgs e)
    {
        // Only file drops are offered; any other data shows the no-drop cursor.
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop)
            ? DragDropEffects.Copy
            : DragDropEffects.None;

        e.Handled = true;
    }

    private void OnDrop(DragEventArgs e, SelectionSide side)
    {
        if (DataContext is not FileSelectionDocument document)
        {
            return;
        }

        if (e.Data.GetData(DataFormats.FileDrop) is not string[] dropped)
        {
            return;
        }

        // A single saved selection is left unhandled: it is opened, not listed.
        if (dropped.Length == 1 && FileSelection.IsSelectionPath(dropped[0]))
        {
            return;
        }

        document.Add(side, dropped);
        e.Handled = true;
    }
}
