using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PrineVik.App.Controls;

/// <summary>
/// A <see cref="ToolBar"/> that trims its labels down to fit before handing items to its overflow tray.
/// </summary>
public sealed class CommandBar : ToolBar
{
    /// <summary>
    /// Marks items that drop their label at the middle level, before the rest do.
    /// </summary>
    public static readonly DependencyProperty YieldsLabelFirstProperty =
        DependencyProperty.RegisterAttached(
            "YieldsLabelFirst", typeof(bool), typeof(CommandBar), new FrameworkPropertyMetadata(false));

    public static readonly DependencyProperty ShowsLabelProperty =
        DependencyProperty.RegisterAttached(
            "ShowsLabel", typeof(bool), typeof(CommandBar), new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty InOverflowProperty =
        DependencyProperty.RegisterAttached(
            "InOverflow", typeof(bool), typeof(CommandBar), new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Private: marks separators collapsed by Fit so a later pass can tell them from ones hidden
    /// elsewhere.
    /// </summary>
    private static readonly DependencyProperty HiddenProperty =
        DependencyProperty.RegisterAttached(
            "Hidden", typeof(bool), typeof(CommandBar), new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Per-item cache of [label width, glyph width]; NaN means not yet measured.
    /// </summary>
    private static readonly DependencyProperty WidthsProperty =
        DependencyProperty.RegisterAttached("Widths", typeof(double[]), typeof(CommandBar));

    /// <summary>
    /// Absorbs rounding in summed widths so an exact fit does not count as overflowing.
    /// </summary>
    private const double Tolerance = 0.01;

    private FrameworkElement? _chevron;
    private FrameworkElement? _panel;

    public static bool GetYieldsLabelFirst(DependencyObject element) =>
        (bool)element.GetValue(YieldsLabelFirstProperty);

    public static void SetYieldsLabelFirst(DependencyObject element, bool value) =>
        element.SetValue(YieldsLabelFirstProperty, value);

    public static bool GetShowsLabel(DependencyObject element) =>
        (bool)element.GetValue(ShowsLabelProperty);

    public static void SetShowsLabel(DependencyObject element, bool value) =>
        element.SetValue(ShowsLabelProperty, value);

    public static bool GetInOverflow(DependencyObject element) =>
        (bool)element.GetValue(InOverflowProperty);

    public static void SetInOverflow(DependencyObject element, bool value) =>
        element.SetValue(InOverflowProperty, value);

    /// <summary>The label level the bar last settled on.</summary>
    public CommandBarLabels Labels { get; private set; }

    internal Popup? OverflowPopup { get; private set; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _chevron = GetTemplateChild("OverflowButton") as FrameworkElement;
        _panel = GetTemplateChild("PART_ToolBarPanel") as FrameworkElement;
        OverflowPopup = GetTemplateChild("OverflowPopup") as Popup;
        if (OverflowPopup is not null)
        {
            // Custom placement so PlaceOverflow can keep the tray inside the window.
            OverflowPopup.Placement = PlacementMode.Custom;
            OverflowPopup.CustomPopupPlacementCallback = PlaceOverflow;
        }
    }

    /// <summary>
    /// Opens the overflow tray for <paramref name="item"/> when it has been pushed there, and reports
    /// whether it is now on the bar or in an open tray.
    /// </summary>
    public bool Reveal(UIElement item)
    {
        ArgumentNullException.ThrowIfNull(item);
        if (!GetIsOverflowItem(item))
        {
            return true;
        }
        // Setting it may not take effect, so the actual state is read back.
        IsOverflowOpen = true;
        return IsOverflowOpen;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        // ToolBar measures with infinite width, so Fit deliberately ignores it and never loses a
        // label as it measures.
        if (!double.IsInfinity(constraint.Width))
        {
            // The bar's own padding is not room for items; a negative result clamps to zero.
            Fit(Math.Max(0, constraint.Width - Padding.Left - Padding.Right));
        }

        Size result = base.MeasureOverride(constraint);

        // A row in the panel whose label Fit toggled is left with a stale measure; the chain from the
        // panel up to the bar is invalidated and measured again so the panel sees the new ShowsLabel values.
        bool stale = _panel is not null
            && Items.OfType<UIElement>().Any(
                item => !item.IsMeasureValid && VisualTreeHelper.GetParent(item) == _panel);
        if (stale)
        {
            // Walks up from the panel and stops at the bar itself, which is already being
            // measured.
            for (DependencyObject? current = _panel;
                 current is UIElement parent && !ReferenceEquals(current, this);
                 current = VisualTreeHelper.GetParent(current))
            {
                parent.InvalidateMeasure();
            }
            // Second pass so the result reflects the rows' new sizes.
            result = base.MeasureOverride(constraint);
        }

        return result;
    }

    /// <summary>
    /// Right-aligns the tray with its target, then keeps it inside the window's content: it yields
    /// first at the right edge and then at the left.
    /// </summary>
    internal CustomPopupPlacement[] PlaceOverflow(Size popupSize, Size targetSize, Point offset)
    {
        // Tray's right edge lines up with the target's right edge, directly below it.
        double x = targetSize.Width - popupSize.Width;
        double y = targetSize.Height;

        if (_chevron is { ActualWidth: > 0 }
            && Window.GetWindow(this)?.Content is Visual root
            && root.IsAncestorOf(_chevron))
        {
            // Scale from the chevron's own frame to the target's.
            double toPixels = targetSize.Width / _chevron.ActualWidth;
            Point origin = ((Visual)_chevron).TransformToAncestor(root).Transform(default);
            // Chevron's left edge in the same units as x.
            double chevronRight = origin.X * toPixels;

            // Content that has not been measured yet gives no right edge to keep to.
            double? boundary = root is FrameworkElement { ActualWidth: > 0 } wide
                ? wide.ActualWidth * toPixels : null;
            if (boundary is { } right && chevronRight + x + popupSize.Width > right)
            {
                // Moves the tray left so it ends at the content's right edge.
                x = right - chevronRight - popupSize.Width;
            }

            // The tray keeps its own width, so where the window is too narrow it yields its right
            // edge rather than running off the left.
            double onScreen = chevronRight + x;
            // Checked after the right-edge shift, so the left edge wins when the tray is wider
            // than the window.
            if (onScreen < 0)
            {
                x = -chevronRight;
            }
        }

        return [new CustomPopupPlacement(new Point(x, y), PopupPrimaryAxis.None)];
    }

    /// <summary>
    /// Settles to the richest label level whose items still fit: every label, then only the labels of
    /// items that do not yield theirs first, then glyphs only. At the last level items are shed from the
    /// end into the tray until the rest fit beside the chevron.
    /// </summary>
    private void Fit(double room)
    {
        FrameworkElement[] items = Items.OfType<FrameworkElement>().ToArray();
        if (items.Length == 0)
        {
            // Still applied so the level and chevron state are reset when all items are removed.
            Apply(items, CommandBarLabels.All, [], []);
            return;
        }

        foreach (CommandBarLabels level in new[] { CommandBarLabels.All, CommandBarLabels.AllButNavigation })
        {
            // First level whose total width fits wins; nothing goes to the tray at these levels.
            if (items.Sum(item => RowWidth(item, Iconic(item, level))) <= room + Tolerance)
            {
                Apply(items, level, new bool[items.Length], new bool[items.Length]);
                return;
            }
        }

        // Every row glyph-only; what still does not fit goes to the tray, leaving room for the chevron.
        double[] glyphOnly = items.Select(item => RowWidth(item, Iconic(item, CommandBarLabels.None))).ToArray();
        bool[] overflow = new bool[items.Length];
        double total = glyphOnly.Sum();
        if (total > room + Tolerance)
        {
            // Shedding needs room for the chevron, e.g. room 300 and chevron 28 keep items until
            // they total at most 272.
            double start = room - ChevronWidth();
            // Sheds from the end. It may shed everything if even the first item does not fit.
            for (int i = items.Length - 1; i >= 0 && total > start + Tolerance; i--)
            {
                overflow[i] = true;
                total -= glyphOnly[i];
            }
        }

        // Separators left dangling by shedding are collapsed, not moved to the tray.
        Apply(items, CommandBarLabels.None, overflow, Dangling(items, overflow));
    }

    /// <summary>
    /// Separators left last among the kept items, or straight before another kept separator, once the
    /// tail has been shed.
    /// </summary>
    private static bool[] Dangling(FrameworkElement[] items, bool[] overflow)
    {
        bool[] dangling = new bool[items.Length];
        int[] kept = Enumerable.Range(0, items.Length).Where(i => !overflow[i]).ToArray();
        for (int k = 0; k < kept.Length; k++)
        {
            if (items[kept[k]] is Separator
                && (k == kept.Length - 1 || items[kept[k + 1]] is Separator))
            {
                dangling[kept[k]] = true;
            }
        }
        return dangling;
    }

    private void Apply(FrameworkElement[] items, CommandBarLabels level, bool[] overflow, bool[] hidden)
    {
        Labels = level;

        if (_chevron is not null)
        {
            // The chevron only shows when something is in the tray.
            Visibility visibility = overflow.Any(over => over) ? Visibility.Visible : Visibility.Collapsed;
            if (_chevron.Visibility != visibility)
            {
                _chevron.Visibility = visibility;
            }
        }

        for (int i = 0; i < items.Length; i++)
        {
            FrameworkElement item = items[i];
            // Hidden separators are also treated as overflow so the panel drops them.
            bool shed = overflow[i] || hidden[i];

            // Non-short-circuit | so both properties are always set.
            bool flipped = Set(item, ShowsLabelProperty, shed || !Iconic(item, level))
                         | Set(item, InOverflowProperty, shed);

            if (flipped)
            {
                // A container's desired size is cached from its last measure, and the panel skips
                // re-measuring one that looks valid.
                Invalidate(item);
            }

            // Set after the flip test, so changing Hidden alone does not trigger an invalidate.
            Set(item, HiddenProperty, hidden[i]);
            OverflowMode mode = shed ? OverflowMode.Always : OverflowMode.Never;
            if (GetOverflowMode(item) != mode)
            {
                SetOverflowMode(item, mode);
            }

            // Hidden rows are collapsed; a separator collapsed earlier is shown again once it is kept.
            if (hidden[i])
            {
                // SetCurrentValue keeps any binding or style on Visibility in place.
                item.SetCurrentValue(VisibilityProperty, Visibility.Collapsed);
            }
            else if (item is Separator && item.Visibility == Visibility.Collapsed)
            {
                // Only separators are restored, since only separators are ever collapsed here.
                item.SetCurrentValue(VisibilityProperty, Visibility.Visible);
            }
        }
    }

    /// <returns>Whether the value changed.</returns>
    private static bool Set(DependencyObject item, DependencyProperty property, bool value)
    {
        // Skipping an unchanged value avoids a needless property change and re-layout.
        if ((bool)item.GetValue(property) == value)
        {
            return false;
        }
        item.SetValue(property, value);
        return true;
    }

    /// <summary>
    /// Only buttons that have a ToolIcon geometry can drop their label; anything else keeps it at
    /// every level.
    /// </summary>
    private static bool Iconic(FrameworkElement item, CommandBarLabels level) =>
        item is ButtonBase && ToolIcon.GetGeometry(item) is not null && level switch
        {
            CommandBarLabels.AllButNavigation => GetYieldsLabelFirst(item),
            CommandBarLabels.None => true,
            _ => false,
        };

    /// <summary>
    /// The width of a row in the given form, measured and cached per form on the row itself.
    /// </summary>
    private static double RowWidth(FrameworkElement item, bool iconic)
    {
        // [label, icon], indexed by bool.
        double[] widths = (double[]?)item.GetValue(WidthsProperty) ?? [double.NaN, double.NaN];

        // The row as laid out is already in this form, so it is measured as it stands.
        bool live = !GetInOverflow(item) && !(bool)item.GetValue(HiddenProperty)
            && GetShowsLabel(item) == !iconic;

        if (live || double.IsNaN(widths[iconic ? 1 : 0]))
        {
            double width;
            if (live)
            {
                width = Measured(item);
            }
            else
            {
                // Measured at the form in question, then put back.
                bool showsLabel = GetShowsLabel(item);
                bool inOverflow = GetInOverflow(item);
                bool hidden = (bool)item.GetValue(HiddenProperty);
                Visibility visibility = item.Visibility;
                // SetValue here, restored below, so the row's real state is unchanged afterwards.
                item.SetValue(ShowsLabelProperty, !iconic);
                item.SetValue(InOverflowProperty, false);
                if (hidden)
                {
                    // A collapsed row measures as zero, so it is shown just for the measurement.
                    item.SetCurrentValue(VisibilityProperty, Visibility.Visible);
                }
                width = Measured(item);
                item.SetValue(ShowsLabelProperty, showsLabel);
                item.SetValue(InOverflowProperty, inOverflow);
                if (hidden)
                {
                    item.SetCurrentValue(VisibilityProperty, visibility);
                }
                // The restore leaves the row's measure stale at the probed form, so it is
                // invalidated again.
                Invalidate(item);
            }

            // A measure that did not settle keeps an earlier width, and only stands in when there is none.
            if (!double.IsNaN(width) || double.IsNaN(widths[iconic ? 1 : 0]))
            {
                // With no earlier width, the last desired size stands in for an unsettled measure.
                widths[iconic ? 1 : 0] = double.IsNaN(width) ? item.DesiredSize.Width : width;
                // The same array is written back, so the cache survives for the next pass.
                item.SetValue(WidthsProperty, widths);
            }
        }
        return widths[iconic ? 1 : 0];
    }

    /// <summary>
    /// Desired width under unconstrained measurement, <see cref="double.NaN"/> where that did not
    /// settle, and zero for a collapsed row.
    /// </summary>
    private static double Measured(FrameworkElement item)
    {
        // Collapsed rows take no space, so no measure is needed.
        if (item.Visibility == Visibility.Collapsed)
        {
            return 0;
        }
        // Children are invalidated as well, since a toggled label changes the size inside the row.
        Invalidate(item);
        item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        // A measure can stay invalid, for instance when the row is not connected to a layout yet.
        return item.IsMeasureValid ? item.DesiredSize.Width : double.NaN;
    }

    /// <summary>
    /// Invalidates the measure of the element and of everything below it, so a toggled label is not
    /// answered from a cached desired size.
    /// </summary>
    private static void Invalidate(DependencyObject element)
    {
        if (element is UIElement item)
        {
            item.InvalidateMeasure();
        }
        for (int i = 0, n = VisualTreeHelper.GetChildrenCount(element); i < n; i++)
        {
            Invalidate(VisualTreeHelper.GetChild(element, i));
        }
    }

    /// <summary>
    /// The operator applies the margins only to the chevron's own width, and with no chevron the
    /// result is zero.
    /// </summary>
    private double ChevronWidth() =>
        _chevron is null ? 0 : (double.IsNaN(_chevron.Width) ? _chevron.MinWidth : _chevron.Width)
            + _chevron.Margin.Left + _chevron.Margin.Right;
}
