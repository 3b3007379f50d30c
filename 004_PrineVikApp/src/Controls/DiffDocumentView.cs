using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;
using PrineVik.App.Resources;
using PrineVik.Core.Diff;
using PrineVik.Core.Merge;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;
using PrineVik.Core.Theming;

namespace PrineVik.App.Controls;

/// <summary>
/// The compare body as a document view.
/// </summary>
/// <remarks>
/// <para>
/// Side by side rows are laid out by the algorithm, so a pane scrolled alone
/// would present opposite regions of its file as neighbours. One scroll model
/// keeps them equal.
/// </para>
/// <para>
/// Virtualised in both directions. Long lines wrap nowhere, because wrapping a
/// row onto a second visual line would break that equality.
/// </para>
/// </remarks>
public sealed class DiffDocumentView : FrameworkElement, IScrollInfo
{
    private const int FoldContext = 2;

    private const double SeparatorReach = 3d;

    private const int SeparatorStep = 4;

    private readonly GlyphLines _glyphs;

    private IReadOnlyList<ThreeWayRow>? _threeWay;
    private ChangePalette _palette;
    private DiffMetrics _metrics;
    private DiffBrushes _brushes;
    private bool _filterUnchanged;
    private int _caretColumn;
    private Selection? _selection;
    private bool _dragging;
    private bool _automationDocumentChanged;
    private double[]? _shares;
    private int _resizing;
    private double _grab;
    private bool _resized;

    /// <summary>
    /// What a visual row shows.
    /// </summary>
    private enum VisualKind
    {
        /// <summary>An ordinary row line.</summary>
        Line,

        /// <summary>A collapsed run of unchanged rows.</summary>
        Fold,
    }

    /// <summary>
    /// The column count shown. Two left and right; three versions of one file.
    /// </summary>
    public int ColumnCount => _threeWay is null ? 2 : 3;

    /// <summary>
    /// The row count shown: pairs in two-way, file rows in three-way.
    /// </summary>
    private int RowCount => _cells.Length;

    private IReadOnlyList<DiffRow> _source = Array.Empty<DiffRow>();
    private IReadOnlyList<DiffRow> _rows = Array.Empty<DiffRow>();
    private Cell[][] _sourceCells = Array.Empty<Cell[]>();
    private Cell[][] _cells = Array.Empty<Cell[]>();
    private bool[] _changed = Array.Empty<bool>();
    private TabExpansion[][] _tabs = new[] { Array.Empty<TabExpansion>(), Array.Empty<TabExpansion>() };
    private IReadOnlyList<IReadOnlyList<Token>>[] _tokens = [Array.Empty<IReadOnlyList<Token>>(), Array.Empty<IReadOnlyList<Token>>()];
    private IReadOnlyList<VisualRow> _visual = Array.Empty<VisualRow>();
    private readonly HashSet<int> _unfolded = new();

    private ITokenizer _tokenizer = PlainTextTokenizer.Instance;
    private SharedScrollState _scroll = new();
    private int _caretRow = -1;

    /// <summary>
    /// Visual index of the fold placeholder holding keyboard focus, or -1.
    /// </summary>
    /// <remarks>
    /// Reached by Up and Down, like a row; Enter, Space or
    /// <see cref="ExpandFocusedFold"/> unfolds it.
    /// </remarks>
    private int _focusFold = -1;

    private string[] _labels = [Strings.Compare_OldPane, Strings.Compare_NewPane];

    /// <summary>
    /// Indexes of difference anchors in the current <see cref="Rows"/>.
    /// </summary>
    /// <remarks>
    /// Kept while <see cref="FilterUnchanged"/> is on, so Next change still
    /// arrives at every one of them.
    /// </remarks>
    public IReadOnlyList<int> ChangeAnchors { get; private set; } = Array.Empty<int>();

    /// <summary>Whether the view is willing to scroll vertically.</summary>
    public bool CanVerticallyScroll { get; set; } = true;

    /// <summary>Whether the view is willing to scroll horizontally.</summary>
    public bool CanHorizontallyScroll { get; set; } = true;

    /// <summary>
    /// Creates the view with its palette and sizing.
    /// </summary>
    public DiffDocumentView(ChangePalette palette, DiffMetrics metrics)
    {
        ArgumentNullException.ThrowIfNull(palette);
        ArgumentNullException.ThrowIfNull(metrics);

        _palette = palette;
        _metrics = metrics;
        _brushes = new DiffBrushes(palette);
        _glyphs = new GlyphLines(metrics);

        Focusable = true;
        UseLayoutRounding = true;
        Attach(_scroll);
    }

    /// <summary>Raised when the caret moves to another row.</summary>
    public event EventHandler<DiffRowEventArgs>? RowSelected;

    /// <summary>Raised when a row is double-clicked.</summary>
    public event EventHandler<DiffRowEventArgs>? RowActivated;

    protected override AutomationPeer OnCreateAutomationPeer() => new DiffDocumentViewAutomationPeer(this);

    /// <summary>Raised when the caret's reported location changes.</summary>
    internal event EventHandler<AutomationNavigationEventArgs>? AutomationNavigationChanged;

    /// <summary>The two-way rows as given.</summary>
    public IReadOnlyList<DiffRow> Rows => _source;

    /// <summary>The three-way rows as given, empty in two-way compare.</summary>
    public IReadOnlyList<ThreeWayRow> ThreeWayRows => _threeWay ?? Array.Empty<ThreeWayRow>();

    /// <summary>The two-way rows with tabs expanded, as drawn.</summary>
    internal IReadOnlyList<DiffRow> DisplayRows => _rows;

    /// <summary>Number of changes.</summary>
    public int ChangeCount => ChangeAnchors.Count;

    /// <summary>The row under the caret, or null.</summary>
    public DiffRow? CaretRow => _caretRow >= 0 && _caretRow < RowCount ? RowAt(_caretRow) : null;

    /// <summary>Index of the row under the caret, or -1.</summary>
    public int CaretRowIndex => _caretRow;

    /// <summary>Column holding the caret.</summary>
    public int CaretColumn => _caretColumn;

    private DiffRow RowAt(int index)
        => _threeWay is { } threeWay
            ? threeWay[index].RowFor((ThreeWayColumn)_caretColumn)
            : _source[index];

    /// <summary>Shows a two-way comparison.</summary>
    public void SetRows(IReadOnlyList<DiffRow> rows, ITokenizer tokenizer)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(tokenizer);

        // A new comparison must be announced to a screen reader even when the caret keeps the same
        // row, column and text. Switching from three-way compare, or receiving a different list,
        // sets the flag that AnnounceNavigation reads and then clears.
        if ((_threeWay is not null || !ReferenceEquals(_source, rows)) && AutomationNavigationChanged is not null)
        {
            _automationDocumentChanged = true;
        }

        _threeWay = null;
        _source = rows;
        Load(tokenizer);
    }

    /// <summary>Shows a three-way comparison.</summary>
    public void SetRows(IReadOnlyList<ThreeWayRow> rows, ITokenizer tokenizer)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(tokenizer);

        // A new three-way list is flagged for announcement even if the caret location stays equal.
        // This is only flagged while someone is listening for navigation changes.
        if (!ReferenceEquals(_threeWay, rows) && AutomationNavigationChanged is not null)
        {
            _automationDocumentChanged = true;
        }

        _threeWay = rows;
        _source = Array.Empty<DiffRow>();
        Load(tokenizer);
    }

    private void Load(ITokenizer tokenizer)
    {
        Expand();

        _tokens = new IReadOnlyList<IReadOnlyList<Token>>[ColumnCount];
        for (var i = 0; i < ColumnCount; i++)
        {
            var column = i;
            // Each column is tokenized as one batch, so a tokenizer can carry state across lines,
            // such as an open block comment. A blank cell gives an empty string, which keeps the
            // result index-aligned with the rows.
            _tokens[column] = tokenizer.TokenizeAll(
                [.. _cells.Select(r => r[column].Line is null ? string.Empty : r[column].Text)]);
        }

        _tokenizer = tokenizer;
        _unfolded.Clear();
        // Any new rows drop the selection, the unfolded set and the focused fold, because each of
        // these holds row indexes into the rows being replaced. Keeping them would point at
        // unrelated rows of the new comparison.
        _selection = null;
        _focusFold = -1;
        _caretRow = RowCount > 0 ? 0 : -1;
        _caretColumn = 0;
        _scroll.Vertical = 0;
        _scroll.Horizontal = 0;
        _glyphs.Reset(_metrics);
        Rebuild();
    }

    /// <summary>Shows nothing.</summary>
    public void Clear() => SetRows(Array.Empty<DiffRow>(), PlainTextTokenizer.Instance);

    /// <summary>
    /// Builds the cells from the rows, with tabs expanded to the tab size in force.
    /// </summary>
    private void Expand()
    {
        var tabSize = _metrics.TabSize;

        _sourceCells = _threeWay is { } threeWay
            ? threeWay.Select(CellsOf).ToArray()
            : _source.Select(CellsOf).ToArray();

        _changed = _threeWay is { } changedRows
            ? changedRows.Select(r => r.IsChanged).ToArray()
            : _source.Select(r => r.Kind != LineChangeKind.Unchanged).ToArray();

        var columns = ColumnCount;
        _tabs = new TabExpansion[columns][];
        for (var column = 0; column < columns; column++)
        {
            _tabs[column] = new TabExpansion[_sourceCells.Length];
        }

        _cells = new Cell[_sourceCells.Length][];
        for (var row = 0; row < _sourceCells.Length; row++)
        {
            var expanded = new Cell[columns];
            for (var column = 0; column < columns; column++)
            {
                var cell = _sourceCells[row][column];
                // Tabs are expanded once here so that a character index equals a display column
                // everywhere else. The mapping is kept in _tabs so that copying can return to the
                // source text.
                var tabs = TabExpansion.Of(cell.Text, tabSize);
                _tabs[column][row] = tabs;
                // The change ranges are remapped through the same expansion, so inline highlights
                // still cover the same characters after the tabs widen.
                expanded[column] = tabs.IsIdentity
                    ? cell
                    : cell with { Text = tabs.Text, Ranges = tabs.Map(cell.Ranges) };
            }

            _cells[row] = expanded;
        }

        if (_threeWay is not null)
        {
            _rows = Array.Empty<DiffRow>();
        }
        else
        {
            // The original row object is reused when expansion changed nothing, so DisplayRows
            // matches Rows by reference for files that contain no tabs.
            _rows =
            [
                .. _source.Select((row, i) =>
                    _cells[i][0].Text == row.OldText && _cells[i][1].Text == row.NewText
                        ? row
                        : row with
                        {
                            OldText = _cells[i][0].Text,
                            NewText = _cells[i][1].Text,
                            OldRanges = _cells[i][0].Ranges,
                            NewRanges = _cells[i][1].Ranges,
                        }),
            ];
        }
    }

    private static Cell[] CellsOf(DiffRow row) =>
    [
        new Cell(row.OldLine, row.OldText, row.OldRanges, row.Kind, true, row.Excluded),
        new Cell(row.NewLine, row.NewText, row.NewRanges, row.Kind, false, row.Excluded),
    ];

    private static Cell[] CellsOf(ThreeWayRow row)
    {
        var conflict = row.IsConflict;
        var baseKind = row.BaseKind;
        // An unchanged base line counts as excluded when either side's line is excluded, so the
        // ancestor column is tinted like its neighbours.
        var excluded = baseKind == LineChangeKind.Unchanged
            && ((row.Left?.Excluded ?? false) || (row.Right?.Excluded ?? false));

        var ancestor = row.BaseLine is { } line
            ? new Cell(line, row.BaseText, row.BaseRanges, baseKind, true, excluded, conflict)
            : new Cell(null, string.Empty, Array.Empty<TextRange>(), LineChangeKind.Unchanged, true, false, conflict);

        // The display order is left side, ancestor, right side. Index 1 is therefore the base
        // column throughout, including in AutomationName and RowAt.
        return [Side(row.Left), ancestor, Side(row.Right)];

        // A missing side, or one without a line number, becomes a blank cell. It still carries the
        // conflict flag so the conflict rule spans every column of the row.
        Cell Side(DiffRow? side) => side?.NewLine is { } number
            ? new Cell(number, side.NewText, side.NewRanges, side.Kind, false, side.Excluded, conflict)
            : new Cell(null, string.Empty, Array.Empty<TextRange>(), LineChangeKind.Unchanged, false, false, conflict);
    }

    /// <summary>Sets the two-way column labels.</summary>
    public void SetLabels(string oldLabel, string newLabel)
    {
        ArgumentNullException.ThrowIfNull(oldLabel);
        ArgumentNullException.ThrowIfNull(newLabel);

        SetLabels([oldLabel, newLabel]);
    }

    /// <summary>Sets the column labels, in display order.</summary>
    public void SetLabels(IReadOnlyList<string> labels)
    {
        ArgumentNullException.ThrowIfNull(labels);

        _labels = labels.ToArray();
        InvalidateVisual();
    }

    /// <summary>
    /// Columns in display order.
    /// </summary>
    /// <remarks>
    /// Two-way compare is <c>File A</c> against <c>File B</c>; a three-way is
    /// the two derived sides and the common ancestor.
    /// </remarks>
    internal IReadOnlyList<string> Labels => _labels;

    /// <summary>When set, runs of unchanged rows show behind a placeholder.</summary>
    public bool FilterUnchanged
    {
        get => _filterUnchanged;
        set
        {
            if (_filterUnchanged == value)
            {
                return;
            }

            _filterUnchanged = value;
            Rebuild();
        }
    }

    /// <summary>Palette in force.</summary>
    public ChangePalette Palette
    {
        get => _palette;
        set
        {
            ArgumentNullException.ThrowIfNull(value);

            _palette = value;
            _brushes = new DiffBrushes(value);
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Sizing in force. A new tab size reloads the rows.
    /// </summary>
    public DiffMetrics Metrics
    {
        get => _metrics;
        set
        {
            ArgumentNullException.ThrowIfNull(value);

            var repack = value.TabSize != _metrics.TabSize;

            _metrics = value;
            _glyphs.Reset(value);

            if (repack)
            {
                // Reload goes back through SetRows, which rebuilds the tab expansion, the tokens
                // and the glyph cache at the new tab size. It also resets the caret, the selection
                // and the scroll offsets to the top.
                Reload();
            }

            InvalidateMeasure();
            Rebuild();
        }
    }

    /// <summary>
    /// Scroll state shared with whatever else pans in step.
    /// </summary>
    /// <remarks>
    /// Where the state is shared, neither view needs to know about the other:
    /// each reads it while rendering and raises its own repaint when it changes.
    /// </remarks>
    public SharedScrollState Scroll
    {
        get => _scroll;
        set
        {
            ArgumentNullException.ThrowIfNull(value);

            if (ReferenceEquals(_scroll, value))
            {
                return;
            }

            // The old state is detached before the new one is attached, so a state this view no
            // longer uses cannot keep repainting it or keep it alive.
            _scroll.PropertyChanged -= OnScrollChanged;
            _scroll = value;
            Attach(value);
            InvalidateVisual();
        }
    }

    private void Reload()
    {
        if (_threeWay is { } threeWay)
        {
            SetRows(threeWay, _tokenizer);
        }
        else
        {
            SetRows(_source, _tokenizer);
        }
    }

    private void Attach(SharedScrollState state)
        => state.PropertyChanged += OnScrollChanged;

    private void OnScrollChanged(object? sender, PropertyChangedEventArgs e)
    {
        // IScrollInfo consumers read the offsets lazily while measuring; the
        // notification is what makes them re-read.
        ScrollOwner?.InvalidateScrollInfo();
        InvalidateVisual();
    }

    private void Rebuild()
    {
        var visual = new List<VisualRow>();
        var anchors = new List<int>();
        var previousChanged = false;
        var rows = RowCount;

        // In three-way compare the anchor is the row in any column, not the
        // primary one.
        for (var i = 0; i < rows; i++)
        {
            var changed = _changed[i];
            if (changed && !previousChanged)
            {
                anchors.Add(i);
            }

            previousChanged = changed;
        }

        if (!_filterUnchanged)
        {
            for (var i = 0; i < rows; i++)
            {
                visual.Add(new VisualRow(VisualKind.Line, i, 0));
            }
        }
        else
        {
            // Each changed or explicitly unfolded row keeps FoldContext rows on either side. With
            // a context of 2, a change at row 10 keeps rows 8 to 12 visible.
            var keep = new bool[rows];
            for (var i = 0; i < rows; i++)
            {
                if (_changed[i] || _unfolded.Contains(i))
                {
                    for (var j = Math.Max(0, i - FoldContext);
                         j <= Math.Min(rows - 1, i + FoldContext); j++)
                    {
                        keep[j] = true;
                    }
                }
            }

            // Every maximal run of rows that are not kept becomes one Fold entry holding its first
            // row and its length. A kept row becomes a Line entry, so every source row is covered
            // exactly once.
            var i2 = 0;
            while (i2 < rows)
            {
                if (keep[i2])
                {
                    visual.Add(new VisualRow(VisualKind.Line, i2, 0));
                    i2++;
                    continue;
                }

                var start = i2;
                while (i2 < rows && !keep[i2])
                {
                    i2++;
                }

                visual.Add(new VisualRow(VisualKind.Fold, start, i2 - start));
            }
        }

        _visual = visual;
        ChangeAnchors = anchors;

        // The rebuilt list can shift or remove the placeholder that had focus. Focus is dropped
        // unless the same index is still a fold.
        if (_focusFold >= _visual.Count
            || (_focusFold >= 0 && _visual[_focusFold].Kind != VisualKind.Fold))
        {
            _focusFold = -1;
        }

        // The offset is clamped after the extent changes, so folding can never leave the viewport
        // below the last visual row.
        _scroll.Vertical = Math.Clamp(_scroll.Vertical, 0, Math.Max(0, ExtentHeight - ViewportHeight));
        ScrollOwner?.InvalidateScrollInfo();
        InvalidateVisual();
        VisualRowsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The fold placeholders currently shown.</summary>
    internal IReadOnlyList<FoldPlaceholder> Folds =>
    [
        .. _visual
            .Select((row, index) => (row, index))
            .Where(v => v.row.Kind == VisualKind.Fold)
            .Select(v => new FoldPlaceholder(v.row.RowIndex, v.row.FoldLength, FoldCaption(v.row.FoldLength), v.index == _focusFold)),
    ];

    private static string FoldCaption(int hidden)
        => string.Format(
            CultureInfo.CurrentCulture,
            Strings.Compare_FoldedLines,
            Strings.Counted(hidden, Strings.Count_UnchangedLines_One, Strings.Count_UnchangedLines));

    /// <summary>Unfolds the fold placeholder holding keyboard focus.</summary>
    public bool ExpandFocusedFold()
    {
        if (_focusFold < 0 || _focusFold >= _visual.Count || _visual[_focusFold].Kind != VisualKind.Fold)
        {
            return false;
        }

        // The location is captured before unfolding, because unfolding changes CurrentVisual. The
        // announcement then compares the fold's name with the line's name.
        var before = CaptureAutomationLocation();
        var fold = _visual[_focusFold];
        Unfold(fold);
        // The caret lands on the first of the rows just revealed, and focus moves from the
        // placeholder to that line.
        MoveCaretCore(fold.RowIndex, scrollIntoView: true);
        AnnounceNavigation(before);
        return true;
    }

    private void Unfold(VisualRow fold)
    {
        for (var i = fold.RowIndex; i < fold.RowIndex + fold.FoldLength; i++)
        {
            _unfolded.Add(i);
        }

        _focusFold = -1;
        Rebuild();
    }

    /// <summary>
    /// Raised when the rows shown between the margins change: building or
    /// unfolding rows, resizing the control, or scrolling it.
    /// </summary>
    public event EventHandler? VisualRowsChanged;

    /// <summary>
    /// Row indexes the control is actually showing, as <c>(first, count)</c>,
    /// folds counted as their hidden rows.
    /// </summary>
    /// <remarks>
    /// The half-open rows the viewport crosses --- the same test the control
    /// draws against --- so a folded run is reported whole.
    /// </remarks>
    public (int First, int Count) DocumentViewport
    {
        get
        {
            if (_visual.Count == 0)
            {
                return (0, 0);
            }

            // The offset is counted in visual rows. The last row is the one that holds the bottom
            // edge of the viewport. For example, an offset of 2.5 and a height of 3 cross visual
            // rows 2 to 5, because ceil(5.5) minus 1 is 5.
            var first = Math.Clamp((int)VerticalOffset, 0, _visual.Count - 1);
            var last = Math.Min(_visual.Count - 1, (int)Math.Ceiling(VerticalOffset + ViewportHeight) - 1);
            var row = _visual[last];
            // When the last visible entry is a fold, its whole hidden run is counted in the
            // reported range.
            var end = row.RowIndex + (row.Kind == VisualKind.Fold ? row.FoldLength : 1);

            return (_visual[first].RowIndex, end - _visual[first].RowIndex);
        }
    }

    /// <summary>
    /// Scroll a row to the middle of the viewport, for the automation peer's
    /// <c>ScrollIntoView</c>.
    /// </summary>
    /// <remarks>
    /// A row inside a fold scrolls the fold into view without unfolding it:
    /// the placeholder is reachable on its own.
    /// </remarks>
    public void CentreDocumentRow(int rowIndex)
    {
        if (_visual.Count == 0)
        {
            return;
        }

        rowIndex = Math.Clamp(rowIndex, 0, RowCount - 1);
        for (var visual = 0; visual < _visual.Count; visual++)
        {
            var row = _visual[visual];
            var length = row.Kind == VisualKind.Fold ? row.FoldLength : 1;
            if (rowIndex < row.RowIndex || rowIndex >= row.RowIndex + length)
            {
                continue;
            }

            // Subtracting half the viewport height puts the row at the middle. SetVerticalOffset
            // then clamps the result near either end of the document.
            SetVerticalOffset(visual - Math.Max(1, (int)ViewportHeight) / 2);
            return;
        }
    }



    private int VisualIndexOf(int rowIndex)
    {
        for (var i = 0; i < _visual.Count; i++)
        {
			if (_visual[i].Kind == VisualKind.Line && _visual[i].RowIndex == rowIndex)
            {
                return i;
            }
        }

        return -1;
    }

    private double HeaderHeight => _metrics.Row + 6;

    /// <summary>
    /// Each column is given at least four cells of width. The subtracted amount is one pixel for
    /// each separator between columns.
    /// </summary>
    private double PaneWidth => Math.Max(_metrics.Cell * 4, (ActualWidth - (ColumnCount - 1)) / ColumnCount);

    private double ColumnX(int column) => Layout().Lefts[column];

    /// <summary>
    /// The narrowest column sets the text width. The horizontal scroll is shared by every column,
    /// so it must still reach the end of the widest line in the narrowest column.
    /// </summary>
    private double TextWidth => Math.Max(0, Layout().Widths.Min() - _metrics.Gutter);

    private double TextHeight => Math.Max(0, ActualHeight - HeaderHeight);

	/// <summary>
	/// The extent and the offsets are measured in visual rows and in character cells, not in
	/// pixels. The extent is never below 1, so the clamps never get a negative range.
	/// </summary>
	public double ExtentHeight => Math.Max(_visual.Count, 1);
	public double ViewportWidth => Math.Max(1, TextWidth / _metrics.Cell);
	public double ViewportHeight => Math.Max(1, TextHeight / _metrics.Row);
	public double VerticalOffset => _scroll.Vertical;
	public double ExtentWidth => Math.Max(WidestLine, 1);
	public double HorizontalOffset => _scroll.Horizontal;

    private int VisibleRows => Math.Max(1, (int)Math.Ceiling(TextHeight / _metrics.Row));

    /// <summary>
    /// Column widths as shares of the control, or null for an even split.
    /// </summary>
    public IReadOnlyList<double>? ColumnShares
    {
        get => _shares;
        set
        {
            var normal = Normalise(value);
            // Nothing happens when the normalised value equals the current one. A null value means
            // an even split, and an even list normalises to null, so the two compare as equal.
            if (_shares is null
                    ? normal is null
                    : normal is not null && ((ReadOnlySpan<double>)_shares).SequenceEqual(normal))
            {
                return;
            }

            _shares = normal;
            ColumnsMoved();
        }
    }

    /// <summary>Raised when the user has moved or reset the column widths.</summary>
    public event EventHandler? ColumnSharesChanged;

    internal double MinimumColumnWidth => _metrics.Gutter + (8 * _metrics.Cell);

    internal double ColumnWidth(int column) => Layout().Widths[column];

    internal double ColumnLeft(int column) => Layout().Lefts[column];

    /// <summary>Returns the columns to an even split.</summary>
    public void ResetColumnWidths()
    {
        if (_shares is null)
        {
            return;
        }

        _shares = null;
        ColumnsMoved();
        ColumnSharesChanged?.Invoke(this, EventArgs.Empty);
    }

    internal bool MoveSeparator(int separator, double delta)
    {
        if (separator < 1 || separator >= ColumnCount)
        {
            return false;
        }

        var widths = Layout().Widths;
        return Divide(widths, separator, widths[separator - 1] + delta);
    }

    /// <summary>
    /// Moves a separator so the column left of it is <paramref name="left"/>
    /// wide, keeping both neighbours at least the minimum width.
    /// </summary>
    private bool Divide(double[] widths, int separator, double left)
    {
        var least = MinimumColumnWidth;
        var pair = widths[separator - 1] + widths[separator];
        // A pair of columns already narrower than two minimum widths is left alone, because no
        // split between them could satisfy both.
        if (pair < 2 * least)
        {
            return false;
        }

        left = Math.Clamp(left, least, pair - least);
        // Moves under a hundredth of a pixel are ignored, so a jittery drag does not churn the
        // layout or signal a change.
        if (Math.Abs(left - widths[separator - 1]) < 0.01)
        {
            return false;
        }

        var sizes = widths.ToArray();
        sizes[separator - 1] = left;
        sizes[separator] = pair - left;

        var total = sizes.Sum();
        // Only the two neighbouring widths change; the others keep their current widths. The
        // shares are recomputed against the total width, so they still add up to 1.
        _shares = Normalise([.. sizes.Select(w => w / total)]);
        ColumnsMoved();
        return true;
    }

    private void ColumnsMoved()
    {
        // Setting the offset to itself clamps it again against the new text width. Narrower
        // columns can lower the largest offset allowed.
        SetHorizontalOffset(_scroll.Horizontal);
        ScrollOwner?.InvalidateScrollInfo();
        InvalidateVisual();
    }

    private static double[]? Normalise(IReadOnlyList<double>? shares)
    {
        if (shares is null || shares.Count < 2)
        {
            return null;
        }

        if (shares.Any(s => !double.IsFinite(s) || s <= 0))
        {
            return null;
        }

        var total = shares.Sum();
        var normal = shares.Select(s => s / total).ToArray();
        // An all-equal list becomes null, so an even split has only one representation. For
        // example, 1, 1, 1 becomes null, while 1, 2, 1 becomes 0.25, 0.5, 0.25.
        return normal.All(s => Math.Abs(s - normal[0]) < 1e-9) ? null : normal;
    }

    /// <summary>
    /// Shrinks columns that dropped below the minimum width so the rest pay
    /// for it, in proportion to what they hold above it.
    /// </summary>
    /// <remarks>
    /// A summed scale would hand a small column a share of the loss it could
    /// not absorb; dividing the loss by the total shrinkable width cannot go
    /// negative. When the columns together are narrower than the minimum,
    /// the widths are left as they are.
    /// </remarks>
    internal static void Fit(double[] sizes, double least)
    {
        ArgumentNullException.ThrowIfNull(sizes);

        // When the total is less than one minimum width per column, no redistribution can lift
        // every column to the minimum, so nothing is changed.
        if (sizes.Sum() < least * sizes.Length)
        {
            return;
        }

        var deficit = sizes.Where(s => s < least).Sum(s => least - s);
        if (deficit <= 0)
        {
            return;
        }

        // spare is above zero at this point. The total is at least least × n, so a deficit means
        // at least one column is wider than least.
        var spare = sizes.Where(s => s > least).Sum(s => s - least);

        for (var i = 0; i < sizes.Length; i++)
        {
            // Each wide column gives up a share in proportion to its excess. For example, with
            // sizes 50, 300 and 150 and a least of 100, the deficit is 50 and the spare is 250.
            // The result is 100, 240 and 110, so the total stays 450.
            sizes[i] = sizes[i] <= least ? least : sizes[i] - (deficit * (sizes[i] - least)) / spare;
        }
    }

    /// <summary>
    /// Per-column widths and left edges, from the stored shares when they
    /// match the column count and from an even split otherwise.
    /// </summary>
    private ColumnLayout Layout()
    {
        var count = ColumnCount;
        var widths = new double[count];
        var lefts = new double[count];

        // Stored shares from a different column count, such as two-way shares while in three-way
        // compare, fall back to an even split. They are not stretched to fit.
        if (_shares is null || _shares.Length != count)
        {
            var width = PaneWidth;

            for (var i = 0; i < count; i++)
            {
                widths[i] = width;
                lefts[i] = i * (width + 1);
            }

            return new ColumnLayout(widths, lefts, width * count + (count - 1));
        }

        var available = Math.Max(0, ActualWidth - (count - 1));
        var floor = _metrics.Cell * 4;
        var sizes = _shares.Select(s => s * available).ToArray();

        // Held to the minimum width only where the control has room for every
        // column at that width.
        if (available >= count * MinimumColumnWidth)
        {
            // This step raises small columns to the minimum and takes the difference from the
            // wider ones.
            Fit(sizes, MinimumColumnWidth);
        }

        var position = 0d;
        var right = 0d;
        for (var i = 0; i < count - 1; i++)
        {
            position += sizes[i];
            // Each separator edge is snapped to a device pixel, is never left of the previous edge
            // plus the floor, and is never below 1. This keeps the separators on whole pixels and
            // stops columns from collapsing.
            var edge = Math.Max(right + floor, _metrics.Snapped(Math.Max(position, 1)));
            widths[i] = edge - right;
            right = edge;
        }

        // The last column takes whatever width remains, so rounding at earlier edges never leaves
        // a gap at the right.
        widths[count - 1] = Math.Max(floor, available - right);

        var left = 0d;
        for (var i = 0; i < count; i++)
        {
            lefts[i] = left;
            left += widths[i] + 1;
        }

        // The span is the right edge of the last column. The trailing separator pixel added in the
        // loop is taken back off.
        return new ColumnLayout(widths, lefts, left - 1);
    }

    /// <summary>
    /// Separator for a horizontal position, for dividing columns.
    /// </summary>
    /// <remarks>
    /// Separator <c>n</c> lies between columns <c>n - 1</c> and <c>n</c>;
    /// zero where the point is on none of them.
    /// </remarks>
    internal int SeparatorAt(double x)
    {
        var layout = Layout();

        for (var n = 1; n < layout.Lefts.Length; n++)
        {
            var origin = layout.Lefts[n] - 1;
            // The hit band is the one-pixel rule plus SeparatorReach on each side, about seven
            // pixels wide, so the divider is easy to grab.
            if (x >= origin - SeparatorReach && x <= origin + 1 + SeparatorReach)
            {
                return n;
            }
        }

        return 0;
    }

    /// <summary>
    /// The nearest divider to the caret, whichever way it points --- a caret
    /// in the centre pane can close either gap.
    /// </summary>
    private int CaretSeparator => Math.Clamp(_caretColumn + 1, 1, ColumnCount - 1);

    private int WidestLine
    {
        get
        {
            var widest = 0;
            foreach (var row in _cells)
            {
                foreach (var cell in row)
                {
                    widest = Math.Max(widest, cell.Text.Length);
                }
            }

            return widest;
        }
    }

    /// <summary>
    /// Glyph runs submitted by the most recent render pass.
    /// </summary>
    internal int GlyphRunsLastRender { get; private set; }

    /// <summary>
    /// Focus boxes drawn by the most recent render pass: a row holding the
    /// caret, or the focused fold placeholder.
    /// </summary>
    /// <remarks>
    /// A caret row is counted once, against the left column, however many
    /// cells it outlines.
    /// </remarks>
    internal int FocusBoxesLastRender { get; private set; }

    /// <summary>
    /// Conflict rule pieces drawn by the most recent render pass.
    /// </summary>
    /// <remarks>
    /// Counted once per conflict row, against its left cell.
    /// </remarks>
    internal int ConflictRulesLastRender { get; private set; }


    protected override void OnRender(DrawingContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        GlyphRunsLastRender = 0;
        FocusBoxesLastRender = 0;
        ConflictRulesLastRender = 0;

        var layout = Layout();

        context.DrawRectangle(_brushes.Background, null, new Rect(0, 0, ActualWidth, ActualHeight));

        PaintHeader(context, layout);

        // The whole part of the offset picks the first visual row. The fractional part shifts
        // every row up by that fraction of a row height, which gives smooth scrolling.
        var first = (int)Math.Floor(_scroll.Vertical);
        var fraction = (_scroll.Vertical - first) * _metrics.Row;

        // The loop draws one row more than VisibleRows, so a partly scrolled bottom row is still
        // drawn.
        for (var step = 0; step <= VisibleRows && first + step < _visual.Count; step++)
        {
            var visual = _visual[first + step];
            var y = HeaderHeight + (step * _metrics.Row) - fraction;

            if (visual.Kind == VisualKind.Fold)
            {
                PaintFold(context, visual, y, layout.Span, first + step == _focusFold);
                continue;
            }

            var cells = _cells[visual.RowIndex];
            for (var column = 0; column < cells.Length; column++)
            {
                PaintCell(context, cells[column], visual.RowIndex, column, y, layout.Lefts[column], layout.Widths[column]);
            }
        }

        // Dividers run the full height, snapped to whole pixels.
        for (var separator = 1; separator < ColumnCount; separator++)
        {
            var rule = layout.Lefts[separator] - 1;
            context.PushGuidelineSet(_metrics.Hairline(rule, 0));
            context.DrawRectangle(_brushes.Separator, null, new Rect(rule, 0, 1, ActualHeight));
            context.Pop();
        }
    }

    /// <summary>
    /// Column labels along the top.
    /// </summary>
    private void PaintHeader(DrawingContext context, ColumnLayout layout)
    {
        context.DrawRectangle(_brushes.Gutter, null, new Rect(0, 0, ActualWidth, HeaderHeight));

        context.PushGuidelineSet(_metrics.Hairline(0, HeaderHeight - 1));
        context.DrawRectangle(_brushes.Separator, null, new Rect(0, HeaderHeight - 1, ActualWidth, 1));
        context.Pop();

        for (var i = 0; i < ColumnCount && i < _labels.Length; i++)
        {
            PaintCaption(context, _labels[i], layout.Lefts[i] + 4, layout.Widths[i] - 8);
        }
    }

    private void PaintCaption(DrawingContext context, string caption, double x, double width)
    {
        if (width <= 0)
        {
            return;
        }

        var text = new FormattedText(
            caption,
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(_metrics.Typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
            _metrics.EmSize,
            _brushes.Foreground,
            _metrics.PixelsPerDip)
        {
            MaxLineCount = 1,
            MaxTextWidth = width,
            Trimming = TextTrimming.CharacterEllipsis,
        };

        context.DrawText(text, new Point(x, 3));
    }

    private void PaintFold(DrawingContext context, VisualRow visual, double y, double width, bool focused)
    {
        context.DrawRectangle(_brushes.Excluded, null, new Rect(0, y, width, _metrics.Row));

        var text = new FormattedText(
            FoldCaption(visual.FoldLength),
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            _metrics.Typeface,
            _metrics.EmSize,
            _brushes.GutterText,
            _metrics.PixelsPerDip);

        context.DrawText(text, new Point(2, y));

        if (!focused)
        {
            return;
        }

        // The caret's ink frames the band, inset half a pixel.
        context.DrawRectangle(
            null,
            _brushes.Caret,
            new Rect(0.5, y + 0.5, width - 1, _metrics.Row - 1));
        FocusBoxesLastRender++;
    }

    private void PaintCell(
        DrawingContext context,
        Cell cell,
        int rowIndex,
        int column,
        double y,
        double x,
        double width)
    {
        var (lineNumber, content, ranges, _, isOldSide, _, _) = cell;
        var blank = lineNumber is null;

        var gutter = Math.Min(width, _metrics.Gutter);
        var code = Math.Max(0, width - gutter);

        context.DrawRectangle(
            blank ? _brushes.Empty : _brushes.Row(cell.Kind, cell.IsOldSide, cell.Excluded),
            null,
            new Rect(x + gutter, y, code, _metrics.Row));

        context.DrawRectangle(_brushes.Gutter, null, new Rect(x, y, gutter, _metrics.Row));

        if (cell.Conflict)
        {
            context.DrawRectangle(
                _brushes.MarkerInk(LineChangeKind.Deleted),
                null,
                new Rect(x, y, _metrics.Snapped(3), _metrics.Row));

            // The rule is drawn in every column but counted only in column 0, so the counter
            // equals the number of conflict rows drawn.
            ConflictRulesLastRender += column == 0 ? 1 : 0;
        }

        if (lineNumber is { } number)
        {
            PaintLineNumber(context, number, x, y, gutter);
        }

        if (!blank && cell.Kind != LineChangeKind.Unchanged)
        {
            PaintMarker(context, cell.Kind, x, y, gutter);
        }

        // The focused fold placeholder frames the whole band, so no cell is
        // outlined then. Placed half a pixel in, a 1px outline lands on
        // exactly one row of pixels, like the 1px separators.
        if (rowIndex == _caretRow && _focusFold < 0 && code >= 1)
        {
            context.DrawRectangle(
                null,
                _brushes.Caret,
                new Rect(x + gutter + 0.5, y + 0.5, code - 1, _metrics.Row - 1));

            // Counted once per row.
            if (column == 0)
            {
                FocusBoxesLastRender++;
            }
        }

        if (blank || content.Length == 0 || code <= 0)
        {
            return;
        }

        // The clip keeps horizontally scrolled text and highlights inside their own cell, so
        // nothing spills into the gutter or the next column.
        context.PushClip(new RectangleGeometry(new Rect(x + gutter, y, code, _metrics.Row)));

        // The horizontal offset is counted in cells, so it is turned into pixels here. All columns
        // share the same offset.
        var originX = x + gutter - (_scroll.Horizontal * _metrics.Cell);

        // Changed fragment only, so a long line that differs in one token does
        // not read as entirely changed.
        if (cell.Kind != LineChangeKind.Unchanged && ranges.Count > 0)
        {
            var brush = _brushes.Inline(cell.Kind, isOldSide);

            foreach (var range in ranges)
            {
                context.DrawRectangle(
                    brush,
                    null,
                    new Rect(
                        originX + _metrics.ColumnOffset(range.Start),
                        y,
                        _metrics.ColumnOffset(range.Length),
                        _metrics.Row));
            }

            // Decorations are drawn only for changed cells that have ranges, on top of the wash
            // and beneath the text.
            PaintDecorations(context, ranges, isOldSide, originX, y);
        }

        // Selection is painted before the tokens, so the glyphs draw over the tint and stay
        // readable.
        PaintSelection(context, rowIndex, column, content, originX, y);
        PaintTokens(context, content, rowIndex, column, originX, y);

        context.Pop();
    }

    /// <summary>
    /// Paints rules under or through changed fragments.
    /// </summary>
    /// <remarks>
    /// The old side is ruled through the text, the new side just below the
    /// baseline. With modification underlines off, the inline wash drawn just
    /// before carries the whole signal.
    /// </remarks>
    private void PaintDecorations(
        DrawingContext context,
        IReadOnlyList<TextRange> ranges,
        bool isOldSide,
        double originX,
        double y)
    {
        if (!_palette.UnderlineModifications)
        {
            return;
        }

        // The old side's rule sits at about two thirds of the baseline height, which strikes
        // through the text. The new side's rule sits one pixel under the baseline.
        var offset = isOldSide
            ? _metrics.Snapped(_metrics.Baseline * 0.65)
            : _metrics.Snapped(_metrics.Baseline + 1);
        var thickness = _metrics.Snapped(1);

        foreach (var range in ranges)
        {
            if (range.Length <= 0)
            {
                continue;
            }

            var left = originX + _metrics.ColumnOffset(range.Start);

            context.DrawRectangle(
                _brushes.Decoration,
                null,
                new Rect(left, y + offset, _metrics.ColumnOffset(range.Length), thickness));
        }
    }

    private void PaintLineNumber(DrawingContext context, int number, double x, double y, double gutter)
    {
        var text = new FormattedText(
            number.ToString(CultureInfo.CurrentCulture),
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            _metrics.Typeface,
            _metrics.EmSize,
            _brushes.GutterText,
            _metrics.PixelsPerDip);

        // Right aligned into the column space left of the marker column, so
        // digits track with their rows.
        context.DrawText(text, new Point(x + gutter - _metrics.Row - text.Width - 2, y));
    }

    private void PaintMarker(DrawingContext context, LineChangeKind kind, double x, double y, double gutter)
    {
        var diameter = Math.Max(6, _metrics.Row - 4);
        var left = x + gutter - diameter - 2;
        var cy = y + ((_metrics.Row - diameter) / 2) + (diameter / 2);
        var arm = diameter * 0.28;

        var pen = new Pen(_brushes.MarkerInk(kind), Math.Max(1, _metrics.Snapped(1.4)))
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
        };
        pen.Freeze();

        context.DrawEllipse(_brushes.Marker(kind), null, new Point(left + (diameter / 2), cy), diameter / 2, diameter / 2);

        var cx = left + (diameter / 2);
        switch (kind)
        {
            case LineChangeKind.Added:
                context.DrawLine(pen, new Point(cx - arm, cy), new Point(cx + arm, cy));
                context.DrawLine(pen, new Point(cx, cy - arm), new Point(cx, cy + arm));
                break;
            case LineChangeKind.Deleted:
                context.DrawLine(pen, new Point(cx - arm, cy - arm), new Point(cx + arm, cy + arm));
                context.DrawLine(pen, new Point(cx + arm, cy - arm), new Point(cx - arm, cy + arm));
                break;
            default:
                // Modified: two bars. The shape distinguishes it without colour.
                context.DrawLine(pen, new Point(cx - arm, cy - (arm / 2)), new Point(cx + arm, cy - (arm / 2)));
                context.DrawLine(pen, new Point(cx - arm, cy + (arm / 2)), new Point(cx + arm, cy + (arm / 2)));
                break;
        }
    }

    /// <summary>
    /// Syntax foreground, clipped to the text box the caller has set.
    /// </summary>
    /// <remarks>
    /// <para>
    /// One glyph run per token, so no shaping crosses a boundary between
    /// separately coloured tokens.
    /// </para>
    /// <para>
    /// Runs come from the per-cell cache: shaping is the expensive half, and
    /// scrolling re-draws the same visible lines every frame.
    /// </para>
    /// </remarks>
    private void PaintTokens(
        DrawingContext context,
        string content,
        int rowIndex,
        int column,
        double originX,
        double y)
    {
        var rows = column < _tokens.Length ? _tokens[column] : Array.Empty<IReadOnlyList<Token>>();
        var tokens = rowIndex < rows.Count ? rows[rowIndex] : Array.Empty<Token>();
        // The cache key is unique for each row and column pair. For example, in three-way compare,
        // row 4 in column 2 gets key 14.
        var key = (rowIndex * ColumnCount) + column;
        var baseline = y + _metrics.Baseline;

        void Draw(string text, int start, int length, Brush brush)
        {
            var origin = new Point(originX + _metrics.ColumnOffset(start), baseline);
            var run = _glyphs.Run(key, text, start, length, origin);
            if (run is null)
            {
                return;
            }

            context.DrawGlyphRun(brush, run);
            GlyphRunsLastRender++;
        }

        // With no tokens, the whole line is drawn as plain foreground in one run.
        if (tokens.Count == 0)
        {
            Draw(content, 0, content.Length, _brushes.Foreground);
            return;
        }

        var language = _tokenizer.Language;
        foreach (var token in tokens)
        {
            // Whitespace tokens are skipped: they draw no glyphs.
            if (token.Class == TokenClass.Whitespace)
            {
                continue;
            }

            // Tokens that run past the expanded text are dropped, which guards against tokens that
            // no longer match the cell.
            if (token.End <= content.Length)
            {
                Draw(content, token.Start, token.Length, _brushes.Syntax(token.Class, language));
            }
        }
    }

    /// <summary>
    /// Paints the part of the tinted run this cell covers, if any.
    /// </summary>
    private void PaintSelection(System.Windows.Media.DrawingContext context, int rowIndex, int column, string content, double originX, double y)
    {
        if (_selection is not { } selection || selection.IsEmpty)
        {
            return;
        }

        if (column != selection.Column)
        {
            return;
        }

        var (start, end) = (selection.Start, selection.End);
        if (rowIndex < start.Row || rowIndex > end.Row)
        {
            return;
        }

        // Middle rows are selected in full. The first and last rows use the column of the
        // selection's endpoint.
        var from = rowIndex == start.Row ? start.Column : 0;
        var to = rowIndex == end.Row ? end.Column : content.Length;

        from = Math.Clamp(from, 0, content.Length);
        to = Math.Clamp(to, from, content.Length);

        // A run with nothing of it on this row still ends at its line break,
        // so it stretches to the line's end.
        if (to == from && rowIndex != end.Row)
        {
            to = content.Length;
        }

        if (to == from)
        {
            return;
        }

        context.DrawRectangle(
            _brushes.Selection,
            null,
            new Rect(
                originX + _metrics.ColumnOffset(from),
                y,
                _metrics.ColumnOffset(to - from),
                _metrics.Row));
    }

    /// <summary>The selected text, with newlines between rows.</summary>
    public string SelectedText()
    {
        if (_selection is not { } selection || selection.IsEmpty)
        {
            return string.Empty;
        }

        var (start, end) = (selection.Start, selection.End);
        var builder = new System.Text.StringBuilder();
        var wrote = false;

        // The loop also stops at RowCount, so a selection left over from longer rows cannot index
        // past the end. Blank filler cells contribute no line.
        for (var row = start.Row; row <= end.Row && row < RowCount; row++)
        {
            // _sourceCells still holds the tab characters. Columns are mapped back through the
            // row's TabExpansion, so copying keeps the original tabs.
            var cell = _sourceCells[row][selection.Column];
            if (cell.Line is null)
            {
                continue;
            }

            var te = _tabs[selection.Column][row];
            var text = cell.Text;
            var length = te.Text.Length;
            var from = Math.Clamp(row == start.Row ? start.Column : 0, 0, length);
            var to = Math.Clamp(row == end.Row ? end.Column : length, from, length);

            // Back to the source text, so copying pastes tabs.
            var begin = Math.Clamp(te.Index(from), 0, text.Length);
            var finish = Math.Clamp(te.Index(to), begin, text.Length);

            if (wrote)
            {
                builder.Append(Environment.NewLine);
            }

            builder.Append(text.AsSpan(begin, finish - begin));
            wrote = true;
        }

        return builder.ToString();
    }

    /// <summary>
    /// Select every line in the current pane.
    /// </summary>
    public void SelectAll()
    {
        if (RowCount == 0)
        {
            return;
        }

        var last = RowCount - 1;
        _selection = new Selection(
            _caretColumn,
            new Position(0, 0),
            new Position(last, _cells[last][_caretColumn].Text.Length));
        InvalidateVisual();
    }

    /// <summary>Copies the selected text to the clipboard.</summary>
    public void CopySelection()
    {
        var text = SelectedText();
        if (text.Length == 0)
        {
            return;
        }

        try
        {
            // Clipboard.SetText can throw a COMException while another process has the clipboard
            // open. Here that only loses this one copy.
            Clipboard.SetText(text);
        }
        catch (COMException)
        {
            // The clipboard is held elsewhere; the copy is dropped.
        }
    }

    private int VisualIndexAt(double y)
    {
        if (y < HeaderHeight)
        {
            return -1;
        }

        // A y position becomes a fractional visual row offset by the scroll, and truncation picks
        // the row under the point. Negative results and results past the end return -1.
        var visual = (int)(_scroll.Vertical + ((y - HeaderHeight) / _metrics.Row));
        return visual < 0 || visual >= _visual.Count ? -1 : visual;
    }

    private int CellColumnAt(double x)
    {
        var lefts = Layout().Lefts;
        var column = 0;
        while (column + 1 < lefts.Length && x >= lefts[column + 1])
        {
            column++;
        }

        return column;
    }

    internal (int Column, int Character) PositionAt(Point point)
    {
        var column = CellColumnAt(point.X);
        return (column, ColumnAt(point.X, column));
    }

    private int ColumnAt(double x, int column)
    {
        var offset = x - ColumnX(column) - _metrics.Gutter + (_scroll.Horizontal * _metrics.Cell);
        // Rounding to the nearest cell boundary puts the caret between two characters, and a click
        // on the right half of a glyph goes after it. The result is never negative.
        return Math.Max(0, (int)Math.Round(offset / _metrics.Cell, MidpointRounding.AwayFromZero));
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        base.OnMouseLeftButtonDown(e);
        Focus();
        Press(e.GetPosition(this), e.ClickCount);
    }

    internal void Press(Point point, int clickCount)
    {
        var separator = SeparatorAt(point.X);
        if (separator > 0)
        {
            // Double-clicking a separator resets the columns to an even split. Any resize in
            // progress is ended first, so no share change is raised twice.
            if (clickCount >= 2)
            {
                EndResize();
                ResetColumnWidths();
                return;
            }

            _resizing = separator;
            _resized = false;
            // The grab offset keeps the separator under the pointer where it was first grabbed, so
            // it does not jump to the cursor.
            _grab = point.X - (ColumnX(separator) - 1);
            CaptureMouse();
            return;
        }

        var visual = VisualIndexAt(point.Y);
        if (visual < 0)
        {
            return;
        }

        var row = _visual[visual];
        if (row.Kind == VisualKind.Fold)
        {
            // Clicking a fold expands it without moving the caret or starting a selection.
            Unfold(row);
            return;
        }

        _focusFold = -1;
        var column = CellColumnAt(point.X);
        var position = new Position(row.RowIndex, ColumnAt(point.X, column));
        _selection = new Selection(column, position, position);
        _dragging = true;
        CaptureMouse();
        PlaceMouseCaret(row.RowIndex, column);

        if (clickCount == 2 && CaretRow is { } activated)
        {
            RowActivated?.Invoke(this, new DiffRowEventArgs(_caretRow, activated, _caretColumn));
        }
    }

    internal void PlaceMouseCaret(int row, int column)
    {
        _caretColumn = Math.Clamp(column, 0, ColumnCount - 1);
        MoveCaretCore(row, scrollIntoView: false);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        base.OnMouseMove(e);
        MoveTo(e.GetPosition(this));
    }

    internal void MoveTo(Point point)
    {
        if (_resizing > 0)
        {
            var left = point.X - _grab - ColumnX(_resizing - 1);
            if (Divide(Layout().Widths, _resizing, left))
            {
                _resized = true;
            }

            return;
        }

        if (!_dragging || _selection is not { } selection)
        {
            return;
        }

        var visual = VisualIndexAt(point.Y);
        // Dragging over a fold or outside the rows keeps the last caret, so a selection never ends
        // inside hidden rows.
        if (visual < 0 || _visual[visual].Kind != VisualKind.Line)
        {
            return;
        }

        _selection = selection with
        {
            Caret = new Position(_visual[visual].RowIndex, ColumnAt(point.X, selection.Column)),
        };
        InvalidateVisual();
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        base.OnMouseLeftButtonUp(e);
        Release();
    }

    internal void Release()
    {
        _dragging = false;
        EndResize();

        if (IsMouseCaptured)
        {
            ReleaseMouseCapture();
        }
    }

    protected override void OnLostMouseCapture(MouseEventArgs e)
    {
        base.OnLostMouseCapture(e);
        // Capture can be taken away without a button-up, for example on focus loss. Ending the
        // drag and the resize here keeps the mouse from getting stuck in either mode.
        _dragging = false;
        EndResize();
    }

    private void EndResize()
    {
        if (_resizing == 0)
        {
            return;
        }

        _resizing = 0;
        if (!_resized)
        {
            return;
        }

        _resized = false;
        // ColumnSharesChanged is raised once, when the drag ends and only if it actually moved
        // something, not on every mouse move.
        ColumnSharesChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnQueryCursor(QueryCursorEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        base.OnQueryCursor(e);
        if (_resizing == 0 && SeparatorAt(e.GetPosition(this).X) == 0)
        {
            return;
        }

        e.Cursor = Cursors.SizeWE;
        e.Handled = true;
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        base.OnMouseWheel(e);
        // Only the direction of Delta is used. Each notch moves the system's wheel-lines setting,
        // whatever the delta's size.
        var lines = SystemParameters.WheelScrollLines * Math.Sign(-e.Delta);
        SetVerticalOffset(_scroll.Vertical + lines);
        e.Handled = true;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        base.OnKeyDown(e);
        var control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        var shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
        if (HandleKey(e.Key, control, shift))
        {
            e.Handled = true;
        }
    }

    internal bool HandleKey(Key key, bool control) => HandleKey(key, control, false);

    internal bool HandleKey(Key key, bool control, bool shift)
    {
        switch (key)
        {
            case Key.Left when control && shift:
                MoveCaretSeparator(-1);
                return true;
            case Key.Right when control && shift:
                MoveCaretSeparator(1);
                return true;
            case Key.Enter:
            case Key.Space:
                return ExpandFocusedFold();
            case Key.Up:
                Step(-1);
                return true;
            case Key.Down:
                Step(1);
                return true;
            case Key.PageUp:
                MoveCaret(_caretRow - VisibleRows);
                return true;
            case Key.PageDown:
                MoveCaret(_caretRow + VisibleRows);
                return true;
            case Key.Home when control:
                MoveCaret(0);
                return true;
            case Key.End when control:
                MoveCaret(RowCount - 1);
                return true;
            case Key.C when control:
                CopySelection();
                return true;
            case Key.A when control:
                SelectAll();
                return true;
            default:
                return false;
        }
    }

    private void MoveCaretSeparator(int direction)
    {
        if (MoveSeparator(CaretSeparator, direction * SeparatorStep * _metrics.Cell))
        {
            ColumnSharesChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Moves one visual row up or down, stopping on fold placeholders.
    /// </summary>
    private void Step(int delta)
    {
        var current = CurrentVisual();
        if (current < 0)
        {
            MoveCaret(_caretRow + delta);
            return;
        }

        // When the caret row is hidden inside a fold, the first Up or Down focuses that fold
        // instead of stepping past it.
        if (_focusFold < 0 && _visual[current].Kind == VisualKind.Fold)
        {
            FocusFold(current);
            return;
        }

        var next = current + delta;
        if (next < 0 || next >= _visual.Count)
        {
            return;
        }

        if (_visual[next].Kind == VisualKind.Fold)
        {
            FocusFold(next);
            return;
        }

        MoveCaret(_visual[next].RowIndex);
    }

    private int CurrentVisual()
    {
        if (_focusFold >= 0)
        {
            return _focusFold;
        }

        var visual = VisualIndexOf(_caretRow);
        if (visual >= 0)
        {
            return visual;
        }

        // The caret row can be folded away. Its enclosing fold then stands in as the current
        // position.
        for (var i = 0; i < _visual.Count; i++)
        {
            var row = _visual[i];
            if (row.Kind == VisualKind.Fold && _caretRow >= row.RowIndex && _caretRow < row.RowIndex + row.FoldLength)
            {
                return i;
            }
        }

        return -1;
    }

    private void FocusFold(int visual)
    {
        var before = CaptureAutomationLocation();
        _focusFold = visual;
        ScrollVisualIntoView(visual);
        InvalidateVisual();
        AnnounceNavigation(before);
    }

    public bool MoveToFirstChange() => ChangeAnchors.Count > 0 && MoveCaret(ChangeAnchors[0]);

    public bool MoveToLastChange() => ChangeAnchors.Count > 0 && MoveCaret(ChangeAnchors[^1]);

    public bool MoveToNextChange()
    {
        foreach (var anchor in ChangeAnchors)
        {
            if (anchor > _caretRow)
            {
                return MoveCaret(anchor);
            }
        }

        return false;
    }

    public bool MoveToPreviousChange()
    {
        for (var i = ChangeAnchors.Count - 1; i >= 0; i--)
        {
            if (ChangeAnchors[i] < _caretRow)
            {
                return MoveCaret(ChangeAnchors[i]);
            }
        }

        return false;
    }

    /// <summary>One-based number of the change at or above the caret, or zero.</summary>
    public int CurrentChangeOrdinal
    {
        get
        {
            for (var i = ChangeAnchors.Count - 1; i >= 0; i--)
            {
                if (ChangeAnchors[i] <= _caretRow)
                {
                    return i + 1;
                }
            }

            return 0;
        }
    }

    public bool MoveCaret(int rowIndex, int column, bool announce = true)
    {
        var before = CaptureAutomationLocation();
        _caretColumn = Math.Clamp(column, 0, ColumnCount - 1);
        // The column is set before the core move, so RowSelected and the announcement report the
        // new pane.
        var moved = MoveCaretCore(rowIndex, scrollIntoView: true);
        if (moved && announce) AnnounceNavigation(before);
        return moved;
    }

    public bool MoveCaret(int rowIndex, bool scrollIntoView = true)
    {
        var before = CaptureAutomationLocation();
        var moved = MoveCaretCore(rowIndex, scrollIntoView);
        if (moved) AnnounceNavigation(before);
        return moved;
    }

    private bool MoveCaretCore(int rowIndex, bool scrollIntoView)
    {
        if (RowCount == 0)
        {
            return false;
        }

        _focusFold = -1;
        _caretRow = Math.Clamp(rowIndex, 0, RowCount - 1);

        if (scrollIntoView)
        {
            ScrollRowIntoView(_caretRow);
        }

        RowSelected?.Invoke(this, new DiffRowEventArgs(_caretRow, CaretRow!, _caretColumn));
        InvalidateVisual();
        return true;
    }

    private void ScrollRowIntoView(int rowIndex)
    {
        var visual = VisualIndexOf(rowIndex);
        if (visual < 0)
        {
            // A row that is not visible is unfolded on purpose, so moving the caret to a change
            // always reveals it.
            _unfolded.Add(rowIndex);
            Rebuild();
            visual = VisualIndexOf(rowIndex);
            if (visual < 0)
            {
                return;
            }
        }

        ScrollVisualIntoView(visual);
    }

    private void ScrollVisualIntoView(int visual)
    {
        if (visual < _scroll.Vertical)
        {
            SetVerticalOffset(visual);
            return;
        }

        if (visual >= _scroll.Vertical + VisibleRows - 1)
        {
            // The row is kept off the partly shown bottom line. It lands one full row above the
            // bottom edge.
            SetVerticalOffset(visual - VisibleRows + 2);
        }
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        // The font size is passed back in points, with 72/96 converting from device-independent
        // units. The same metrics are then rebuilt for the new pixel density.
        Metrics = DiffMetrics.For(
            _metrics.Typeface.FontFamily.Source,
            _metrics.EmSize * 72 / 96,
            newDpi.PixelsPerDip,
            _metrics.GutterDigits,
            _metrics.TabSize);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        ScrollOwner?.InvalidateScrollInfo();
        // Infinite constraints are reported as zero. The control fills whatever it is given and
        // scrolls internally instead of growing with the content.
        return new Size(
            double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
            double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        ScrollOwner?.InvalidateScrollInfo();
        return finalSize;
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        ArgumentNullException.ThrowIfNull(sizeInfo);

        base.OnRenderSizeChanged(sizeInfo);
        _scroll.Vertical = Math.Clamp(_scroll.Vertical, 0, Math.Max(0, ExtentHeight - ViewportHeight));

        // A control that had no room for rows until now brings the caret into view.
        if (sizeInfo.PreviousSize.Height <= HeaderHeight && _caretRow >= 0)
        {
            var visual = VisualIndexOf(_caretRow);
            if (visual >= 0)
            {
                _scroll.Vertical = 0;
                ScrollVisualIntoView(visual);
            }
        }

        ScrollOwner?.InvalidateScrollInfo();
        VisualRowsChanged?.Invoke(this, EventArgs.Empty);
    }

    public ScrollViewer? ScrollOwner { get; set; }

    public void SetHorizontalOffset(double offset)
        => _scroll.Horizontal = Math.Clamp(offset, 0, Math.Max(0, ExtentWidth - ViewportWidth));

    public void SetVerticalOffset(double offset)
        => _scroll.Vertical = Math.Clamp(offset, 0, Math.Max(0, ExtentHeight - ViewportHeight));

    public void LineUp() => SetVerticalOffset(_scroll.Vertical - 1);

    public void LineDown() => SetVerticalOffset(_scroll.Vertical + 1);

    public void LineLeft() => SetHorizontalOffset(_scroll.Horizontal - 1);

    public void LineRight() => SetHorizontalOffset(_scroll.Horizontal + 1);

    public void PageUp() => SetVerticalOffset(_scroll.Vertical - ViewportHeight);

    public void PageDown() => SetVerticalOffset(_scroll.Vertical + ViewportHeight);

    public void PageLeft() => SetHorizontalOffset(_scroll.Horizontal - ViewportWidth);

    public void PageRight() => SetHorizontalOffset(_scroll.Horizontal + ViewportWidth);

    public void MouseWheelUp() => SetVerticalOffset(_scroll.Vertical - SystemParameters.WheelScrollLines);

    public void MouseWheelDown() => SetVerticalOffset(_scroll.Vertical + SystemParameters.WheelScrollLines);

    public void MouseWheelLeft() => LineLeft();

    public void MouseWheelRight() => LineRight();

    public Rect MakeVisible(Visual visual, Rect rectangle) => rectangle;

    // ------------------------------------------------------------------
    // Automation
    // ------------------------------------------------------------------

    /// <summary>
    /// A pane and its place in it, the whole of what UI Automation reports
    /// about where the control is.
    /// </summary>
    /// <remarks>
    /// Equality includes the line text deliberately: compare-all edits one
    /// pane's rows, so two different lines can share a coordinate, and a
    /// reader must still hear about that.
    /// </remarks>
    private readonly record struct AutomationLocation(int Row, int Column, int Visual, string Name);

    /// <summary>Reports <c>Name</c> when the location has changed.</summary>
    private void AnnounceNavigation(AutomationLocation before)
    {
        var after = CaptureAutomationLocation();
        // A document change is announced even when the location is unchanged, and the flag is
        // cleared only once it has been sent.
        if (before != after || _automationDocumentChanged)
        {
            _automationDocumentChanged = false;
            AutomationNavigationChanged?.Invoke(this, new AutomationNavigationEventArgs(before.Name, after.Name));
        }
    }

    /// <summary>
    /// Named for the pane, so two panes with the same words in them still
    /// read apart; an elided run names its size instead of serving the line
    /// the caret never left.
    /// </summary>
    internal string AutomationName
    {
        get
        {
            var pane = CaretColumn switch
            {
                0 when _threeWay is null => Strings.Compare_OldPane,
                _ when _threeWay is null => Strings.Compare_NewPane,
                0 => Strings.ThreeWay_LabelFile1,
                1 => Strings.ThreeWay_LabelBase,
                _ => Strings.ThreeWay_LabelFile2,
            };

            // A focused fold, or a caret hidden in a fold, names the fold size instead of the
            // hidden line.
            if (CurrentVisual() is var currentVisual and >= 0
                && _visual[currentVisual] is { Kind: VisualKind.Fold } fold)
            {
                return string.Format(
                    CultureInfo.CurrentCulture,
                    Strings.Compare_AutomationFold,
                    pane,
                    Strings.Counted(fold.FoldLength, Strings.Count_UnchangedLines_One, Strings.Count_UnchangedLines));
            }

            if (_caretRow < 0 || _caretRow >= RowCount)
            {
                return Strings.Compare_AutomationEmpty;
            }

            var cell = _sourceCells[_caretRow][_caretColumn];
            // In three-way compare the kind comes from the row for the caret's column. The cell
            // kind for a blank side is always Unchanged.
            var kind = _threeWay is { } rows
                ? _caretColumn switch { 0 => rows[_caretRow].LeftKind, 1 => rows[_caretRow].BaseKind, _ => rows[_caretRow].RightKind }
                : cell.Kind;
            var change = cell.Conflict ? Strings.Compare_AutomationConflict
                : kind switch
                {
                    LineChangeKind.Added => Strings.Compare_AutomationAdded,
                    LineChangeKind.Deleted => Strings.Compare_AutomationDeleted,
                    LineChangeKind.Modified => Strings.Compare_AutomationModified,
                    _ => Strings.Compare_AutomationUnchanged,
                };
            var line = cell.Line is { } n ? string.Format(CultureInfo.CurrentCulture, Strings.Compare_AutomationLine, n) : Strings.Compare_AutomationNoLine;
            return string.Format(CultureInfo.CurrentCulture, Strings.Compare_AutomationRow, pane, line, change, cell.Text);
        }
    }

    private readonly record struct Cell(int? Line, string Text, IReadOnlyList<TextRange> Ranges, LineChangeKind Kind, bool IsOldSide, bool Excluded, bool Conflict = false);

    private readonly record struct VisualRow(VisualKind Kind, int RowIndex, int FoldLength);

    /// <summary>A fold placeholder as shown.</summary>
    internal readonly record struct FoldPlaceholder(int FirstRow, int HiddenLines, string Caption, bool HasFocus);

    private readonly record struct ColumnLayout(double[] Widths, double[] Lefts, double Span);

    private readonly record struct Position(int Row, int Column);

    /// <summary>
    /// A text selection, confined to one pane.
    /// </summary>
    private sealed record Selection(int Column, Position Anchor, Position Caret)
    {
        /// <summary>
        /// Start and End order the anchor and the caret by row and then by column, so a drag upward
        /// or leftward is painted and copied the same way.
        /// </summary>
        public Position Start
            => Anchor.Row < Caret.Row || (Anchor.Row == Caret.Row && Anchor.Column <= Caret.Column) ? Anchor : Caret;

        public Position End
            => Anchor.Row < Caret.Row || (Anchor.Row == Caret.Row && Anchor.Column <= Caret.Column) ? Caret : Anchor;

        public bool IsEmpty => Anchor == Caret;
    }

    /// <summary>
    /// The caret as UI Automation reports it, read back.
    /// </summary>
    /// <remarks>
    /// <para>
    /// What <see cref="DiffDocumentViewAutomationPeer"/> describes: the text
    /// of the cell holding the caret.
    /// </para>
    /// <para>
    /// While a fold holds keyboard focus the description is the fold's
    /// own: the line the caret left is not where focus went.
    /// </para>
    /// </remarks>
    internal string AutomationValue
    {
        get
        {
            var visual = CurrentVisual();
            if (visual >= 0 && _visual[visual].Kind == VisualKind.Fold)
            {
                return AutomationName;
            }

            return _caretRow >= 0 && _caretRow < RowCount
                ? _sourceCells[_caretRow][_caretColumn].Text
                : string.Empty;
        }
    }

    /// <summary>
    /// Captures the whole location, not the row alone, so a move between
    /// panes or onto a fold is reported too.
    /// </summary>
    private AutomationLocation CaptureAutomationLocation()
        => new(_caretRow, _caretColumn, CurrentVisual(), AutomationName);
}
