using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace PrineVik.App.Shell;

/// <summary>
///     Opens the HTML manual (SPEC-013).
///     The browser the user already has is the right viewer; one page per
///     topic gives it F1 context help and Back/Forward for free.
/// </summary>
public static class HelpBrowser
{
    /// <summary>The entry page — the one the status bar's ? opens.</summary>
    private const string Index = "index.html";

    /// <summary>The CLI's own help, one topic inside the one manual.</summary>
    public const string CliReference = "cli/README.html";

    /// <summary>The release notes — SPEC-018's help menu.</summary>
    public const string ReleaseNotes = "release-notes.html";

    /// <summary>The licence text itself.</summary>
    public const string Licence = "licence.html";

    /// <summary>
    ///     The manual folder, or null in a tree that doesn't ship one.
    /// </summary>
    public static string? Folder => Root.Value;

    /// <summary>
    ///     True when the manual was found — gates the control.
    /// </summary>
    public static bool IsAvailable => Root.Value is not null;

    /// <summary>
    ///     Opens the page for <paramref name="topic"/> — a file name without ".html"
    ///     (`"diff-artifacts"` → diff-artifacts.html) — or the contents page when null
    ///     or unknown: a topic that isn't there is not an error dialog in front of the
    ///     window, it is the contents page. False when the manual isn't on this
    ///     machine — and ONLY then: a topic that isn't there is still True, because
    ///     the contents page opened.
    /// </summary>
    public static bool Show(string? topic = null)
    {
        string? root = Root.Value;
        if (root is null) return false;
        // A topic already ending in ".html" in any case is kept as is; "Intro.HTML" stays
        // "Intro.HTML".
        string page = topic is { Length: > 0 }
            ? topic.EndsWith(".html", StringComparison.OrdinalIgnoreCase) ? topic : topic + ".html"
            : Index;
        // The topic is not checked for separators or "..", so a topic can name a path outside the
        // manual folder.
        string path = Path.Combine(root, page);
        // Falls back to the contents page, which Find confirmed exists when Root was resolved.
        if (!File.Exists(path)) path = Path.Combine(root, Index);
        return Open(path);
    }

    /// <summary>
    ///     Binds <see cref="ApplicationCommands.Help"/> (F1) on <paramref name="window"/> to
    ///     this topic.
    /// </summary>
    public static void BindF1(Window window, string topic)
    {
        ArgumentNullException.ThrowIfNull(window);
        // Each call adds another binding; binding twice opens the page twice on one F1 press.
        window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Help,
            (_, _) => Show(topic)));
    }

    /// <summary>
    ///     Opens a NON-HTML document from the manual folder by its path under `docs/` — the
    ///     licence needs its plain-text copy, and the text file is the one a
    ///     reader's own viewer opens. True when it could be started.
    /// </summary>
    public static bool ShowDocument(string relative)
    {
        string? path = FindDocument(relative);
        return path is not null && Open(path);
    }

    private static bool Open(string path)
    {
        try
        {
            // ShellExecute: whatever the user registered for html and txt — not a
            // pinned browser, and never this process becoming one.
            using Process? _ = Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException
            or UnauthorizedAccessException)
        {
            // No handler registered for the file — nothing breaks.
            return false;
        }
    }

    /// <summary>
    ///     Where the manual is: either things live (the publish folder), or this is a
    ///     checkout.
    /// </summary>
    private static readonly Lazy<string?> Root = new(Find);

    /// <summary>
    ///     A file from the manual folder by its path under `docs/` — how the plain-text
    ///     copy of the licence and similar documents are found from a folder whose depth varies.
    /// </summary>
    internal static string? FindDocument(string relative)
    {
        // Walks up at most eight levels from the app folder, covering both a publish folder and a
        // build folder inside a checkout.
        DirectoryInfo? dir = new(AppContext.BaseDirectory);
        for (int i = 0; dir is not null && i < 8; i++, dir = dir.Parent)
        {
            // Forward slashes in relative are converted so callers can write "docs"-style paths on
            // any platform.
            string candidate = Path.Combine(dir.FullName, "docs", relative.Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(candidate)) return candidate;
        }
        return null;
    }

    /// <summary>
    ///     A `docs/help` that holds the CONTENTS PAGE specifically — not merely any folder
    ///     of that name.
    /// </summary>
    private static string? Find()
    {
        // Resolved once through Root; a manual added after first use is not seen until restart.
        DirectoryInfo? dir = new(AppContext.BaseDirectory);
        for (int i = 0; dir is not null && i < 8; i++, dir = dir.Parent)
        {
            string candidate = Path.Combine(dir.FullName, "docs", "help");
            if (File.Exists(Path.Combine(candidate, Index))) return candidate;
        }
        return null;
    }
}
