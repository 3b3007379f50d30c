using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrineVik.Core.Diff;
using PrineVik.Core.Theming;

namespace PrineVik.App.Controls;

/// <summary>
/// The overview strip beside a diff: every row of the document squeezed into the strip's height,
/// a mark where a row changed, and a box over the rows the pane is showing. Clicking or dragging on
/// the strip asks for the row under the pointer to be brought into view.
/// </summary>
public sealed class DiffMinimap : FrameworkElement
{
    private const double StripWidth = 14;

    /// <summary>A changed row is never drawn thinner than this, however long the document.</summary>
    private const double LeastMark = 2;

    private ChangePalette _palette = new(new Core.Settings.ColourSettings());
    private DiffBrushes _brushes;
    private IReadOnlyList<DiffRow> _rows = [];
    private int _firstVisibleRow;
    private int _visibleRowCount;

    public DiffMinimap()
    {
        _brushes = new DiffBrushes(_palette);
        UseLayoutRounding = true;
        ClipToBounds = true;
        Cursor = Cursors.Hand;
    }

    /// <summary>Raised with the row the pointer asks for.</summary>
    public event EventHandler<DiffMinimapScrollEventArgs>? ScrollRequested;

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

    /// <summary>The document's rows; only each row's kind is read.</summary>
    public IReadOnlyList<DiffRow> Rows
    {
        get => _rows;
        set
        {
            // A null list is treated as no rows.
            _rows = value ?? [];
            InvalidateVisual();
        }
    }

    /// <summary>The first row the pane shows.</summary>
    public int FirstVisibleRow
    {
        get => _firstVisibleRow;
        set
        {
            if (_firstVisibleRow == value) return;
            _firstVisibleRow = value;
            InvalidateVisual();
        }
    }

    /// <summary>How many rows the pane shows.</summary>
    public int VisibleRowCount
    {
        get => _visibleRowCount;
        set
        {
            if (_visibleRowCount == value) return;
            _visibleRowCount = value;
            InvalidateVisual();
        }
    }

    protected override Size MeasureOverride(Size availableSize) =>
        new(StripWidth, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);

    protected override void OnRender(DrawingContext drawingContext)
    {
        ArgumentNullException.ThrowIfNull(drawingContext);
        var width = ActualWidth;
        var height = ActualHeight;
        drawingContext.DrawRectangle(_brushes.Gutter, null, new Rect(0, 0, width, height));
        if (_rows.Count == 0 || height <= 0) return;

        var perRow = height / _rows.Count;
        for (var i = 0; i < _rows.Count; i++)
        {
            var kind = _rows[i].Kind;
            if (kind == LineChangeKind.Unchanged) continue;
            // A row both sides of a merge changed is outlined as well, so it stands apart from a row
            // one side changed.
            drawingContext.DrawRectangle(_brushes.Marker(kind), kind == LineChangeKind.Both ? _brushes.Caret : null,
                new Rect(1, i * perRow, Math.Max(0, width - 2), Math.Max(LeastMark, perRow)));
        }

        // The viewport box: the rows the pane shows, outlined over the marks.
        if (_visibleRowCount > 0)
        {
            var top = Math.Clamp(_firstVisibleRow, 0, _rows.Count) * perRow;
            var box = new Rect(0.5, top + 0.5, Math.Max(0, width - 1), Math.Max(LeastMark, _visibleRowCount * perRow - 1));
            drawingContext.DrawRectangle(_brushes.Selection, _brushes.Caret, box);
        }
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        base.OnMouseLeftButtonDown(e);
        CaptureMouse();
        RequestAt(e.GetPosition(this).Y);
        e.Handled = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        base.OnMouseMove(e);
        if (IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
            RequestAt(e.GetPosition(this).Y);
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        base.OnMouseLeftButtonUp(e);
        ReleaseMouseCapture();
    }

    /// <summary>
    /// The row under a point of the strip, and the first row that puts it in the middle of the
    /// pane's viewport.
    /// </summary>
    private void RequestAt(double y)
    {
        if (_rows.Count == 0 || ActualHeight <= 0) return;
        var row = Math.Clamp((int)(y / ActualHeight * _rows.Count), 0, _rows.Count - 1);
        var first = Math.Clamp(row - _visibleRowCount / 2, 0, Math.Max(0, _rows.Count - _visibleRowCount));
        ScrollRequested?.Invoke(this, new DiffMinimapScrollEventArgs(first, row));
    }
}
