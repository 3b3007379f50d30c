using System.IO;

namespace PrineVik.Core.Settings;

/// <summary>A recent two-file comparison.</summary>
public sealed record RecentPair(string Old, string New)
{
    /// <summary>Short label: both file names.</summary>
    public string Display => Path.GetFileName(Old) + " → " + Path.GetFileName(New);
}

/// <summary>A recent three-file comparison.</summary>
public sealed record RecentTriple(string File1, string Base, string File2)
{
    /// <summary>Short label: each file name with its parent folder.</summary>
    public string Display => $"{Leaf(File1)} · {Leaf(Base)} · {Leaf(File2)}";

    private static string Leaf(string path)
    {
        // For a file at a root, the folder name is empty and only the file name is shown.
        var folder = Path.GetFileName(Path.GetDirectoryName(path));
        // Example: C:\a\b.txt gives a\b.txt, and C:\b.txt gives b.txt.
        return string.IsNullOrEmpty(folder) ? Path.GetFileName(path) : folder + Path.DirectorySeparatorChar + Path.GetFileName(path);
    }
}
