using System.Windows;
using PrineVik.App.Resources;
using PrineVik.App.Views;
using PrineVik.Core.Settings;

namespace PrineVik.App.Shell;

/// <summary>
/// One thing the Options dialog can put back where it started: a window's place and size, or the
/// pane sizes the documents keep.
/// </summary>
/// <param name="Caption">How the Options dialog names it.</param>
/// <param name="Entries">The placement store entries it is kept in.</param>
public sealed record RememberedWindow(string Caption, IReadOnlyList<string> Entries);

/// <summary>
/// Where windows were left: a tracked window opens where it last closed, in the window placement
/// store, and Options can forget that.
/// </summary>
public static class WindowMemory
{
    /// <summary>The placement store scope the windows are kept under, with the pane layouts.</summary>
    private const string Scope = PaneLayout.Scope;

    /// <summary>Everything the Options dialog can put back.</summary>
    public static IReadOnlyList<RememberedWindow> Windows { get; } =
    [
        new(Strings.Options_Window_Main, ["Main"]),
        new(Strings.Options_Window_PrintPreview, ["PrintPreview"]),
        new(Strings.Options_Window_DocumentPanes, PaneLayout.Entries),
    ];

    /// <summary>
    /// Opens the window where the one under <paramref name="key"/> was left, and remembers where it
    /// is left this time.
    /// </summary>
    public static void Track(Window window, string key)
    {
        ArgumentNullException.ThrowIfNull(window);
        ArgumentException.ThrowIfNullOrEmpty(key);

        if (WindowPlacementStore.Load(key, Scope) is { } saved)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = saved.X;
            window.Top = saved.Y;
            window.Width = saved.Width;
            window.Height = saved.Height;
            if (saved.Maximized)
            {
                // Maximized only once shown, so the restored size above stays the one to go back
                // to.
                window.SourceInitialized += (_, _) => window.WindowState = WindowState.Maximized;
            }
        }

        window.Closing += (_, e) =>
        {
            // A cancelled close leaves the window where it is and nothing is written.
            if (e.Cancel)
            {
                return;
            }
            // The restored bounds, so a maximized window comes back to its normal size too.
            var bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            if (bounds.IsEmpty)
            {
                return;
            }
            WindowPlacementStore.Save(key, new WindowPlacement(
                (int)Math.Round(bounds.Left), (int)Math.Round(bounds.Top),
                (int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height),
                window.WindowState == WindowState.Maximized), Scope);
        };
    }

    /// <summary>Forgets where a window was left, so it next opens at its default place and size.</summary>
    public static void Reset(RememberedWindow window)
    {
        ArgumentNullException.ThrowIfNull(window);
        foreach (var entry in window.Entries)
        {
            WindowPlacementStore.Reset(entry, Scope);
        }
    }
}
