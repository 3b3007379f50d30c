using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrineVik.App.Themes;
using PrineVik.Core.Settings;
using PrineVik.Core.Theming;

namespace PrineVik.App.Controls;

// Marks the specific lines that changed inside a merged unit, read straight off the editor's
// real TextBox geometry.
public sealed class MergedLineHighlighter : FrameworkElement
{
    private const double MarkerWidth = 3;
    private TextBox? _editor;
    private bool _repaintQueued;
    private IReadOnlyList<bool> _lineStates = [];
    private ChangePalette _palette = new(new ColourSettings(), ThemeManager.IsDark);

    public MergedLineHighlighter()
    {
        // Drawn as an overlay over the editor, so it must not take clicks or focus from the
        // TextBox.
        IsHitTestVisible = false;
        UseLayoutRounding = true;
        ClipToBounds = true;
    }

    public TextBox? Editor
    {
        get => _editor;
        set
        {
            // Reassigning the same editor would detach and reattach handlers needlessly.
            if (ReferenceEquals(_editor, value))
            {
                return;
            }
            // Detach before swapping so the old editor stops triggering repaints on this element.
            Detach();
            _editor = value;
            Attach();
            Repaint();
        }
    }

    // True where the text changed, one entry per line of the matching text.
    public IReadOnlyList<bool> LineStates
    {
        get => _lineStates;
        set
        {
            // A null list is treated as no marked lines.
            _lineStates = value ?? [];
            Repaint();
        }
    }

    public ChangePalette Palette
    {
        get => _palette;
        set
        {
            ArgumentNullException.ThrowIfNull(value);
            _palette = value;
            InvalidateVisual();
        }
    }

    // Where each marked row actually painted this pass, in element-local pixels. Rows outside
    // the element's bounds are clipped away, so this does not include them. Exposed so tests
    // can assert the rendered geometry.
    internal IReadOnlyList<Rect> PaintedLines { get; private set; } = [];

    protected override void OnRender(DrawingContext drawingContext)
    {
        ArgumentNullException.ThrowIfNull(drawingContext);
        var painted = new List<Rect>();
        // Replaced on every pass, so a pass that paints nothing leaves it empty rather than
        // holding stale rectangles.
        PaintedLines = painted;
        if (_editor is null || _lineStates.Count == 0)
        {
            return;
        }
        Brush fill = Solid(_palette.Edited);
        // Darkens the edit colour for light fills and brightens it for dark ones, so the left
        // marker stands out from the row fill.
        Brush marker = Solid(_palette.Edited.Scaled(_palette.Edited.IsLight ? 0.45 : 1.9));
        var bounds = new Rect(0, 0, ActualWidth, ActualHeight);
        foreach (Rect line in DecidedLines())
        {
            // The row spans the full element width; only its vertical position and height come
            // from the editor.
            Rect visible = Rect.Intersect(new Rect(0, line.Y, ActualWidth, line.Height), bounds);
            if (visible.IsEmpty || visible.Height <= 0)
            {
                continue;
            }
            drawingContext.DrawRectangle(fill, pen: null, visible);
            drawingContext.DrawRectangle(marker, pen: null, new Rect(0, visible.Y,
                Math.Min(MarkerWidth, visible.Width), visible.Height));
            painted.Add(visible);
        }
    }

    // Each line's rectangle in the pane's own coordinates, taken from its first character so the
    // mark is exactly as tall as the text rather than a guessed line height.
    private IEnumerable<Rect> DecidedLines()
    {
        TextBox? editor = _editor;
        if (editor is null)
        {
            yield break;
        }
        string text = editor.Text;
        int start = 0;
        for (int line = 0; line < _lineStates.Count; line++)
        {
            if (_lineStates[line])
            {
                Rect rect = editor.GetRectFromCharacterIndex(start);
                // Rows the TextBox cannot place yet report empty, infinite or zero-height
                // rectangles and are skipped.
                if (!rect.IsEmpty && !double.IsInfinity(rect.Y) && rect.Height > 0)
                {
                    yield return rect;
                }
            }
            // Line starts are found by '\n' alone; when the text runs out of lines, remaining
            // states are ignored.
            int newline = text.IndexOf('\n', start);
            if (newline < 0)
            {
                yield break;
            }
            start = newline + 1;
        }
    }

    private void Attach()
    {
        if (_editor is null)
        {
            return;
        }
        _editor.TextChanged += OnEditorChanged;
        _editor.SizeChanged += OnEditorChanged;
        _editor.AddHandler(ScrollViewer.ScrollChangedEvent, new RoutedEventHandler(OnEditorChanged));
    }

    private void Detach()
    {
        if (_editor is null)
        {
            return;
        }
        _editor.TextChanged -= OnEditorChanged;
        _editor.SizeChanged -= OnEditorChanged;
        // Must pass the same handler method as Attach; delegates compare by target and method, so
        // the removal matches.
        _editor.RemoveHandler(ScrollViewer.ScrollChangedEvent, new RoutedEventHandler(OnEditorChanged));
    }

    private void OnEditorChanged(object? sender, EventArgs e) => Repaint();

    // The TextBox can report geometry before its layout has settled. Re-measuring on the next
    // pass picks up whatever the pane reports by then.
    private void Repaint()
    {
        InvalidateVisual();
        // At most one deferred repaint is queued, however many changes arrive before layout
        // settles.
        if (_repaintQueued)
        {
            return;
        }
        _repaintQueued = true;
        // Loaded priority runs after layout, when the TextBox geometry is final.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, (Action)(() =>
        {
            _repaintQueued = false;
            InvalidateVisual();
        }));
    }

    private static Brush Solid(Rgb colour)
    {
        var brush = new SolidColorBrush(Color.FromRgb(colour.R, colour.G, colour.B));
        // Frozen brushes can be shared and are cheaper to render.
        brush.Freeze();
        return brush;
    }
}
