using System.Text.Json;
using System.Text.Json.Nodes;
using PrineVik.Core.Text;

namespace PrineVik.Core.Settings;

/// <summary>
/// The on-disk persistence layer for <see cref="PrineVikSettings"/>.
///
/// SettingsStore is the one place the user's own settings file is read, written, and
/// forgiven. The file is resolved through <see cref="ProfileFolder"/>, so it sits in the
/// profile folder. A portable file beside the binary wins when one is present.
///
/// Saving writes the document through <see cref="File.WriteAllText(string, string?, System.Text.Encoding)"/>
/// with <see cref="PbEncodings.Utf8NoBom"/>.
/// </summary>
public static class SettingsStore
{
    /// <summary>The filename a <see cref="ResolvePath"/> result is given.</summary>
    public const string FileName = "settings.json";

    /// <summary>
    /// The schema version a save stamps, and so the one the current shape describes.
    /// </summary>
    public const int SchemaVersion = 2;

    /// <summary>The extension a read appends when it set the unreadable file aside.</summary>
    public const string SetAsideSuffix = ".bad";

    /// <summary>The profile-folder path a save with no portable file present writes to.</summary>
    public static string DefaultPath => ProfileFolder.File(FileName);

    /// <summary>The binary-directory path that, when it exists, is the only file ever written.</summary>
    public static string PortablePath => Path.Combine(AppContext.BaseDirectory, FileName);

    /// <summary>
    /// The one path a named action reads and writes. A portable file that exists wins
    /// outright; otherwise the profile-folder path.
    /// </summary>
    public static string ResolvePath(bool portable = false) =>
        portable || File.Exists(PortablePath) ? PortablePath : DefaultPath;

    /// <summary>
    /// Reads the file at <paramref name="path"/> into a settings value, defaulting at every level
    /// the file left out. A missing file is not an error; an unreadable one is a set-aside.
    /// </summary>
    public static PrineVikSettings Load(string? path = null)
    {
        path ??= ResolvePath();
        if (!File.Exists(path)) return new PrineVikSettings();

        try
        {
            using var stream = File.OpenRead(path);
            if (JsonNode.Parse(stream) is not JsonObject given) throw new JsonException();

            // Defaults are the base a file lays itself over, key by key and all the way
            // down, so a file naming one option in one section leaves the rest at their declared
            // values instead of undefined.
            var settings = Migrate(
                JsonSerializer.Deserialize(OverDefaults(given), SettingsJsonContext.Default.PrineVikSettings)
                ?? new PrineVikSettings());

            // The two numeric bounds, applied after deserialization because the format
            // cannot ask for them.
            return settings with
            {
                Editor = settings.Editor with { FontSize = Math.Clamp(settings.Editor.FontSize, 6f, 32f) },
                Navigation = settings.Navigation with { FontSize = Math.Clamp(settings.Navigation.FontSize, 6f, 32f) },
            };
        }
        catch (JsonException)
        {
            // One set-aside, then the defaults.
            SetAside(path);
            return new PrineVikSettings();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The file is there and the volume is not reachable. Nothing here will fix that, and
            // running unset is the state the file invites.
            return new PrineVikSettings();
        }
    }

    /// <summary>
    /// The merge underneath <see cref="Load"/>. The serializer alone would undefault every option
    /// a file left out, so the document that reaches it is the whole defaulted graph with the
    /// file's own values laid into it key by key, walking the object trees the two agree on.
    /// </summary>
    private static JsonObject OverDefaults(JsonObject given)
    {
        var merged = JsonSerializer.SerializeToNode(new PrineVikSettings(), SettingsJsonContext.Default.PrineVikSettings)!.AsObject();

        // The version a file declared is not an option and must answer as found, so the
        // default's version is not laid under it.
        merged.Remove("schemaVersion");
        Overlay(merged, given);
        return merged;
    }

    private static void Overlay(JsonObject target, JsonObject source)
    {
        foreach (var (key, node) in source)
        {
            if (node is null) continue; // an explicit null leaves the default in place

            // Nested objects merge at their own level; everything else the file said replaces
            // the default it would otherwise stand in for.
            if (node is JsonObject childSource && target[key] is JsonObject childTarget)
                Overlay(childTarget, childSource);
            else
                target[key] = node.DeepClone();
        }
    }

    /// <summary>
    /// The schema migration: a settings file that carried an older version of the shape and named
    /// the classic syntax theme is moved to the theme that follows the application; every other
    /// reading keeps its value. The result is stamped with the current version.
    /// </summary>
    internal static PrineVikSettings Migrate(PrineVikSettings settings)
    {
        var wasV1 = settings.SchemaVersion < SchemaVersion;
        var stamped = settings with { SchemaVersion = Math.Max(settings.SchemaVersion, SchemaVersion) };

        return wasV1 && settings.Colours.SyntaxTheme == SyntaxTheme.ClassicProDiff
            ? stamped with { Colours = stamped.Colours with { SyntaxTheme = SyntaxTheme.FollowApplication } }
            : stamped;
    }

    /// <summary>
    /// Sets an unreadable file aside so the next save does not overwrite the only copy of what the
    /// user had. A second unreadable file replaces the first rather than accumulating.
    /// </summary>
    private static void SetAside(string path)
    {
        try
        {
            File.Move(path, path + SetAsideSuffix, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // Nothing to set aside is nothing to lose.
        }
    }

    /// <summary>
    /// Writes the settings to <paramref name="path"/>. The document is UTF-8 without a BOM, with
    /// LF line endings.
    /// </summary>
    public static void Save(PrineVikSettings settings, string? path = null)
    {
        ArgumentNullException.ThrowIfNull(settings);
        path ??= ResolvePath();

        // A fresh profile's parent is missing the day the user first saves, and an unreachable
        // volume surfaces here to the caller that asked for the save.
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);

        string json = JsonSerializer.Serialize(settings, SettingsJsonContext.Default.PrineVikSettings);
        File.WriteAllText(path, json.ReplaceLineEndings("\n"), PbEncodings.Utf8NoBom);
    }
}
