using System;
using System.Globalization;
using System.Windows.Data;
using PrineVik.App.Controls;
using PrineVik.Core.Diff;

namespace PrineVik.App.Views.Converters;

/// <summary>Maps a line change kind to its merge glyph.</summary>
public sealed class LineKindToIconConverter : IValueConverter {
	/// <summary>Converts a line change kind to its glyph.</summary>
	public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
		value is LineChangeKind kind ? kind switch {
			LineChangeKind.Added => MergeIcon.New,
			LineChangeKind.Deleted => MergeIcon.Deleted,
			LineChangeKind.Modified => MergeIcon.Modified,
			_ => MergeIcon.None,
		} : MergeIcon.None;

	/// <summary>Not supported: the glyph is never converted back to a kind.</summary>
	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
		throw new NotSupportedException();
}
