/*
 * Defines an attached Geometry property with static accessors; it has no registered default or
 * callback, so any element reads null until a geometry is set.
 */
using System.Windows;
using System.Windows.Media;

namespace PrineVik.App.Controls;

public static class ToolIcon
{
    public static readonly DependencyProperty GeometryProperty = DependencyProperty.RegisterAttached(
        "Geometry", typeof(Geometry), typeof(ToolIcon));

    public static Geometry? GetGeometry(DependencyObject element) =>
        (Geometry?)element.GetValue(GeometryProperty);

    public static void SetGeometry(DependencyObject element, Geometry? value) =>
        element.SetValue(GeometryProperty, value);
}
