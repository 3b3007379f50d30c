using PrineVik.App.Shell;
using PrineVik.App.Themes;
using PrineVik.App.ViewModels;
using System;
using System.Windows;

namespace PrineVik.App.Views;

public partial class SourceControlSetupDialog : Window
{
	/// <summary>The dialog's help topic.</summary>
	public const string HelpTopic = "source-control";

	/// <summary>
	/// The dialog only forwards apply and remove to the model; all setup state and rules live
	/// there.
	/// </summary>
	public SourceControlSetupDialog(SourceControlSetupViewModel model)
	{
		ArgumentNullException.ThrowIfNull(model);
		Model = model;
		InitializeComponent();
		HelpBrowser.BindF1(this, HelpTopic);
		ThemeManager.Register(this);
		DataContext = model;
	}

	/// <summary>Gets the model the dialog edits.</summary>
	public SourceControlSetupViewModel Model { get; }

	/// <summary>Called when apply.</summary>
	private void OnApply(object sender, RoutedEventArgs e) => Model.Apply();

	/// <summary>Called when remove.</summary>
	private void OnRemove(object sender, RoutedEventArgs e) => Model.Remove();

	/// <summary>Called when help.</summary>
	private void OnHelp(object sender, RoutedEventArgs e) => HelpBrowser.Show(HelpTopic);
}
