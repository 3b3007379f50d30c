using System.Windows;
using PrineVik.App.Resources;
using PrineVik.App.Shell;
using PrineVik.App.ViewModels;
using PrineVik.App.Themes;
using PrineVik.Licensing;
namespace PrineVik.App.Views;

/// <summary>
/// The trial information window on an unlicensed start. It shows the welcome and the
/// trial terms and privacy notice, and takes the trial sign-up.
/// </summary>
public partial class TrialWindow : Window {
	/// <summary>Builds the window for a view model in the trial panel.</summary>
	public TrialWindow(LicenceViewModel model) {
		// A null model fails here, before the window is built, rather than later in the handlers
		// that read it.
		ArgumentNullException.ThrowIfNull(model);
		Model = model;
		InitializeComponent();
		HelpBrowser.BindF1(this, "licence");
		ThemeManager.Register(this);
		// The data context is set after InitializeComponent, so the bindings in the markup resolve
		// against this view model.
		DataContext = model;
		// Clamp the window to the work area on show and on any resize, since it is
		// content-sized and can outgrow a small screen.
		SourceInitialized += (_, _) => FitToScreen();
		SizeChanged += (_, _) => FitToScreen();
		Loaded += (_, _) => EmailBox.Focus();
	}

	/// <summary>The trial view model.</summary>
	public LicenceViewModel Model { get; }

	/// <summary>
	/// Keeps the window on screen: its height is capped at the current monitor's work area
	/// and it is moved up so that it still fits. The work-area rule lives in
	/// <see cref="LicenceWindow.Fit"/>.
	/// </summary>
	internal void FitToScreen() {
		(double maxHeight, double top) = LicenceWindow.Fit(LicenceWindow.WorkArea(), Top, ActualHeight);
		// Writing only on a change matters because setting MaxHeight can resize the window, and
		// that raises SizeChanged and calls this again.
		if (MaxHeight != maxHeight) {
			MaxHeight = maxHeight;
		}
		// Fit gives NaN when the window need not move, and Top stays as it is.
		if (!double.IsNaN(top) && top != Top) {
			Top = top;
		}
	}

	private async void OnStartTrial(object sender, RoutedEventArgs e) {
		// The window stays open while the trial is still shown, so a failed start leaves the
		// entered details in place.
		await Model.StartTrialAsync();
		if (!Model.ShowsTrial) {
			// The trial started (or there is nothing to show), so the window is not needed.
			Close();
		}
	}

	private void OnTerms(object sender, RoutedEventArgs e) {
		// Terms can be null, and then the link does nothing.
		LicenceTerms? terms = Model.Terms;
		if (terms is not null) {
			LicenceWindow.OpenPage(terms.TermsUrl);
		}
	}

	private void OnPrivacy(object sender, RoutedEventArgs e) {
		LicenceTerms? terms = Model.Terms;
		if (terms is not null) {
			LicenceWindow.OpenPage(terms.PrivacyUrl);
		}
	}

	private void OnHelp(object sender, RoutedEventArgs e) => HelpBrowser.Show("licence");
}
