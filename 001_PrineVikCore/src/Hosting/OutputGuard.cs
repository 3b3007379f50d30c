namespace PrineVik.Core.Hosting;

/// <summary>Checks where output may be written, and writes it so a failure never leaves half a file.</summary>
public static class OutputGuard
{
    private static StringComparison PathComparison =>
        OperatingSystem.IsWindows() || OperatingSystem.IsMacOS() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

    /// <summary>
    /// Refuses a destination that is a folder, one of the <paramref name="inputs"/>, or inside an
    /// input that is a folder.
    /// </summary>
    public static void EnsureDestination(string path, IEnumerable<string>? inputs = null)
    {
        ArgumentNullException.ThrowIfNull(path);
        var destination = Path.GetFullPath(path);
        if (Directory.Exists(destination))
            throw new UnsafeOutputException($"'{path}' is a folder, not a file that can be written.");

        foreach (var input in inputs ?? [])
        {
            var source = Path.TrimEndingDirectorySeparator(Path.GetFullPath(input));
            if (string.Equals(destination, source, PathComparison))
                throw new UnsafeOutputException($"'{path}' is one of the inputs and would be overwritten.");
            if (Directory.Exists(source) && destination.StartsWith(source + Path.DirectorySeparatorChar, PathComparison))
                throw new UnsafeOutputException($"'{path}' lies inside the input folder '{input}'.");
        }
    }

    /// <summary>The file an entry is written to in <paramref name="folder"/>; refuses a name that would leave it.</summary>
    public static string EntryDestination(string folder, string entryName)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(entryName);
        var root = Path.GetFullPath(folder);
        if (entryName.Length == 0 || entryName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            || entryName.Contains('/') || entryName.Contains('\\') || entryName is "." or "..")
            throw new UnsafeOutputException($"The entry name '{entryName}' cannot be written as a file in '{folder}'.");
        return Path.Combine(root, entryName);
    }

    /// <summary>Writes the bytes to a temporary file beside the destination, then moves it into place.</summary>
    public static void WriteAllBytesAtomic(string path, byte[] bytes)
    {
        ArgumentNullException.ThrowIfNull(path);
        ArgumentNullException.ThrowIfNull(bytes);
        var destination = Path.GetFullPath(path);
        var temporary = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            File.WriteAllBytes(temporary, bytes);
            File.Move(temporary, destination, overwrite: true);
        }
        finally
        {
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }
}

/// <summary>A destination that output must not be written to.</summary>
public sealed class UnsafeOutputException(string message) : Exception(message);
