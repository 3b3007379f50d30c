/*
 * Hosts a diff pane and minimap for a FileCompareDocument data context, keeping pane, minimap,
 * merge editor and navigation tree in step with it. OnDataContextChanged builds a new pane and
 * minimap, then subscribes to the document's events. Loaded and Unloaded save the tree width and
 * attach or detach. _document, _pane and _minimap are set together and cleared together, and each
 * handler returns early while they are null. Column proportions go from the pane to the document,
 * and OnDocumentChanged pushes them back to the pane and saves them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using PrineVik.App.Controls;
using PrineVik.App.Resources;
using PrineVik.App.Shell;
using PrineVik.App.Themes;
using PrineVik.App.ViewModels;

namespace PrineVik.App.Views;

/// <summary>The standard two-file comparison: a change hierarchy on the left, the diff on the
/// right. The heavy drawing is the pane and the ribbons.</summary>
public partial class FileCompareView : UserControl
{
    private DiffDocumentView? _pane;
    private DiffMinimap? _minimap;
    private FileCompareDocument? _document;
    /// <summary>
    /// Makes Restore run once per view, so a view loaded again keeps its current tree width instead
    /// of reapplying the stored one.
    /// </summary>
    private bool _restored;

    public FileCompareView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        Loaded += (_, _) =>
        {
            // The width is restored before attaching, so the first rows are laid out beside the
            // final tree column.
            Restore();

            // Unloaded detached the document; a view loaded again with the same data context
            // gets no DataContextChanged, so it attaches here.
            if (_document == null)
            {
                // The event args are never read, so default is enough.
                OnDataContextChanged(this, default);
            }
        };

        Unloaded += (_, _) =>
        {
            Remember();
            // Detach also removes the static ThemeChanged handler, which would otherwise keep this
            // view referenced after it leaves the tree.
            Detach();
        };

        // With no document, Run and Offer leave the event unhandled, so the Undo or Redo command
        // keeps routing to ancestors.
        MergedEditor.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo,
            (_, e) => Run(e, d => d.Undo()), (_, e) => Offer(e, d => d.CanUndo)));
        MergedEditor.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo,
            (_, e) => Run(e, d => d.Redo()), (_, e) => Offer(e, d => d.CanRedo)));
    }

    /// <summary>Lays the tree column out to its remembered width.</summary>
    internal void Restore()
    {
        if (_restored)
        {
            return;
        }

        _restored = true;
        // Uses the same key that Remember saves under, so the width carries from one window to the
        // next.
        TreeColumn.Width = new GridLength(PaneLayout.Load("wpf.FileCompare.Tree", 340, ActualWidth));
    }

    /// <summary>Remembers the layout a window has on its way out.</summary>
    internal void Remember()
    {
        // While the view has no size, saving is skipped, so a width taken before layout does not
        // replace the stored one.
        if (ActualWidth <= 0 || ActualHeight <= 0)
        {
            return;
        }

        PaneLayout.Save("wpf.FileCompare.Tree", TreeColumn.ActualWidth);
    }

    private void Run(ExecutedRoutedEventArgs e, Action<FileCompareDocument> what)
    {
        if (_document == null)
        {
            return;
        }

        what(_document);
        e.Handled = true;
    }

    private void Offer(CanExecuteRoutedEventArgs e, Func<FileCompareDocument, bool> can)
    {
        if (_document == null)
        {
            return;
        }

        e.CanExecute = can(_document);
        e.Handled = true;
    }

    private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        // Detaching first unhooks the previous document, so switching data context never leaves
        // two documents driving this view.
        Detach();

        if (DataContext is not FileCompareDocument document)
        {
            return;
        }

        _document = document;
        _pane = BuildPane(document);
        _minimap = new DiffMinimap { Palette = PaletteFor(document) };

        // The same proportions either side, held when the file changes. They live on the
        // document.
        if (!document.ColumnSharesKnown)
        {
            // Proportions are loaded only once per document. This runs before PropertyChanged is
            // subscribed, so the load does not trigger an immediate save.
            document.ColumnShares = PaneLayout.LoadColumns("wpf.FileCompare.Columns", 2);
        }

        _pane.ColumnShares = document.ColumnShares;

        PaneHost.Content = _pane;
        MinimapHost.Content = _minimap;
        _minimap.ScrollRequested += (_, scroll) =>
        {
            // Bring the document row the pointer rested on down to where the reader is looking.
            _pane?.CentreDocumentRow(scroll.DocumentRow);
            UpdateMinimapViewport();
        };
        // Scrolling and changes in the pane's visual rows both shift which document rows are on
        // screen, so each recomputes the minimap viewport.
        _pane.Scroll.PropertyChanged += (_, _) => UpdateMinimapViewport();
        _pane.VisualRowsChanged += (_, _) => UpdateMinimapViewport();
        document.RowsChanged += OnRowsChanged;
        document.NavigationRequested += OnNavigationRequested;
        document.PropertyChanged += OnDocumentChanged;
        document.CopyRequested += OnCopyRequested;
        document.CurrentLineRequested += OnCurrentLineRequested;
        document.FindNextRequested += OnFindNextRequested;

        // Detach has just removed this handler, so at most one subscription exists.
        ThemeManager.ThemeChanged += OnThemeChanged;

        ShowEditorFont(document);
        NavigationTreeFont.Apply(Hierarchy, document.Settings.Navigation);
        // The document asks for a save path through this view's dialog. Detach does not reset this
        // delegate.
        document.ChooseSavePath = AskWhereToSave;

        // Fills the pane and minimap from the document's current rows, as a rows change would.
        OnRowsChanged(document, EventArgs.Empty);
    }

    private void Detach()
    {
        if (_document != null)
        {
            _document.RowsChanged -= OnRowsChanged;
            _document.NavigationRequested -= OnNavigationRequested;
            _document.PropertyChanged -= OnDocumentChanged;
            _document.CopyRequested -= OnCopyRequested;
            _document.CurrentLineRequested -= OnCurrentLineRequested;
            _document.FindNextRequested -= OnFindNextRequested;
        }

        // This sits outside the null check because removing a handler that is not attached does
        // nothing.
        ThemeManager.ThemeChanged -= OnThemeChanged;
        _document = null;
        _pane = null;
        _minimap = null;
    }

    private void ShowEditorFont(FileCompareDocument document)
    {
        // The size below converts points to device-independent pixels with zoom applied. For
        // example, 12 pt at zoom 1.5 gives 12 × 1.5 × 96 / 72 = 24.
        MergedEditor.FontFamily = new System.Windows.Media.FontFamily(document.Settings.Editor.FontFamily);

        // Scaled by the document's own zoom, as the diff pane's is, so Ctrl+mouse wheel makes
        // the text in the edit pane as well as the diff read at once.
        MergedEditor.FontSize = document.Settings.Editor.FontSize * document.Zoom * 96d / 72d;
    }

    /// <summary>Asks where to save the Merge pane's text.</summary>
    private string? AskWhereToSave(string suggested)
    {
        var dialog = new SaveFileDialog
        {
            Title = Strings.Compare_MergeSaveTitle,
            FileName = suggested,
            Filter = Strings.ThreeWay_FileFilter,
        };

        if (_document != null)
        {
            dialog.WithFavourites(_document.Settings);
        }

        // Only a true result yields a path. Cancelling or closing the dialog returns null.
        return dialog.ShowDialog(System.Windows.Window.GetWindow(this)) == true ? dialog.FileName : null;
    }

    /// <summary>
    /// Built from the colour settings and the current dark flag, so a theme change needs a new
    /// palette.
    /// </summary>
    private static Core.Theming.ChangePalette PaletteFor(FileCompareDocument document) =>
        new(document.Settings.Colours, ThemeManager.IsDark);

    private DiffDocumentView BuildPane(FileCompareDocument document)
    {
        // These handlers capture this document and pane directly. Detach leaves them in place and
        // only drops the view's references.
        var pane = new DiffDocumentView(PaletteFor(document), MetricsFor(document));
        pane.SetLabels(document.OldLabel, document.NewLabel);
        pane.RowActivated += (_, e) => document.SendToLineCompare(e.Row);
        pane.RowSelected += (_, e) => document.PointAt(e.Index);

        // Keep the document's proportions in step with the pane's splits.
        pane.ColumnSharesChanged += (_, _) => document.ColumnShares = pane.ColumnShares;
        return pane;
    }

    /// <summary>
    /// The size is scaled by zoom but stays in points, unlike ShowEditorFont. PixelsPerDip comes
    /// from this control's current DPI.
    /// </summary>
    private DiffMetrics MetricsFor(FileCompareDocument document) => DiffMetrics.For(
        document.Settings.Editor.FontFamily, document.Settings.Editor.FontSize * document.Zoom,
        System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip, 6,
        document.Settings.Editor.TabSize);

    private void OnNodeSelected(object sender,
        System.Windows.RoutedPropertyChangedEventArgs<object> e)
    {
        if (_document == null)
        {
            return;
        }

        // Selecting a tree item that is not a CompareNode leaves the document's selection
        // unchanged.
        if (e.NewValue is CompareNode node)
        {
            _document.Selected = node;
        }
    }

    private void OnRowsChanged(object? sender, EventArgs e)
    {
        if (_pane == null || _document == null)
        {
            return;
        }

        // The filter is reapplied after new rows arrive, and the minimap receives the same row
        // list.
        _pane.SetRows(_document.CurrentRows, _document.Tokenizer);
        _pane.FilterUnchanged = _document.OnlyChangedLines;
        if (_minimap != null)
        {
            _minimap.Rows = _document.CurrentRows;
        }

        UpdateMinimapViewport();
    }

    private void UpdateMinimapViewport()
    {
        if (_minimap == null || _pane == null)
        {
            return;
        }

        // Gives the first document row on screen and how many rows are shown.
        var (first, count) = _pane.DocumentViewport;
        _minimap.FirstVisibleRow = first;
        _minimap.VisibleRowCount = count;
    }

    private void OnDocumentChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_pane == null || _document == null)
        {
            return;
        }

        // Only four property names are acted on. Any other change is ignored.
        switch (e.PropertyName)
        {
            case nameof(FileCompareDocument.OnlyChangedLines):
                _pane.FilterUnchanged = _document.OnlyChangedLines;
                break;

            case nameof(FileCompareDocument.ColumnShares):
                _pane.ColumnShares = _document.ColumnShares;
                // Each change of proportions is saved at once.
                PaneLayout.SaveColumns("wpf.FileCompare.Columns", _document.ColumnShares);
                break;

            case nameof(FileCompareDocument.Settings):
                // A settings change also reapplies the tree font. A zoom change only repaints.
                Repaint(_document);

                // The navigation tree follows the Navigation settings.
                NavigationTreeFont.Apply(Hierarchy, _document.Settings.Navigation);
                break;

            // The zoom level on this document changed.
            case nameof(FileCompareDocument.Zoom):
                Repaint(_document);
                break;
        }
    }

    /// <summary>Repaints the pane and the merge editor after a change to the settings or the zoom.</summary>
    private void Repaint(FileCompareDocument document)
    {
        // Without a pane, the editor font is not updated either.
        if (_pane == null)
        {
            return;
        }

        _pane.Palette = PaletteFor(document);
        if (_minimap != null)
        {
            _minimap.Palette = _pane.Palette;
        }

        _pane.Metrics = MetricsFor(document);
        ShowEditorFont(document);
    }

    private void OnThemeChanged(object? sender, EventArgs e)
    {
        if (_pane == null || _document == null)
        {
            return;
        }

        // A theme change only swaps colours. Metrics and fonts are left as they are.
        _pane.Palette = PaletteFor(_document);
        if (_minimap != null)
        {
            _minimap.Palette = _pane.Palette;
        }
    }

    private void OnCopyRequested(object? sender, System.EventArgs e) => _pane?.CopySelection();

    private void OnCurrentLineRequested(object? sender, System.EventArgs e) =>
        _document?.SendCurrentLine(_pane?.CaretRow);

    private void OnFindNextRequested(object? sender, EventArgs e) => FindNext();

    private void FindNext()
    {
        if (_document == null || _pane == null)
        {
            return;
        }

        // Search onward from the row after the caret.
        var found = _document.FindNext(_pane.CaretRowIndex + 1);
        if (found >= 0)
        {
            _pane.MoveCaret(found, true);
        }
    }

    private void OnNavigationRequested(object? sender, FileCompareDocument.Navigation direction)
    {
        if (_pane == null || _document == null)
        {
            return;
        }

        // First and Last always step the document item, then land on its first or last change.
        // Next and Previous move within the pane first and step the item only when no further
        // change remains. The default branch takes Previous and any other value.
        switch (direction)
        {
            case FileCompareDocument.Navigation.First:
                _document.StepItem(direction);
                _pane.MoveToFirstChange();
                break;

            case FileCompareDocument.Navigation.Last:
                _document.StepItem(direction);
                _pane.MoveToLastChange();
                break;

            case FileCompareDocument.Navigation.Next:
                if (!_pane.MoveToNextChange())
                {
                    _document.StepItem(direction);
                    _pane.MoveToFirstChange();
                }

                break;

            default:
                if (!_pane.MoveToPreviousChange())
                {
                    _document.StepItem(direction);
                    _pane.MoveToLastChange();
                }

                break;
        }
    }

}
