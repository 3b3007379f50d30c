using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PrineVik.App.Controls;

namespace PrineVik.App.Views.Converters;

/// <summary>
/// The visibility converters the information and verification windows use by <c>x:Static</c>.
/// </summary>
public static class Converters
{
    /// <summary>True shows, false collapses.</summary>
    public static IValueConverter TrueToVis { get; } = new BooleanToVisibilityConverter();

    /// <summary>Collapses what stands for an icon when the icon is <see cref="MergeIcon.None"/>,
    /// and shows it otherwise.</summary>
    public static IValueConverter IsNone { get; } = new IconVisibility(showForNone: false);

    /// <summary>Shows what stands in place of an icon when the icon is <see cref="MergeIcon.None"/>,
    /// and collapses it otherwise.</summary>
    public static IValueConverter NoneToVis { get; } = new IconVisibility(showForNone: true);

    private sealed class IconVisibility(bool showForNone) : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            (value is MergeIcon.None or null) == showForNone ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
