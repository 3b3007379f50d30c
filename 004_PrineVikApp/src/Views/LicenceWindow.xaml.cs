using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using PrineVik.App.Shell;
using PrineVik.App.Themes;
using PrineVik.App.ViewModels;
using PrineVik.Licensing;

namespace PrineVik.App.Views;

/// <summary>
/// The licence window — the first thing a trial user sees, a dialog because nothing else is
/// usable until she chooses. It reports the outcomes the model defines without having to
/// know they differ: an activated licence offers checking again and deactivating; a trial
/// can be started; anything unactivated is asked for its key.
/// </summary>
public partial class LicenceWindow : Window
{
    /// <summary>The help topic this window answers — its bare stem in the help folder.</summary>
    public const string HelpTopic = "licence";

    /// <summary>Wires the window to its model.</summary>
    public LicenceWindow(LicenceViewModel model)
    {
        // Checked before anything is built, so a null model never reaches the bindings or the
        // Loaded handler.
        ArgumentNullException.ThrowIfNull(model);
        this.Model = model;
        this.InitializeComponent();

        // The F1 binding goes on before the theme is registered.
        HelpBrowser.BindF1(this, HelpTopic);
        ThemeManager.Register(this);
        this.DataContext = model;
        // Fitted once when the native window exists and again after every size change, as the
        // content grows or shrinks.
        this.SourceInitialized += (_, _) => this.FitToScreen();
        this.SizeChanged += (_, _) => this.FitToScreen();
        this.Loaded += async (_, _) =>
        {
            // Focus goes to one control only, in this order: key box, then terms box, then trial
            // choice.
            if (model.ShowsActivation)
            {
                this.KeyBox.Focus();
            }
            else if (model.ShowsApprovalPrompt)
            {
                this.AcceptTermsBox.Focus();
            }
            else if (model.OffersTrial)
            {
                this.StartTrialChoice.Focus();
            }

            // Runs after focus is placed, so whatever OpenedAsync awaits does not delay the first
            // focus.
            await model.OpenedAsync();
        };
    }

    /// <summary>The decisions this window renders.</summary>
    public LicenceViewModel Model { get; }

    /// <summary>Opens the address in the default browser.</summary>
    internal static Action<Uri> OpenPage { get; set; } = address =>
    {
        try
        {
            // The returned process handle is disposed straight away. If no handler can open the
            // address, the Win32Exception is swallowed and nothing opens.
            Process.Start(new ProcessStartInfo(address.AbsoluteUri) { UseShellExecute = true })?.Dispose();
        }
        catch (Win32Exception)
        {
        }
    };

    /// <summary>The working area of the screen the window will appear on.</summary>
    internal static Func<Rect> WorkArea { get; set; } = () => SystemParameters.WorkArea;

    /// <summary>Presents the trial window over this one and reports whether the user went on.</summary>
    internal static Func<TrialWindow, bool?> ShowTrial { get; set; } = window => window.ShowDialog();

    /// <summary>Keeps the window on the screen it appears on, its scrolling part scrolling.</summary>
    /// <remarks>
    /// The window may grow to the height of the working area; beyond that its content scrolls,
    /// and its top edge is pulled up only as far as its current height needs to fit.
    /// </remarks>
    internal void FitToScreen()
    {
        var (maxHeight, top) = Fit(WorkArea(), this.Top, this.ActualHeight);
        // Only assigns on a real change, because these assignments can resize the window and
        // SizeChanged calls back here.
        if (this.MaxHeight != maxHeight)
        {
            this.MaxHeight = maxHeight;
        }

        // A NaN top means the window has not been placed yet, so it is left where it is.
        if (!double.IsNaN(top) && top != this.Top)
        {
            this.Top = top;
        }
    }

    /// <summary>
    /// The height the window may grow to and the top edge the current height calls for,
    /// against a working area. The maximum is the whole area; the top pulls the window up
    /// only far enough for a window of the height it has just been measured at to fit, pushed
    /// down again only if that is still not enough — so a window that already fits keeps the
    /// position it was shown in, and a window taller than the screen rests against its top edge.
    /// </summary>
    internal static (double MaxHeight, double Top) Fit(Rect area, double top, double height)
    {
        // An unplaced window (NaN top) or an unmeasured one (height 0 or less) gets the full area
        // as its maximum and its top unchanged.
        if (double.IsNaN(top) || height <= 0)
        {
            return (area.Height, top);
        }

        // Example with area Top 0 and Bottom 1040. Top 700 and height 500 gives Top 540. Height
        // 1200 is capped at 1040, giving Top 0. Top 100 and height 500 already fits and stays at
        // 100.
        var show = Math.Min(height, area.Height);
        return (area.Height, Math.Max(area.Top, Math.Min(top, area.Bottom - show)));
    }

    private async void OnActivate(object sender, RoutedEventArgs e)
    {
        await this.Model.ActivateAsync();
    }

    /// <summary>
    /// Lets the model choose the trial and, once it shows the trial, presents a
    /// <see cref="TrialWindow"/> over this one, telling the model when it has closed.
    /// </summary>
    private async void OnChooseTrial(object sender, RoutedEventArgs e)
    {
        // ShowsTrial is read only after the choice completes, because the model decides there
        // whether to switch.
        await this.Model.ChooseTrialAsync();

        // Nothing to present when the model did not switch to the trial.
        if (!this.Model.ShowsTrial)
        {
            return;
        }

        var trial = new TrialWindow(this.Model);
        // WPF throws when Owner is set to a window that has never been shown, so ownership is only
        // set while this one is visible.
        if (this.IsVisible)
        {
            trial.Owner = this;
        }

        ShowTrial(trial);
        // Called however the trial window closed, since its result is ignored.
        this.Model.CloseTrial();
    }

    private async void OnChooseKey(object sender, RoutedEventArgs e)
    {
        // The task is started but not awaited before focusing. The focus therefore follows
        // whatever state the model set before its first await.
        var choice = this.Model.ChooseKeyAsync();
        if (this.Model.ShowsActivation)
        {
            this.KeyBox.Focus();
        }

        await choice;
    }

    private async void OnApprove(object sender, RoutedEventArgs e)
    {
        await this.Model.ApproveAsync();
    }

    /// <summary>To the published purchase page — buying is the check-out site's, not this window's.</summary>
    private void OnBuy(object sender, RoutedEventArgs e)
    {
        OpenPage(this.Model.BuyPage);
    }

    /// <summary>To the terms and privacy notices.</summary>
    private void OnTerms(object sender, RoutedEventArgs e)
    {
        // With no terms loaded, the links do nothing.
        if (this.Model.Terms is { } terms)
        {
            OpenPage(terms.TermsUrl);
        }
    }

    private void OnPrivacy(object sender, RoutedEventArgs e)
    {
        if (this.Model.Terms is { } terms)
        {
            OpenPage(terms.PrivacyUrl);
        }
    }

    /// <summary>No confirmation: deactivating is reversible, and activating afterwards is the whole of the cost.</summary>
    private async void OnDeactivate(object sender, RoutedEventArgs e)
    {
        await this.Model.DeactivateAsync();
    }

    /// <summary>Asks the server again and re-reads what to do.</summary>
    private async void OnCheckNow(object sender, RoutedEventArgs e)
    {
        await this.Model.CheckNowAsync();
    }

    /// <summary>The topic the F1 chord and the button both answer.</summary>
    private void OnHelp(object sender, RoutedEventArgs e)
    {
        HelpBrowser.Show(HelpTopic);
    }
}
