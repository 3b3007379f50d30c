/*
 * Shows a text value beside a palette popup of 40 preset swatch buttons, which are built once at
 * construction. The palette button opens and closes the popup. Clicking a swatch writes its hex
 * string into Value, which binds two-way by default, and closes the popup. Value itself is never
 * parsed here, so typed text reaches the binding as entered.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using WpfBrushes = System.Windows.Media.Brushes;

namespace PrineVik.App.Controls;

/// <summary>
/// An editable hex colour with a palette button beside it.
/// </summary>
public partial class ColourField : UserControl
{
    /// <summary>
    /// Five rows of eight: a grey, then seven hues, each row darker than the one above.
    /// </summary>
    private static readonly string[] Presets =
    [
        "#FFFFFF", "#FDEAEA", "#FDF0E3", "#FBF6D9", "#E8F6E4", "#E1F1F6", "#E6E9F7", "#F1E6F5",
        "#E0E0E0", "#F9C9C9", "#F8DCB8", "#F5EBAF", "#C8E8C0", "#BCDDE9", "#C4CBEC", "#DFC5EA",
        "#A0A0A0", "#EE8E8E", "#EEBB77", "#E9DC72", "#8FD483", "#84C2D6", "#909BDC", "#C296DA",
        "#606060", "#C64B4B", "#C67F27", "#B8A21B", "#4C9E3E", "#3F87A0", "#4757AE", "#8B4EAB",
        "#000000", "#7E2A2A", "#7E4E10", "#726309", "#2B5F22", "#245263", "#26326E", "#54276B",
    ];

    public ColourField()
    {
        // The XAML must be loaded first, because BuildPalette adds its buttons to the Swatches
        // panel that the XAML defines.
        InitializeComponent();
        BuildPalette();
    }

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            nameof(Value), typeof(string), typeof(ColourField),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private void BuildPalette()
    {
        foreach (string colour in Presets)
        {
            // Padding and both minimum sizes are zeroed so that each swatch stays exactly 22 by
            // 22.
            Button swatch = new()
            {
                Width = 22,
                Height = 22,
                Margin = new Thickness(2),
                Padding = new Thickness(),
                MinWidth = 0,
                MinHeight = 0,
                Background = Fill(colour),
                Tag = colour,
                ToolTip = colour,
            };
            // A bare Button has no text, so a screen reader would announce nothing at all.
            AutomationProperties.SetName(swatch, colour);
            swatch.Click += OnPreset;
            Swatches.Children.Add(swatch);
        }
    }

    /// <summary>
    /// Reads "#RRGGBB" two hex digits at a time, at offsets 1, 3 and 5, so "#C64B4B" gives red 198,
    /// green 75 and blue 75. Freezing the brush makes it read-only.
    /// </summary>
    private static Brush Fill(string hex)
    {
        SolidColorBrush brush = new(Color.FromRgb(
            Component(hex, 1), Component(hex, 3), Component(hex, 5)));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Throws when the two characters at the offset are not hex digits; only Presets strings reach
    /// this method.
    /// </summary>
    private static byte Component(string hex, int offset) =>
        byte.Parse(hex.AsSpan(offset, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);

    private void OnPick(object sender, RoutedEventArgs e) => Palette.IsOpen = !Palette.IsOpen;

    private void OnPreset(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string colour })
        {
            Value = colour;
        }
        // The popup closes even when the sender carries no colour string.
        Palette.IsOpen = false;
    }
}
