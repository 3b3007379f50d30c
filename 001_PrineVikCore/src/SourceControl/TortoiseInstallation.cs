namespace PrineVik.Core.SourceControl;

/// <summary>One Tortoise client as this machine sees it. Never persisted.</summary>
public sealed record TortoiseInstallation(
    TortoiseClient Client,
    string? Directory,
    bool HasUserSettings)
{
    /// <summary>True when the client's install directory is known. A settings key
    /// without an install is a real state — the key outlives an uninstall.</summary>
    public bool IsInstalled => Directory is not null;
}

/// <summary>Derives <see cref="TortoiseInstallation"/> from the machine and per-user registry keys.</summary>
public static class TortoiseDetector
{
    public static TortoiseInstallation? Detect(TortoiseClient client, IToolRegistry registry)
    {
        ArgumentNullException.ThrowIfNull(registry);

        var key = client.SettingsKey();
        // Install location is read only from machine-wide values; the per-user key says only
        // whether settings exist.
        var directory = registry.ReadMachine(key, "Directory");

        // Fall back to the recorded executable and take its folder.
        if (string.IsNullOrWhiteSpace(directory))
        {
            var proc = registry.ReadMachine(key, "ProcPath");
            // A path with no separator, or one at index zero, yields no folder and is treated as
            // not installed.
            directory = string.IsNullOrWhiteSpace(proc) ? null : FolderOf(proc);
        }

        var hasSettings = registry.UserKeyExists(key);
        // A client is reported when either an install or user settings exist; null means neither.
        if (string.IsNullOrWhiteSpace(directory) && !hasSettings)
        {
            return null;
        }

        return new TortoiseInstallation(
            client,
            string.IsNullOrWhiteSpace(directory) ? null : directory,
            hasSettings);
    }

    // Both separators are accepted.
    private static string? FolderOf(string path)
    {
        var index = path.LastIndexOfAny(['\\', '/']);
        return index > 0 ? path[..index] : null;
    }
}
