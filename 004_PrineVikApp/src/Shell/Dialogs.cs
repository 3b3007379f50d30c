using System.IO;
using Microsoft.Win32;
using PrineVik.Core.Settings;

namespace PrineVik.App.Shell;

/// <summary>
///     Small helpers for the app's open/save dialogs.
/// </summary>
public static class Dialogs
{
    /// <summary>Adds <see cref="PrineVikSettings.Folders"/> favourites to a dialog's Places bar, skipping any that no longer exist.</summary>
    public static T WithFavourites<T>(this T dialog, PrineVikSettings settings)
        where T : CommonItemDialog
    {
        ArgumentNullException.ThrowIfNull(dialog);
        ArgumentNullException.ThrowIfNull(settings);
        foreach (string favourite in settings.Folders.Favourites)
        {
            // Checked now, when the dialog is built; a folder removed afterwards still shows.
            if (!Directory.Exists(favourite)) continue;
            // A repeated favourite throws here and is skipped, so the loop goes on to the rest.
            try { dialog.CustomPlaces.Add(new FileDialogCustomPlace(favourite)); }
            catch (ArgumentException) { /* duplicate place — nothing to add */ }
        }
        return dialog;
    }
}
