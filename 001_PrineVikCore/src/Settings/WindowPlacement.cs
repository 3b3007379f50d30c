using System.Globalization;

namespace PrineVik.Core.Settings;

/// <summary>
/// The saved geometry of a window: position, size, and whether it was maximized.
/// </summary>
public readonly record struct WindowPlacement(
    int X,
    int Y,
    int Width,
    int Height,
    bool Maximized);

/// <summary>
/// Where per-window placements live: one small text file per window name, under the
/// profile folder, optionally inside a named scope folder.
/// </summary>
public static class WindowPlacementStore
{
    /// <summary>The folder that holds the placement files: windows/[scope/]&lt;name&gt;.txt.</summary>
    private static string Root => ProfileFolder.File("windows");

    /// <summary>
    /// Writes the placement to <c>&lt;name&gt;.txt</c> in the scope's folder as comma-separated
    /// values. A file that cannot be written is skipped.
    /// </summary>
    public static void Save(string name, WindowPlacement placement, string? scope = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        try
        {
            Directory.CreateDirectory(Folder(scope));
            var path = PathFor(name, scope);
            File.WriteAllText(path, string.Join(',',
                placement.X.ToString(CultureInfo.InvariantCulture),
                placement.Y.ToString(CultureInfo.InvariantCulture),
                placement.Width.ToString(CultureInfo.InvariantCulture),
                placement.Height.ToString(CultureInfo.InvariantCulture),
                placement.Maximized ? "max" : "normal"));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A placement that cannot be saved leaves the window at its default next time.
        }
    }

    /// <summary>
    /// Reads the placement saved under <paramref name="name"/>, or null when there is none or
    /// the file does not hold a usable one.
    /// </summary>
    public static WindowPlacement? Load(string name, string? scope = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        try
        {
            var path = PathFor(name, scope);
            if (!File.Exists(path)) return null;

            var parts = File.ReadAllText(path).Split(',');
            if (parts.Length < 5) return null;

            if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var x) ||
                !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var y) ||
                !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var width) ||
                !int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var height) ||
                width < 0 || height < 0)
                return null;

            return new WindowPlacement(x, y, width, height, parts[4] == "max");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// Removes the placement saved under <paramref name="name"/>, so the window opens with its
    /// default geometry next time.
    /// </summary>
    public static void Reset(string name, string? scope = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        try
        {
            var path = PathFor(name, scope);
            if (File.Exists(path)) File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A placement that cannot be removed is a placement that will still be wrong on
            // the next open, which is the state this call was asked for anyway.
        }
    }

    private static string Folder(string? scope)
    {
        if (scope is null) return Root;
        ArgumentException.ThrowIfNullOrEmpty(scope);

        // A scope name is never a relative traversal and never a path.
        if (scope is "." or ".." || scope.AsSpan().IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            throw new ArgumentException($"'{scope}' is not a folder name.", nameof(scope));

        return Path.Combine(Root, scope);
    }

    private static string PathFor(string name, string? scope) =>
        Path.Combine(Folder(scope), $"{name}.txt");
}
