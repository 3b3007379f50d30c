namespace PrineVik.Core.Settings;

/// <summary>Persisted settings for the JavaScript comparer.</summary>
public sealed record JavaScriptSettings
{
    /// <summary>
    /// Defaults to true, unlike StrictParsing, which defaults to false.
    /// </summary>
    public bool ParseFunctions
    {
        get => field;
        init;
    } = true;

    public bool StrictParsing
    {
        get => field;
        init;
    }
}
