namespace PrineVik.Core.Settings;

/// <summary>Persisted settings for the plain-text comparer.</summary>
public sealed record TextCompareSettings
{
    public bool IgnoreWhitespace
    {
        get => field;
        init;
    }

    /// <summary>
    /// Defaults to 0.5 when absent; a saved file that omits it gets 0.5, not zero.
    /// </summary>
    public double ResyncDistanceThreshold
    {
        get => field;
        init;
    } = 0.5;
}
