using PrineVik.App.Shell;
using PrineVik.App.ViewModels;
using PrineVik.App.Views;
using PrineVik.Core.Hosting;
using PrineVik.Core.Settings;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;

namespace PrineVik.App;

/// <summary>Start-up: parse the command line, load the settings, open the shell.</summary>
public partial class App : Application
{
    /// <summary>
    /// The command line turned into intent: which comparison to open, and whether
    /// help was asked for. Nothing here touches a window or a document.
    /// </summary>
    internal static StartupArguments ParseStartupArguments(IReadOnlyList<string> arguments, PrineVikSettings settings)
    {
        ArgumentNullException.ThrowIfNull(arguments);
        ArgumentNullException.ThrowIfNull(settings);
        return StartupArguments.Parse(arguments, settings.Folders.CommandFileFolder);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        base.OnStartup(e);

        // An unexpected error is reported and the application carries on. After the
        // third one, further errors are no longer handled here.
        DispatcherUnhandledException += OnUnexpected;
        AlignMenusToTheLeft();

        // Portable settings are read from the raw arguments, because the settings must be loaded
        // before the full parse, which needs their command-file folder.
        var settingsPath = SettingsStore.ResolvePath(StartupArguments.WantsPortableSettings(e.Args));
        var settings = SettingsStore.Load(settingsPath);
        var startup = ParseStartupArguments(e.Args, settings);

        if (startup.ShowHelp)
        {
            StartupReport.Say(StartupArguments.HelpText);
            Shutdown();
            return;
        }

        if (startup.Errors.Count > 0)
        {
            StartupReport.Say(StartupReport.Describe(startup.Errors));
            // Exit code 2 means the command line had errors.
            Shutdown(2);
            return;
        }

        // Only a comparison needs the licence decided up front. The main window
        // shows at once and keeps the licence renewed in the background.
        IAppLicence licence = AssumedLicence.Applies ? new AssumedLicence() : MachineLicence.ForThisMachine();
        if (AsksForAComparison(startup) && !Licensed(licence))
        {
            StartupReport.Say(string.Format(CultureInfo.CurrentCulture, PrineVik.App.Resources.Strings.Licence_StartupRefused,
                new LicenceViewModel(licence, _ => false, null, null).Headline));
            // Exit code 5 means a comparison was asked for but the licence was refused.
            Shutdown(5);
            return;
        }

        // The colours are applied before the main window is built, so it starts with them.
        Themes.ThemeManager.Apply(settings.Colours);
        Controls.StatusIcon.Apply(settings.Colours);

        var window = new MainWindow(new ShellViewModel(settings, licence)) { SettingsPath = settingsPath };
        MainWindow = window;
        window.Show();
        licence.StartRenewing();

        // A licence that is not valid is handled as soon as the window is up. A
        // licence that is valid stays out of the way.
        if (!licence.Status.IsValid && !window.ShowLicence())
        {
            // If the licence prompt is declined, the window stays open but the requested
            // comparison is not opened.
            return;
        }

        window.Open(startup);
        // This is not awaited, so start-up returns while the checks run.
        window.StartupChecksAsync(licence.UpdateCheckDue);
    }

    private int _unexpected;

    private void OnUnexpected(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        var n = ++_unexpected;
        if (n > 3) return;

        // Marking the error handled keeps the dispatcher running. Left unhandled, the application
        // ends.
        e.Handled = true;

        var text = string.Format(CultureInfo.CurrentCulture, PrineVik.App.Resources.Strings.Shell_UnexpectedError, e.Exception.Message);
        var owner = MainWindow;
        // A window that is not loaded yet is not used as the owner of the box.
        if (owner is { IsLoaded: true })
        {
            MessageBox.Show(owner, text, PrineVik.App.Resources.Strings.Shell_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        else
        {
            MessageBox.Show(text, PrineVik.App.Resources.Strings.Shell_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Any one of these counts as a comparison. Help or no job opens the shell without needing a
    /// licence first.
    /// </summary>
    private static bool AsksForAComparison(StartupArguments startup)
        => startup.Sdi || startup.File1 != null || startup.File2 != null || startup.Base != null || startup.SelectionFile != null;

    /// <summary>
    /// A licence that is not valid yet but belongs to a known machine gets one
    /// fresh check, waited for at most five seconds, before a comparison is
    /// refused. A licence without a machine is refused at once.
    /// </summary>
    private static bool Licensed(IAppLicence licence)
    {
        if (licence.Status.IsValid) return true;
        if (licence.Status.Details?.MachineId == null) return false;

        // The check runs on the thread pool, so a synchronous wait on the UI thread cannot
        // deadlock on its context.
        var check = Task.Run(licence.CheckNowAsync);
        // Result is read only after Wait succeeds. A faulted check throws from Wait.
        return check.Wait(TimeSpan.FromSeconds(5)) && check.Result.Status.IsValid;
    }

    /// <summary>
    /// Turn <see cref="SystemParameters.MenuDropAlignment"/> off before any window
    /// reads it, so menus drop left-aligned whatever Windows is set to. Only the
    /// failures the non-public field lookup can raise are caught.
    /// </summary>
    private static void AlignMenusToTheLeft()
    {
        if (!SystemParameters.MenuDropAlignment) return;

        try
        {
            // If the field is missing, the lookup gives null and nothing is set.
            typeof(SystemParameters)
                .GetField("_menuDropAlignment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                ?.SetValue(null, false);
        }
        catch (Exception ex) when (ex is FieldAccessException or System.Reflection.TargetException or System.Security.SecurityException)
        {
            // Best effort: the menus keep the alignment Windows dictates.
        }
    }
}
