using System;
using System.IO;
using PrineVik.Core.Selection;

namespace PrineVik.Core.Settings;

/// <summary>Persists the last loaded comparison so it can be restored at startup.</summary>
public static class LastSelection
{
    /// <summary>Where the last loaded comparison is kept between runs, in the profile folder.</summary>
    public static string DefaultPath => ProfileFolder.File("last-selection.prinevik-sel");

    /// <summary>Where a comparison that should load when the application next starts is kept.</summary>
    public static string OpenAtExitPath => ProfileFolder.File("open-at-exit.prinevik-sel");

    /// <summary>Writes <paramref name="selection"/> to <paramref name="path"/> (default
    /// <see cref="DefaultPath"/>), so the next start can reload it.</summary>
    public static void Save(FileSelection selection, string? path = null)
    {
        // A null selection is rejected outright rather than treated as nothing to save.
        ArgumentNullException.ThrowIfNull(selection);
        // An empty comparison is not written, so whatever was saved before stays in place for the
        // next start.
        if (selection.Old.Count == 0 && selection.New.Count == 0) return;
        // Write failures are swallowed: losing the saved selection must not stop the caller, for
        // example on exit.
        try { selection.Save(path ?? DefaultPath); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>Deletes the saved last selection at <paramref name="path"/> (default
    /// <see cref="DefaultPath"/>), if there is one - discarding it rather than reusing it.</summary>
    public static void Forget(string? path = null)
    {
        // Deleting a file that does not exist does not throw, so forgetting twice is harmless.
        try { File.Delete(path ?? DefaultPath); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>The saved last selection, or <c>null</c> when there is none.</summary>
    public static FileSelection? Load(string? path = null)
    {
        path ??= DefaultPath;
        // Returns null when no file exists; a file that cannot be read is left to TryLoad.
        return File.Exists(path) ? FileSelection.TryLoad(path) : null;
    }
}
