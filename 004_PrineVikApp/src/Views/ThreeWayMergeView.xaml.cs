/*
 * Shows a three-way merge document as a three-column diff pane with a minimap, a merged-text
 * editor with per-line highlighting and a navigation tree. When the data context becomes a
 * ThreeWayMergeDocument, the view builds a new pane and minimap and subscribes to the document's
 * events and the theme manager. It also gives the document callbacks for its save prompts. Detach
 * undoes this before every rebuild and on unload. The pane and minimap share one scroll state, so
 * scrolling either one updates the minimap's viewport through UpdateViewports. Splitter positions
 * are saved on unload and restored on load through ThreeWayPaneLayout.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrineVik.App.Controls;
using PrineVik.App.Resources;
using PrineVik.App.ViewModels;
using PrineVik.App.Themes;
using PrineVik.App.Shell;
using PrineVik.Core.Merge;
using PrineVik.Core.Diff;
using PrineVik.Core.Settings;
using PrineVik.Core.Theming;
using Microsoft.Win32;

namespace PrineVik.App.Views;

public partial class ThreeWayMergeView : UserControl {
    /// <summary>
    /// These are rebuilt for each document and reset by Detach, so every handler checks them before
    /// use.
    /// </summary>
    DiffDocumentView _pane = null!;
    DiffMinimap _map = null!;
    ThreeWayMergeDocument? _document;
    // One scroll state, shared with the pane so the minimap can follow it.
    readonly SharedScrollState _scroll = new();

    public ThreeWayMergeView() {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        // Unloaded detaches everything. A later Loaded with the same DataContext raises no
        // DataContextChanged, so the handler is called directly to rebuild.
        Loaded += (_, _) => {
            Restore();
            if (_document == null) OnDataContextChanged(this, default);
        };
        Unloaded += (_, _) => { Remember(); Detach(); };
        // Undo and Redo in the merged editor act on the document's own history rather than the
        // editor's. With no document, the args are left unhandled.
        MergedEditor.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo,
            (_, e) => Run(e, d => d.Undo()), (_, e) => Offer(e, d => d.CanUndo)));
        MergedEditor.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo,
            (_, e) => Run(e, d => d.Redo()), (_, e) => Offer(e, d => d.CanRedo)));
    }

    void Run(ExecutedRoutedEventArgs e, Action<ThreeWayMergeDocument> what) {
        if (_document == null) return;
        what(_document);
        e.Handled = true;
    }

    void Offer(CanExecuteRoutedEventArgs e, Func<ThreeWayMergeDocument, bool> can) {
        if (_document == null) return;
        e.CanExecute = can(_document);
        e.Handled = true;
    }

    /// <summary>
    /// Detach runs first so a previous document's subscriptions are never doubled or left behind.
    /// </summary>
    void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
        Detach();
        if (DataContext is not ThreeWayMergeDocument document) return;
        _document = document;

        var palette = PaletteFor(document);
        _pane = BuildPane(document);
        _map = new DiffMinimap { Palette = palette };
        // Column shares come from the stored three-column layout only when the document has none
        // of its own yet.
        if (!document.ColumnSharesKnown)
            document.ColumnShares = PaneLayout.LoadColumns("wpf.ThreeWayMerge.Columns", 3);
        _pane.ColumnShares = document.ColumnShares;
        PaneHost.Content = _pane;
        MinimapHost.Content = _map;
        _map.ScrollRequested += (_, args) => {
            _pane?.CentreDocumentRow(args.DocumentRow);
            UpdateViewports();
        };
        _pane.VisualRowsChanged += (_, _) => UpdateViewports();
        _scroll.PropertyChanged += OnScrolled;

        MergedEditor.FontFamily = new FontFamily(document.Settings.Editor.FontFamily);
        // The setting is in points and WPF sizes are in 1/96 inch, so 10 pt at zoom 1.5 gives 10 ×
        // 1.5 × 96 / 72 = 20.
        MergedEditor.FontSize = document.Settings.Editor.FontSize * document.Zoom * 96.0 / 72.0;
        NavigationTreeFont.Apply(Hierarchy, document.Settings.Navigation);

        document.RowsChanged += OnRowsChanged;
        document.PropertyChanged += OnDocumentChanged;
        document.CopyRequested += OnCopyRequested;
        document.CurrentLineRequested += OnCurrentLineRequested;
        document.MoveToRequested += OnMoveToRequested;
        ThemeManager.ThemeChanged += OnThemeChanged;

        MergedHighlight.Editor = MergedEditor;
        MergedHighlight.Palette = palette;
        MergedHighlight.LineStates = document.MergedLineStates;

        ShowMinimaps();
        // The document calls these during saving to ask about unresolved conflicts and to choose a
        // path.
        document.ConfirmPartialSave = AskAboutConflicts;
        document.ChooseSavePath = AskWhereToSave;
        // A new document restores its last point instead of jumping to the first change.
        ShowRows(restore: true);
    }

    /// <summary>
    /// ThemeChanged is a static event and keeps its subscribers reachable. Removing OnThemeChanged
    /// here means an unloaded view is no longer repainted or held.
    /// </summary>
    void Detach() {
        if (_document is not null) {
            _document.RowsChanged -= OnRowsChanged;
            _document.PropertyChanged -= OnDocumentChanged;
            _document.CopyRequested -= OnCopyRequested;
            _document.CurrentLineRequested -= OnCurrentLineRequested;
            _document.MoveToRequested -= OnMoveToRequested;
        }
        _scroll.PropertyChanged -= OnScrolled;
        ThemeManager.ThemeChanged -= OnThemeChanged;
        _document = null;
        _pane = null!;
        _map = null!;
    }

    DiffDocumentView BuildPane(ThreeWayMergeDocument document) {
        // The pane gets the shared scroll state so the minimap can follow its scrolling.
        var pane = new DiffDocumentView(PaletteFor(document), MetricsFor(document)) {
            Scroll = _scroll
        };
        pane.SetLabels([document.File1Label, document.BaseLabel, document.File2Label]);
        pane.RowSelected += (_, e) => PointAt(e.Index, e.Column);
        pane.RowActivated += (_, e) => _document?.SendCurrentLine(e.Row);
        // This lambda captures the document it was built for. Writing ColumnShares there comes
        // back through OnDocumentChanged, which pushes the shares to the pane and saves them.
        pane.ColumnSharesChanged += (_, _) =>
            document.ColumnShares = pane.ColumnShares;
        return pane;
    }

    void PointAt(int row, int column) {
        // The unsigned cast rejects negative and too-large indexes in one test: -1 becomes
        // 4294967295, which is never below the count.
        if (_document == null || (uint)row >= (uint)_document.Rows.Count) return;
        (var side, var textRow) = _document.Rows[row].Locate((ThreeWayColumn)column);
        _document.PointAt(side, textRow);
    }

    void OnCurrentLineRequested(object? sender, EventArgs e) =>
        _document?.SendCurrentLine(_pane?.CaretRow);

    void OnMoveToRequested(object? sender, ChangeStop stop) => MoveTo(stop);

    // The stop carries no column: one side's stops go to the left column,
    // the other's to the right.
    void MoveTo(ChangeStop stop, bool announce = true) {
        if (_document == null || _pane is null) return;
        // A negative result means the stop's row has no place among the displayed rows, so the
        // caret stays where it is.
        int row = _document.RowIndexOf(stop.Side, stop.RowIndex);
        if (row < 0) return;
        var column = stop.Side == MergeSide.File1 ? ThreeWayColumn.File1 : ThreeWayColumn.File2;
        _pane.MoveCaret(row, (int)column, announce);
    }

    // A row changed on both sides is marked as such on the minimap.
    static DiffRow[] MinimapRows(IReadOnlyList<ThreeWayRow> rows) =>
        rows.Select(row => new DiffRow(
            row.LeftChanged && row.RightChanged ? LineChangeKind.Both
            : row.LeftChanged ? row.LeftKind : row.RightKind,
            null, null, string.Empty, string.Empty, [], [])).ToArray();

    /// <summary>
    /// IsDark is read on each call, so a repaint after a theme change picks up the new mode.
    /// </summary>
    static ChangePalette PaletteFor(ThreeWayMergeDocument document) =>
        new(document.Settings.Colours, ThemeManager.IsDark);

    /// <summary>
    /// Unlike the editor font, this size is passed in points scaled by zoom, together with the
    /// monitor's pixels-per-dip.
    /// </summary>
    DiffMetrics MetricsFor(ThreeWayMergeDocument document) => DiffMetrics.For(
        document.Settings.Editor.FontFamily, document.Settings.Editor.FontSize * document.Zoom,
        VisualTreeHelper.GetDpi(this).PixelsPerDip, 6, document.Settings.Editor.TabSize);

    void ShowMinimaps() {
        // Only an explicit false hides the minimap; with no document it stays visible.
        MinimapHost.Visibility = _document?.ShowMinimap == false ? Visibility.Collapsed : Visibility.Visible;
    }

    void OnCopyRequested(object? sender, EventArgs e) => _pane?.CopySelection();

    void OnRowsChanged(object? sender, EventArgs e) => ShowRows(restore: false);

    // restore puts the point back where the document last had it;
    // otherwise it goes to the first change.
    void ShowRows(bool restore) {
        if (_document == null || _pane is null) return;
        _pane.SetRows(_document.Rows, _document.Tokenizer);
        _pane.FilterUnchanged = _document.OnlyChangedLines;
        if (_map is not null) _map.Rows = MinimapRows(_document.Rows);
        // The pane scrolls to the top before the caret is placed, so the move starts from a known
        // offset.
        _pane.SetVerticalOffset(0);
        // Pointed is deconstructed into side and row. The stop's third value is given as 0.
        if (restore && _document.Pointed is (var side, var row))
            MoveTo(new ChangeStop(side, row, 0), announce: false);
        else if (_document.Stops.Count > 0)
            MoveTo(_document.Stops[0], announce: false);
        MergedHighlight.LineStates = _document.MergedLineStates;
        UpdateViewports();
        ShowConflictState();
    }

    // An unresolved conflict at the selection tints the merged pane.
    void ShowConflictState() {
        // A missing selection counts as no conflict.
        bool conflict = _document?.Selected?.IsUnresolvedConflict == true;
        // A resource reference is used instead of a fixed brush, so the tint follows theme changes
        // without a repaint.
        MergedPane.SetResourceReference(BackgroundProperty, conflict
            ? "Brush.Change.Deleted.Background" : "Brush.Surface");
    }

    void OnScrolled(object? sender, PropertyChangedEventArgs e) => UpdateViewports();

    // The minimap's viewport is taken from the pane.
    void UpdateViewports() {
        if (_pane is null || _map is null) return;
        var (first, count) = _pane.DocumentViewport;
        _map.FirstVisibleRow = first;
        _map.VisibleRowCount = count;
    }

    /// <summary>
    /// Property names not listed here are ignored.
    /// </summary>
    void OnDocumentChanged(object? sender, PropertyChangedEventArgs e) {
        if (_document == null || _pane is null) return;
        switch (e.PropertyName) {
            case nameof(ThreeWayMergeDocument.OnlyChangedLines):
                _pane.FilterUnchanged = _document.OnlyChangedLines;
                break;
            case nameof(ThreeWayMergeDocument.Selected):
            case nameof(ThreeWayMergeDocument.MergedText):
                ShowConflictState();
                break;
            case nameof(ThreeWayMergeDocument.MergedLineStates):
                MergedHighlight.LineStates = _document.MergedLineStates;
                break;
            case nameof(ThreeWayMergeDocument.ShowMinimap):
                ShowMinimaps();
                break;
            case nameof(ThreeWayMergeDocument.ColumnShares):
                _pane.ColumnShares = _document.ColumnShares;
                // The shares are saved each time they change, not only on unload.
                PaneLayout.SaveColumns("wpf.ThreeWayMerge.Columns", _document.ColumnShares);
                break;
            case nameof(ThreeWayMergeDocument.Settings):
                Repaint();
                NavigationTreeFont.Apply(Hierarchy, _document.Settings.Navigation);
                break;
            case nameof(ThreeWayMergeDocument.Zoom):
                Repaint();
                break;
        }
    }

    void OnThemeChanged(object? sender, EventArgs e) => Repaint();

    /// <summary>
    /// A settings change, a zoom change or a theme change all rebuild the palette and metrics,
    /// because each depends on settings, zoom and dark mode together.
    /// </summary>
    void Repaint() {
        if (_document == null || _pane is null) return;
        var palette = PaletteFor(_document);
        _pane.Palette = palette;
        _pane.Metrics = MetricsFor(_document);
        MergedEditor.FontFamily = new FontFamily(_document.Settings.Editor.FontFamily);
        MergedEditor.FontSize = _document.Settings.Editor.FontSize * _document.Zoom * 96.0 / 72.0;
        if (_map is not null) _map.Palette = palette;
        MergedHighlight.Palette = palette;
        ShowConflictState();
    }

    /// <summary>
    /// The message is filled with a count phrase chosen by Strings.Counted from the singular and
    /// plural forms. Only Yes returns true, so closing the box counts as No.
    /// </summary>
    bool AskAboutConflicts(int conflicts) =>
        MessageBox.Show(Window.GetWindow(this),
            string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Strings.ThreeWay_ConfirmPartialSave,
                Strings.Counted(conflicts, Strings.Count_Conflicts_One, Strings.Count_Conflicts)),
            Strings.Shell_Title, MessageBoxButton.YesNo, MessageBoxImage.Warning)
            == MessageBoxResult.Yes;

    /// <summary>
    /// Returns null when the dialog is cancelled. The document's save folder, if set, becomes the
    /// starting directory.
    /// </summary>
    string? AskWhereToSave(string suggested) {
        var dialog = new SaveFileDialog {
            Title = Strings.ThreeWay_SaveDialogTitle,
            FileName = suggested,
            Filter = Strings.ThreeWay_FileFilter
        };
        if (_document is not null) dialog.WithFavourites(_document.Settings);
        if (_document?.SaveFolder is { } folder) dialog.InitialDirectory = folder;
        return dialog.ShowDialog(Window.GetWindow(this)) == true ? dialog.FileName : null;
    }

    // The tree, the actions list and the merged text keep their splitter
    // positions between sessions.
    void Restore() {
        // Load returns Default when nothing was stored or the stored sizes are out of range.
        var layout = ThreeWayPaneLayout.Load();
        TreeColumn.Width = new GridLength(layout.TreeWidth);
        ActionsRow.Height = new GridLength(layout.ActionsHeight);
        MergedRow.Height = new GridLength(layout.MergedHeight);
    }

    // A view with no size has nothing worth remembering.
    void Remember() {
        // Remember skips saving while the view has zero width or height.
        if (ActualWidth <= 0 || ActualHeight <= 0) return;
        new ThreeWayPaneLayout(TreeColumn.ActualWidth, ActionsRow.ActualHeight,
            MergedRow.ActualHeight).Save();
    }
}

/// <summary>
/// Where the three-way merge view's splitters were left. Not per file:
/// the panes are the same whichever pair is being merged.
/// </summary>
readonly record struct ThreeWayPaneLayout(double TreeWidth, double ActionsHeight, double MergedHeight) {
    /// <summary>
    /// Key under which the sizes are kept in the window placement store.
    /// </summary>
    public const string Entry = "wpf.ThreeWayMerge.Panes";

    /// <summary>
    /// Smallest size in device-independent units that a saved pane may have.
    /// </summary>
    const double Least = 80;

    public static ThreeWayPaneLayout Load() {
        // The WindowPlacement fields are reused: X holds the tree width, Y the actions height and
        // Width the merged height.
        if (WindowPlacementStore.Load(Entry, "wpf") is not { } p) return Default;
        var layout = new ThreeWayPaneLayout(p.X, p.Y, p.Width);
        return layout.IsUsable ? layout : Default;
    }

    /// <summary>
    /// Sizes are rounded to whole units. The remaining two placement fields are always written as 0
    /// and false.
    /// </summary>
    public void Save() => WindowPlacementStore.Save(Entry,
        new WindowPlacement((int)Math.Round(TreeWidth), (int)Math.Round(ActionsHeight),
            (int)Math.Round(MergedHeight), 0, false), "wpf");

    /// <summary>
    /// Each size must lie between 80 and the virtual screen's extent. For example, a saved tree
    /// width of 50 fails, and the whole layout falls back to Default.
    /// </summary>
    public bool IsUsable => Reachable(TreeWidth, SystemParameters.VirtualScreenWidth)
        && Reachable(ActionsHeight, SystemParameters.VirtualScreenHeight)
        && Reachable(MergedHeight, SystemParameters.VirtualScreenHeight);

    static bool Reachable(double size, double most) => size >= Least && size <= most;

    // Used when nothing usable was saved.
    public static ThreeWayPaneLayout Default { get; } = new(320, 220, 200);
}
