/*
 * Shows a view model in a window that takes its help topic, theme and bindings, and keeps its
 * height and top within the screen work area each time it is initialised or resized. Buttons pass
 * straight to the model: send, stop diagnostics, add or remove libraries, open the portal, a
 * mailto link or help. Paths to add come from the replaceable Pick function; a cancelled picker
 * returns null and nothing is added.
 */
using PrineVik.App.Shell;
using PrineVik.App.Themes;
using PrineVik.App.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PrineVik.App.Views;

public partial class ReportProblemWindow : Window
{
	/// <summary>The window's help topic.</summary>
	public const string HelpTopic = "support";

	/// <summary>Gets the model the window shows.</summary>
	public ReportProblemViewModel Model { get; }

	public ReportProblemWindow(ReportProblemViewModel model)
	{
		// A null model throws before any setup or event wiring runs.
		ArgumentNullException.ThrowIfNull(model);
		Model = model;
		InitializeComponent();
		HelpBrowser.BindF1(this, HelpTopic);
		ThemeManager.Register(this);
		DataContext = model;

		SourceInitialized += (_, _) => FitToScreen();
		SizeChanged += (_, _) => FitToScreen();
		Loaded += (_, _) =>
		{
			if (model.IsAvailable)
				SubjectBox.Focus();
		};
		// The window owns the model: closing it disposes the model, so a model can't be shown
		// again once its window closes.
		Closed += (_, _) => model.Dispose();
	}

	/// <summary>Fits to screen.</summary>
	internal void FitToScreen()
	{
		(double maximum, double top) = LicenceWindow.Fit(LicenceWindow.WorkArea(), Top, ActualHeight);
		// Values are assigned only when they differ, so a resize doesn't set the same height or
		// top again on every pass.
		if (MaxHeight != maximum)
			MaxHeight = maximum;
		// A NaN top leaves the window where it is.
		if (!double.IsNaN(top) && top != Top)
			Top = top;
	}

	private async void OnSend(object sender, RoutedEventArgs e) => await Model.SendAsync();

	private async void OnAddLibrary(object sender, RoutedEventArgs e)
	{
		string? path = Pick(false);
		if (path is not null)
			await Model.AddLibraryAsync(path);
	}

	private async void OnAddFolder(object sender, RoutedEventArgs e)
	{
		string? path = Pick(true);
		if (path is not null)
			await Model.AddLibraryAsync(path);
	}

	private void OnStop(object sender, RoutedEventArgs e) => Model.StopDiagnostics();

	private void OnRemoveLibrary(object sender, RoutedEventArgs e)
	{
		// Only an element whose Tag holds a library entry removes anything; any other sender is
		// ignored.
		if (sender is FrameworkElement { Tag: ReportProblemViewModel.LibraryEntry entry })
			Model.RemoveLibrary(entry);
	}

	/// <summary>Opens the portal page.</summary>
	private void OnPortal(object sender, RoutedEventArgs e) => LicenceWindow.OpenPage(Model.Portal);

	/// <summary>Opens the support address in the mail client.</summary>
	private void OnSupportMail(object sender, RoutedEventArgs e) => LicenceWindow.OpenPage(new Uri("mailto:" + Model.SupportAddress));

	private void OnHelp(object sender, RoutedEventArgs e) => HelpBrowser.Show(HelpTopic);

	/// <summary>
	/// The file and folder pickers, replaceable so tests never open one.
	/// </summary>
	internal static Func<bool, string?> Pick { get; set; } = folder =>
	{
		// True shows a folder picker and false a file picker; either returns null when cancelled.
		if (folder)
		{
			OpenFolderDialog dialog = new() { Title = PrineVik.App.Resources.Strings.Support_AddFolderTitle };
			return dialog.ShowDialog() == true ? dialog.FolderName : null;
		}
		OpenFileDialog file = new()
		{
			Title = PrineVik.App.Resources.Strings.Support_AddLibraryTitle,
			Filter = PrineVik.App.Resources.Strings.Support_LibraryFilter
		};
		return file.ShowDialog() == true ? file.FileName : null;
	};
}
