using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PrineVik.App.Views.Converters;

/// <summary>
/// Maps an absence of a value to <see cref="Visibility.Collapsed"/> and its presence to
/// <see cref="Visibility.Visible"/>. For a string an empty value counts as an absence, and
/// for a number zero does, so a label with no text and a zero count collapse alike.
/// </summary>
public sealed class NullToVisibilityConverter : IValueConverter {
	/// <summary>Converts an absent, empty or zero value to collapsed, a present one to visible.</summary>
	public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
		// Only int counts as a number, so a zero long or double still counts as present and shows
		// as visible; any other non-null object is present too.
		bool present = value switch {
			null => false,
			string text => text.Length != 0,
			int count => count != 0,
			_ => true,
		};
		return present ? Visibility.Visible : Visibility.Collapsed;
	}

	/// <summary>Not supported: a visibility is never converted back to a value.</summary>
	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
		throw new NotSupportedException();
}
