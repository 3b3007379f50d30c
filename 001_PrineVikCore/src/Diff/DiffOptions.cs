using PrineVik.Core.Settings;

namespace PrineVik.Core.Diff;

/// <summary>How two line sequences are compared and how changed lines are highlighted.</summary>
public sealed record DiffOptions
{
    /// <summary>Whitespace is removed from each line before lines are compared.</summary>
    public bool IgnoreWhitespace { get; init; }

    /// <summary>Lines are compared without regard to case.</summary>
    public bool IgnoreCase { get; init; }

    /// <summary>How a modified line's changed runs are found.</summary>
    public InlineDiffMode InlineMode { get; init; } = InlineDiffMode.Token;

    /// <summary>
    /// The similarity two facing lines need to pair as modified; below it they show as a deletion
    /// and an addition. Zero pairs them always.
    /// </summary>
    public double ResyncThreshold { get; init; } = 0.5;

    /// <summary>The edit distance past which the line diff stops looking for a shorter script.</summary>
    public int MaxEditDistance { get; init; } = MyersDiff.DefaultMaxEditDistance;

    /// <summary>The options used when none are given.</summary>
    public static DiffOptions Default { get; } = new();

    /// <summary>The options the saved text-compare settings ask for.</summary>
    public static DiffOptions FromSettings(PrineVikSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        return Default with
        {
            IgnoreWhitespace = settings.TextCompare.IgnoreWhitespace,
            ResyncThreshold = settings.TextCompare.ResyncDistanceThreshold,
        };
    }
}
