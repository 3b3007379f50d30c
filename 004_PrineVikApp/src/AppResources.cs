namespace PrineVik.App;

/// <summary>Where the shared resource dictionaries sit in this application's assembly.</summary>
public static class AppResources
{
    /// <summary>The assembly these resources live in — a <c>pack://</c> URI needs the name.</summary>
    public const string Assembly = "prinevik";

    public static Uri For(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        // Leading slashes are dropped, so "Themes/a.xaml" and "/Themes/a.xaml" both give
        // "/prinevik;component/Themes/a.xaml".
        return new Uri($"/{Assembly};component/{path.TrimStart('/')}", UriKind.Relative);
    }
}
