using PrineVik.App.Shell;
using PrineVik.App.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ContextMenu = System.Windows.Controls.ContextMenu;
using PrineVik.App.Themes;

namespace PrineVik.App.Views;

public partial class SelectPbObjectDialog : Window
{
	private readonly SelectPbObjectViewModel _model;

	public SelectPbObjectDialog(SelectPbObjectViewModel model)
	{
		ArgumentNullException.ThrowIfNull(model);
		_model = model;
		InitializeComponent();
		HelpBrowser.BindF1(this, "select-pb-object");
		ThemeManager.Register(this);
		DataContext = model;

		// Every change of the library path reopens it, so the list follows the browse result; the
		// task is not awaited.
		_model.PropertyChanged += (_, e) =>
		{
			if (e.PropertyName == nameof(SelectPbObjectViewModel.ContainerPath))
				_ = _model.OpenAsync();
		};
		// A library given at the start is listed at once.
		if (_model.ContainerPath.Length > 0)
			_ = _model.OpenAsync();
	}

	/// <summary>Gets the model.</summary>
	public SelectPbObjectViewModel Model => _model;

	/// <summary>
	/// Shows the dialog and returns the chosen entry's address, or null when
	/// nothing was chosen.
	/// </summary>
	internal static string? Choose(Window? owner, PrineVik.Core.Settings.PrineVikSettings settings, string? start)
	{
		ArgumentNullException.ThrowIfNull(settings);
		// The model outlives the dialog so the chosen address can be read after it closes.
		SelectPbObjectViewModel model = new(settings, start);
		SelectPbObjectDialog dialog = new(model) { Owner = owner };
		return dialog.ShowDialog() == true ? model.Address : null;
	}

	/// <summary>Called when browse library.</summary>
	private void OnBrowseLibrary(object sender, RoutedEventArgs e)
	{
		OpenFileDialog dialog = new()
		{
			Title = PrineVik.App.Resources.Strings.Library_OpenTitle,
			Filter = PrineVik.App.Resources.Strings.Library_Filter
		};
		// A cancelled browse leaves the current path, and so the list, unchanged.
		if (dialog.WithFavourites(_model.Settings).ShowDialog(this) != true)
			return;
		_model.ContainerPath = dialog.FileName;
	}

	/// <summary>Called when choose.</summary>
	private void OnChoose(object sender, RoutedEventArgs e) => Accept();

	/// <summary>
	/// Choosing a row closes the dialog with it. The row is found by walking up
	/// from the click: a double click on its padding, a block it contains, or
	/// anywhere on a grid row included.
	/// </summary>
	private void OnRowChosen(object sender, MouseButtonEventArgs e)
	{
		if (e.OriginalSource is not DependencyObject source)
			return;
		// The walk stops at the first ListViewItem; clicks outside any row, such as headers or
		// empty space, reach the root and choose nothing.
		for (DependencyObject? node = source; node is not null; node = VisualTreeHelper.GetParent(node))
		{
			if (node is ListViewItem)
			{
				Accept();
				return;
			}
		}
	}

	/// <summary>Called when accept.</summary>
	private void Accept()
	{
		// Setting DialogResult closes the dialog, so it is set only when the model allows
		// accepting.
		if (!_model.CanAccept)
			return;
		DialogResult = true;
	}
}
