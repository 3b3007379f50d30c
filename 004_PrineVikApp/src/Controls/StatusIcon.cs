/*
 * Maps change and merge states to a MergeIcon and shows it as a bundled glyph plus three brushes,
 * all exposed as read-only dependency properties. A single Badge of disc, edge and ink brushes
 * exists per enum value; it is created lazily and shared by every instance. Apply repaints those
 * shared brushes in place, so existing icons change colour without their properties being
 * reassigned. Ink starts from a per-state tone and is pushed toward black or white until it
 * contrasts enough with the fill.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrineVik.Core.Compare;
using PrineVik.Core.Merge;
using PrineVik.Core.Settings;
using PrineVik.Core.Theming;

namespace PrineVik.App.Controls;

// A status badge: disc, edge and ink tracking the status palette, and a bundled glyph naming the status.
public sealed class StatusIcon : Control
{
    // Alphas for the disc and ink of dimmed badges.
    private const byte DimmedFill = 60;
    private const byte DimmedInk = 150;
    /// <summary>
    /// The ratio Rgb.Contrast must reach between ink and disc before Legible stops adjusting.
    /// </summary>
    private const double MinimumContrast = 4.5;

    /// <summary>
    /// Loaded on first use, this dictionary supplies both the control style and one geometry per
    /// icon key.
    /// </summary>
    private static readonly Lazy<ResourceDictionary> Shapes = new(() =>
        new ResourceDictionary { Source = AppResources.For("Resources/StatusIcons.xaml") });

    /// <summary>
    /// Built on first access and never replaced; Apply and Paint only mutate the brushes inside it.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<MergeIcon, Badge>> Badges = new(Build);

    private static readonly DependencyPropertyKey GlyphKey = DependencyProperty.RegisterReadOnly(
        nameof(Glyph), typeof(Geometry), typeof(StatusIcon), new PropertyMetadata());

    private static readonly DependencyPropertyKey DiscKey = DependencyProperty.RegisterReadOnly(
        nameof(Disc), typeof(Brush), typeof(StatusIcon), new PropertyMetadata());

    private static readonly DependencyPropertyKey EdgeKey = DependencyProperty.RegisterReadOnly(
        nameof(Edge), typeof(Brush), typeof(StatusIcon), new PropertyMetadata());

    private static readonly DependencyPropertyKey InkKey = DependencyProperty.RegisterReadOnly(
        nameof(Ink), typeof(Brush), typeof(StatusIcon), new PropertyMetadata());

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(MergeIcon), typeof(StatusIcon),
        new FrameworkPropertyMetadata(MergeIcon.None, OnIconChanged));

    public static readonly DependencyProperty GlyphProperty = GlyphKey.DependencyProperty;
    public static readonly DependencyProperty DiscProperty = DiscKey.DependencyProperty;
    public static readonly DependencyProperty EdgeProperty = EdgeKey.DependencyProperty;
    public static readonly DependencyProperty InkProperty = InkKey.DependencyProperty;

    public StatusIcon()
    {
        // A locally set Style from the bundled dictionary takes precedence over any implicit
        // style.
        Style = (Style)Shapes.Value[typeof(StatusIcon)];
        // The change callback does not fire for the default value, so the read-only properties are
        // filled here for None.
        Show(MergeIcon.None);
    }

    public MergeIcon Icon { get => (MergeIcon)GetValue(IconProperty); set => SetValue(IconProperty, value); }

    public Geometry? Glyph => (Geometry?)GetValue(GlyphProperty);
    public Brush? Disc => (Brush?)GetValue(DiscProperty);
    public Brush? Edge => (Brush?)GetValue(EdgeProperty);
    public Brush? Ink => (Brush?)GetValue(InkProperty);

    /// <summary>
    /// Any unlisted status maps to None, which paints fully transparent.
    /// </summary>
    public static MergeIcon ForStatus(ChangeStatus status) => status switch
    {
        ChangeStatus.New => MergeIcon.New,
        ChangeStatus.Deleted => MergeIcon.Deleted,
        ChangeStatus.Modified => MergeIcon.Modified,
        ChangeStatus.RenamedUnchanged => MergeIcon.RenamedUnchanged,
        ChangeStatus.RenamedModified => MergeIcon.RenamedModified,
        _ => MergeIcon.None,
    };

    public static MergeIcon ForMerge(MergeState state) => state switch
    {
        MergeState.New => MergeIcon.New,
        MergeState.NewRemoved => MergeIcon.NewRemoved,
        MergeState.Modified => MergeIcon.Modified,
        MergeState.ModifiedRestored => MergeIcon.ModifiedRestored,
        MergeState.Deleted => MergeIcon.Deleted,
        MergeState.DeletedRestored => MergeIcon.DeletedRestored,
        MergeState.Edited => MergeIcon.Edited,
        _ => MergeIcon.None,
    };

    internal static Geometry Shape(MergeIcon icon) => (Geometry)Shapes.Value[Key(icon)];

    /// <summary>
    /// Produces keys such as StatusIcon.Deleted, which must match the keys in the bundled
    /// dictionary.
    /// </summary>
    internal static string Key(MergeIcon icon) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture, $"StatusIcon.{icon}");

    internal static (Rgb Fill, Rgb Ink) Colours(MergeIcon icon, ChangePalette palette)
    {
        ArgumentNullException.ThrowIfNull(palette);
        Rgb fill = Fill(icon, palette);
        // Contrast is judged against the opaque fill, before Paint applies any dimming alpha.
        return (fill, Legible(Preferred(icon), fill));
    }

    // Disc for the edited state and any other unlisted icon.
    private static readonly Rgb EditedFill = new(220, 230, 245);

    // Restored and removed overlays share the fill of their base state.
    private static Rgb Fill(MergeIcon icon, ChangePalette palette) => icon switch
    {
        MergeIcon.New or MergeIcon.NewRemoved => palette.New,
        MergeIcon.Deleted or MergeIcon.DeletedRestored => palette.Deleted,
        MergeIcon.Modified or MergeIcon.ModifiedRestored => palette.Modified,
        MergeIcon.RenamedUnchanged => palette.Excluded,
        MergeIcon.RenamedModified => Mix(palette.Excluded, palette.Modified, 0.5),
        _ => EditedFill,
    };

    // The ink tone each state prefers before contrast adjustment.
    private static Rgb Preferred(MergeIcon icon) => icon switch
    {
        MergeIcon.New or MergeIcon.NewRemoved => new Rgb(31, 122, 31),
        MergeIcon.Deleted or MergeIcon.DeletedRestored => new Rgb(163, 29, 29),
        MergeIcon.Modified or MergeIcon.ModifiedRestored => new Rgb(154, 107, 0),
        MergeIcon.RenamedUnchanged => new Rgb(68, 68, 138),
        MergeIcon.RenamedModified => new Rgb(107, 42, 138),
        _ => new Rgb(31, 78, 154),
    };

    // Ink toward black (light discs) or white (dark discs) until it reads against its disc.
    private static Rgb Legible(Rgb ink, Rgb fill)
    {
        Rgb extreme = fill.IsLight ? new Rgb(0, 0, 0) : new Rgb(255, 255, 255);
        Rgb chosen = ink;
        // Each step moves a further 5% from the preferred tone toward the extreme, for at most 20
        // steps, so step 20 is pure black or white. If even that fails to reach 4.5, the last mix
        // is returned.
        for (int step = 1; step <= 20 && Rgb.Contrast(chosen, fill) < MinimumContrast; step++)
        {
            chosen = Mix(ink, extreme, step * 0.05);
        }
        return chosen;
    }

    /// <summary>
    /// Per-channel linear blend, rounded; mixing black and white at 0.5 gives 128 on each channel.
    /// </summary>
    private static Rgb Mix(Rgb from, Rgb to, double amount) => new(
        (byte)Math.Round(from.R + (to.R - from.R) * amount),
        (byte)Math.Round(from.G + (to.G - from.G) * amount),
        (byte)Math.Round(from.B + (to.B - from.B) * amount));

    private static void OnIconChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) =>
        ((StatusIcon)source).Show((MergeIcon)e.NewValue);

    private void Show(MergeIcon icon)
    {
        // Badges has an entry for every defined MergeIcon, but a value outside the enum throws
        // KeyNotFoundException here.
        Badge badge = Badges.Value[icon];
        SetValue(GlyphKey, Shape(icon));
        // The shared brush objects are assigned rather than copied, so later Paint calls recolour
        // this instance too.
        SetValue(DiscKey, badge.Disc);
        SetValue(EdgeKey, badge.Edge);
        SetValue(InkKey, badge.Ink);
    }

    private sealed record Badge(SolidColorBrush Disc, SolidColorBrush Edge, SolidColorBrush Ink);

    private static IReadOnlyDictionary<MergeIcon, Badge> Build()
    {
        var badges = new Dictionary<MergeIcon, Badge>();
        foreach (MergeIcon icon in Enum.GetValues<MergeIcon>())
        {
            // Brushes are left unfrozen so that Paint can change their Color later.
            badges[icon] = new Badge(new(), new(), new());
        }
        // Default settings supply the initial colours until Apply is called.
        Paint(badges, new ChangePalette(new ColourSettings()));
        return badges;
    }

    /// <summary>
    /// Recolours every badge in place. The brushes are unfrozen, so this has to run on the thread
    /// that created them.
    /// </summary>
    public static void Apply(ColourSettings colours)
    {
        ArgumentNullException.ThrowIfNull(colours);
        // The syntax theme is forced to Light so badge colours depend only on the status palette.
        Paint(Badges.Value, new ChangePalette(colours with { SyntaxTheme = SyntaxTheme.Light }));
    }

    private static void Paint(
        IReadOnlyDictionary<MergeIcon, Badge> badges, ChangePalette palette)
    {
        foreach ((MergeIcon icon, Badge badge) in badges)
        {
            // None stays transparent on all three brushes, whatever the palette says.
            if (icon == MergeIcon.None)
            {
                badge.Disc.Color = Colors.Transparent;
                badge.Edge.Color = Colors.Transparent;
                badge.Ink.Color = Colors.Transparent;
                continue;
            }
            (Rgb fill, Rgb ink) = Colours(icon, palette);
            bool dimmed = IsStruck(icon);
            // Dimmed icons use alpha 60 on the disc and 150 on the ink, while the edge stays
            // opaque.
            badge.Disc.Color = Color.FromArgb(dimmed ? DimmedFill : byte.MaxValue, fill.R, fill.G, fill.B);
            badge.Edge.Color = Color.FromRgb(ink.R, ink.G, ink.B);
            badge.Ink.Color = Color.FromArgb(dimmed ? DimmedInk : byte.MaxValue, ink.R, ink.G, ink.B);
        }
    }

    // Removed and restored overlays are drawn dimmed; everything else is literal.
    private static bool IsStruck(MergeIcon icon) => icon is
        MergeIcon.NewRemoved or MergeIcon.ModifiedRestored or MergeIcon.DeletedRestored;
}
