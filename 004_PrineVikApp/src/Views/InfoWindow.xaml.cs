using System.Windows;
using PrineVik.App.Commands;
using PrineVik.App.Controls;
using PrineVik.App.Resources;
using PrineVik.App.Shell;
using PrineVik.App.Themes;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace PrineVik.App.Views;

/// <summary>
/// One common modeless window behind the <c>Help ▸ Keyboard Shortcuts</c>,
/// <c>Help ▸ Legend</c> and <c>Info ▸ About</c> entries. The window is a
/// function of its <see cref="InfoPage"/>: <see cref="Shortcuts"/>,
/// <see cref="Legend"/> and <see cref="About"/> are the factories the
/// command handler calls, and each builds one page from live state — the
/// gestures the commands declare, the build's real version and runtime
/// rather than a constant the release tooling would have to keep in step.
/// </summary>
public partial class InfoWindow : Window
{
    /// <summary>Wires the page into the common layout and theme handling.</summary>
    private InfoWindow(InfoPage page)
    {
        InitializeComponent();
        Title = page.Title;
        DataContext = page;
        // Compact pages keep a fixed 560 width and take their height from the content, so the
        // window cannot be resized to clip or stretch the rows.
        if (page.Compact)
        {
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            Width = 560;
        }

        // Registered only after InitializeComponent, so the theme reaches elements that already
        // exist.
        ThemeManager.Register(this);
    }

    /// <summary>Opens the licence document in the Help browser.</summary>
    private void OnLicence(object sender, RoutedEventArgs e)
    {
        HelpBrowser.ShowDocument("licence.html");
    }

    /// <summary>Shows a page's bindings — the caller's rows and the logo page's fixed pairs.</summary>
    public IReadOnlyList<InfoRow> Page => ((InfoPage)DataContext).Rows;

    /// <summary>
    /// Opens the Keyboard Shortcuts window over the command catalogue:
    /// every gesture every command declares, read back off the command
    /// rather than kept beside the catalogue where the two could drift.
    /// One row per gesture.
    /// </summary>
    public static InfoWindow Shortcuts() => new(ShortcutPage());

    /// <summary>Opens the Legend window over the graph palette.</summary>
    public static InfoWindow Legend() => new(LegendPage());

    /// <summary>
    /// Opens the About logo page over the assembly's own identity — the
    /// version a tester reports in a bug report and the build metadata
    /// named for what it is, the runtime actually loaded and the
    /// publisher and copyright the assembly carries, read in every case
    /// rather than copied.
    /// </summary>
    public static InfoWindow About() => new(AboutPage());

    /// <summary>One row per gesture the command catalogue declares, each under the command it runs.</summary>
    internal static InfoPage ShortcutPage() => new(
        Strings.Info_ShortcutsTitle,
        rows: PrineVikCommands.All
            .SelectMany(command => command.InputGestures.OfType<KeyGesture>()
                .Select(gesture => new InfoRow(Describe(gesture), Caption(command), MergeIcon.None)))
            .OrderBy(row => row.Description, StringComparer.CurrentCulture)
            .ToList());

    /// <summary>One row per graph status the Legend palette defines.</summary>
    internal static InfoPage LegendPage() => new(
        Strings.Info_LegendTitle,
        rows: Enum.GetValues<MergeIcon>()
            .Where(icon => icon != MergeIcon.None)
            .Select(icon => new InfoRow(Term(icon), Meaning(icon), icon))
            .ToList());

    /// <summary>
    /// The logo page of Help ▸ About — the tagline, the licence link,
    /// the runtime it runs on and the trademark notice. The version and
    /// runtime come off the assembly and the runtime rather than a
    /// constant a release would have to keep in step, the publisher and
    /// copyright off the assembly's attributes, and the trademark notice
    /// off the compiled-in string.
    /// </summary>
    internal static InfoPage AboutPage()
    {
        Assembly assembly = typeof(InfoWindow).Assembly;

        // A build may carry metadata after `+` in its informational
        // version. Split it apart here: the version is what the build
        // is, the build number what this particular one is.
        string informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? assembly.GetName().Version?.ToString() ?? string.Empty;
        // An ordinal search for the first '+'. "1.4.2+abc123" gives version "1.4.2" and build
        // "abc123". Without a '+', build stays empty and its row is left out. With neither
        // attribute nor version, the Version row shows an empty value.
        int metadata = informational.IndexOf('+', StringComparison.Ordinal);
        string version = metadata < 0 ? informational : informational[..metadata];
        string build = metadata < 0 ? string.Empty : informational[(metadata + 1)..];
        // Formatted in the current culture because the result is shown to the user.
        string runtime = string.Format(CultureInfo.CurrentCulture,
            Strings.Info_RuntimeFormat, RuntimeInformation.FrameworkDescription, RuntimeInformation.ProcessArchitecture);
        string publisher = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;
        string copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;

        // The version comes first — it is what names the build a bug
        // report is against — and every row this build really did carry.
        List<InfoRow> rows =
        [
            new(Strings.Info_VersionTerm, version, MergeIcon.None),
        ];
        if (build.Length > 0)
        {
            rows.Add(new InfoRow(Strings.Info_BuildTerm, build, MergeIcon.None));
        }
        rows.Add(new InfoRow(Strings.Info_RuntimeTerm, runtime, MergeIcon.None));
        if (publisher.Length > 0)
        {
            rows.Add(new InfoRow(Strings.Info_PublisherTerm, publisher, MergeIcon.None));
        }

        if (copyright.Length > 0)
        {
            rows.Add(new InfoRow(Strings.Info_CopyrightTerm, copyright, MergeIcon.None));
        }

        return new InfoPage(
            Strings.Info_AboutTitle,
            Strings.Info_AboutBody,
            rows,
            Logo: true,
            Links: true,
            Notice: Strings.Info_TrademarkNotice);
    }

    /// <summary>
    /// Spells a gesture the way the platform's menus do — the framework's
    /// own <c>DisplayString</c> when there is one, otherwise the modifiers
    /// followed by the key, with the plus, minus and zero keys given their
    /// printed characters rather than the key names.
    /// </summary>
    private static string Describe(KeyGesture gesture)
    {
        // The gesture's own DisplayString wins whenever it is non-empty. The spelled form is only
        // a fallback.
        if (gesture.DisplayString.Length > 0)
        {
            return gesture.DisplayString;
        }

        List<string> parts = [];
        // Modifiers are always spelled in the order Ctrl, Alt, Shift, whatever order they were
        // declared in.
        if (gesture.Modifiers.HasFlag(ModifierKeys.Control))
        {
            parts.Add("Ctrl");
        }

        if (gesture.Modifiers.HasFlag(ModifierKeys.Alt))
        {
            parts.Add("Alt");
        }

        if (gesture.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            parts.Add("Shift");
        }

        parts.Add(gesture.Key switch
        {
            Key.OemPlus => "+",
            Key.OemMinus => "-",
            Key.D0 => "0",
            _ => gesture.Key.ToString(),
        });
        // Parts are joined with '+', so Ctrl with OemPlus reads "Ctrl++".
        return string.Join("+", parts);
    }

    /// <summary>A command's caption without the menu item's ellipsis.</summary>
    private static string Caption(RoutedUICommand command) =>
        command.Text.Length > 0 ? command.Text.TrimEnd('…') : command.Name;

    /// <summary>Each <see cref="MergeIcon"/>'s name in the graph's own terms.</summary>
    private static string Term(MergeIcon icon) => icon switch
    {
        MergeIcon.New => Strings.Status_New,
        MergeIcon.Modified => Strings.Status_Modified,
        MergeIcon.Deleted => Strings.Status_Deleted,
        MergeIcon.RenamedUnchanged => Strings.Status_RenamedUnchanged,
        MergeIcon.RenamedModified => Strings.Status_RenamedModified,

        // The combined statuses name their two parts; nothing in the
        // catalogue owns the combined wording.
        _ => Spaced(icon.ToString()),
    };

    /// <summary>Lower-cases a PascalCase name's internal capitals, folding the combined statuses back into prose.</summary>
    private static string Spaced(string name)
    {
        // The first capital is kept as is because nothing has been appended yet. "NewRemoved"
        // becomes "New removed".
        StringBuilder spoken = new(name.Length + 2);
        foreach (char letter in name)
        {
            if (char.IsUpper(letter) && spoken.Length > 0)
            {
                spoken.Append(' ').Append(char.ToLowerInvariant(letter));
            }
            else
            {
                spoken.Append(letter);
            }
        }

        return spoken.ToString();
    }

    /// <summary>What each graph status colour, strikethrough and border means.</summary>
    private static string Meaning(MergeIcon icon) => icon switch
    {
        MergeIcon.New => Strings.Legend_New,
        MergeIcon.NewRemoved => Strings.Legend_NewRemoved,
        MergeIcon.Modified => Strings.Legend_Modified,
        MergeIcon.ModifiedRestored => Strings.Legend_ModifiedRestored,
        MergeIcon.Deleted => Strings.Legend_Deleted,
        MergeIcon.DeletedRestored => Strings.Legend_DeletedRestored,
        MergeIcon.Edited => Strings.Legend_Edited,
        MergeIcon.RenamedUnchanged => Strings.Legend_RenamedUnchanged,
        _ => Strings.Legend_RenamedModified,
    };

    /// <summary>Closes the window.</summary>
    private void OnClose(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
