using System;
using System.Globalization;
using System.Windows.Data;
using PrineVik.App.Controls;
using PrineVik.Core.Compare;

namespace PrineVik.App.Views.Converters;

/// <summary>Maps a change status to its merge glyph.</summary>
public sealed class StatusToIconConverter : IValueConverter {
	/// <summary>Converts a change status to its glyph.</summary>
	public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
		value is ChangeStatus status ? status switch {
			ChangeStatus.New => MergeIcon.New,
			ChangeStatus.Modified => MergeIcon.Modified,
			ChangeStatus.Deleted => MergeIcon.Deleted,
			ChangeStatus.RenamedUnchanged => MergeIcon.RenamedUnchanged,
			ChangeStatus.RenamedModified => MergeIcon.RenamedModified,
			_ => MergeIcon.None,
		} : MergeIcon.None;

	/// <summary>Not supported: the glyph is never converted back to a status.</summary>
	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
		throw new NotSupportedException();
}
