using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using PrineVik.Core.Theming;

namespace PrineVik.App.Views.Converters;

/// <summary>Converts a <c>#rrggbb</c> theme colour into a frozen solid colour brush.</summary>
public sealed class HexToBrushConverter : IValueConverter {
	/// <summary>A frozen transparent brush, used for an unreadable or unset colour.</summary>
	private static readonly SolidColorBrush Unset = Frozen(Colors.Transparent);

	/// <summary>Converts the colour, or the transparent brush for an unreadable value.</summary>
	public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
		// Only the seven-character #rrggbb form is read; a null, a shorter or longer string or one
		// with a missing hash gives the transparent brush.
		if (value is not string text || text.Length != 7 || text[0] != '#') {
			return Unset;
		}
		// Each hex digit is checked first, so Rgb.Parse only sees input it can read, and an
		// unreadable value never throws out of a binding.
		foreach (char c in text.AsSpan(1)) {
			if (!char.IsAsciiHexDigit(c)) {
				return Unset;
			}
		}
		Rgb rgb = Rgb.Parse(text, default);
		return Frozen(Color.FromRgb(rgb.R, rgb.G, rgb.B));
	}

	/// <summary>
	/// A frozen brush cannot change and can be shared across threads and elements.
	/// </summary>
	private static SolidColorBrush Frozen(Color colour) {
		var brush = new SolidColorBrush(colour);
		brush.Freeze();
		return brush;
	}

	/// <summary>Not supported: a colour is never edited through its brush.</summary>
	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
		throw new NotSupportedException();
}
