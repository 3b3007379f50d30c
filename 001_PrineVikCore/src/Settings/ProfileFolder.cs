namespace PrineVik.Core.Settings;

/// <summary>The prinevik settings folder in the user's roaming profile.</summary>
public static class ProfileFolder
{
    /// <summary>Full path to the settings folder; it need not exist yet.</summary>
    public static string Path => System.IO.Path.Combine(Roaming, "prinevik");

    /// <summary>Full path for a file named beneath the settings folder.</summary>
    public static string File(string name)
    {
        // An empty name would make the result the folder itself rather than a file in it.
        ArgumentException.ThrowIfNullOrEmpty(name);
        return System.IO.Path.Combine(Path, name);
    }

    private static string Roaming
    {
        get
        {
            // APPDATA wins when set, so a relative or empty value must not be used as the base.
            var appData = Environment.GetEnvironmentVariable("APPDATA");
            if (string.IsNullOrEmpty(appData) || !System.IO.Path.IsPathFullyQualified(appData))
            {
                // Falls back to the system roaming folder when APPDATA is missing or not fully
                // qualified.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }

            return appData;
        }
    }
}
