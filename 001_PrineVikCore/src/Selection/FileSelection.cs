using System.Text.Json;
using System.Text.Json.Serialization;
using PrineVik.Core.Text;

namespace PrineVik.Core.Selection;

/// <summary>
/// The saved file of an arranged comparison: the model as it stood when the user saved it.
///
/// It holds file paths, an optional description, and the deliberate renames.
/// <see cref="Load"/> rejects a file whose lists or renames are missing or hold nulls.
/// 
/// Serialized with <see cref="SelectionJsonContext"/>.
/// </summary>
public sealed record FileSelection
{
    /// <summary>The format revision this build writes.</summary>
    public int SchemaVersion { get; init; } = 1;

    /// <summary>The user's memo for the comparison, emitted as-is; null or empty is "no
    /// description".</summary>
    public string? Description { get; init; }

    /// <summary>The old selection's own paths.</summary>
    public IReadOnlyList<string> Old { get; init; } = [];

    /// <summary>The new selection's own paths, in the new list's order.</summary>
    public IReadOnlyList<string> New { get; init; } = [];

    /// <summary>The deliberate renames: old name to new name.</summary>
    public IReadOnlyDictionary<string, string> RenamedPairs { get; init; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Neither side names a file.</summary>
    public bool IsEmpty => Old.Count is 0 && New.Count is 0;

    /// <summary>One file on each side.</summary>
    public bool IsSinglePair => Old.Count is 1 && New.Count is 1;

    /// <summary>True for the two extensions a lone selection file has.</summary>
    public static bool IsSelectionPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return false;
        var extension = Path.GetExtension(path);
        return string.Equals(extension, Extension, StringComparison.OrdinalIgnoreCase) || string.Equals(extension, LegacyExtension, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The saved format's own extension.</summary>
    public const string Extension = ".prinevik-sel";

    /// <summary>The legacy extension that some existing files still use.</summary>
    public const string LegacyExtension = ".pfs";

    /// <summary>
    /// Parses <paramref name="path"/> into a selection, rejecting a file whose lists or renames
    /// are missing or hold nulls.
    /// </summary>
    public static FileSelection Load(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        using var stream = File.OpenRead(path);
        using var document = JsonDocument.Parse(stream);

        var selection = JsonSerializer.Deserialize(document.RootElement, SelectionJsonContext.Default.FileSelection);
        if (selection is null || selection.Old is null || selection.New is null ||
            selection.Old.Any(p => p is null) || selection.New.Any(p => p is null))
        {
            throw new JsonException("The selection requires non-null old and new file lists.");
        }

        // An absent renamedPairs property defaults to empty; a present one must be an object
        // whose values are strings.
        if (!document.RootElement.TryGetProperty("renamedPairs", out _))
            selection = selection with { RenamedPairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };

        if (selection.RenamedPairs is null || selection.RenamedPairs.Any(p => p.Value is null))
        {
            throw new JsonException("The selection requires non-null renamed pairs.");
        }

        return selection;
    }

    /// <summary>Loads <paramref name="path"/> when it names a readable selection, and returns
    /// null otherwise.</summary>
    public static FileSelection? TryLoad(string path)
    {
        try { return File.Exists(path) ? Load(path) : null; }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException) { return null; }
    }

    /// <summary>Writes the selection to <paramref name="path"/>, creating the folder for a fresh
    /// location.</summary>
    public void Save(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        var directory = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);

        string json = JsonSerializer.Serialize(this, SelectionJsonContext.Default.FileSelection);
        File.WriteAllText(path, json.ReplaceLineEndings("\n"), PbEncodings.Utf8NoBom);
    }
}
