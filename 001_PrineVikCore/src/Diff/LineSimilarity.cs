using System;

namespace PrineVik.Core.Diff;

/// <summary>Scores how alike two lines are, for telling an edited line from a replaced one.</summary>
public static class LineSimilarity
{
    /// <summary>
    /// The longest line (after trimming) considered, in characters. Scoring examines only
    /// that prefix.
    /// </summary>
    private const int SampleLimit = 400;

    /// <summary>
    /// Scores the similarity of two lines.
    /// </summary>
    /// <param name="oldText">Original line.</param>
    /// <param name="newText">Changed line.</param>
    /// <returns>The similarity in the range [0, 1]. Identical lines score 1; two empty lines
    /// also score 1; one empty line scores 0.</returns>
    /// <remarks>
    /// The formula is <c>2 * common / (|old| + |new|)</c>, computed over the two lines
    /// trimmed of surrounding whitespace and capped at the first 400 characters of each.
    /// Leading indentation and a stray trailing space should not defeat an otherwise exact
    /// pairing.
    /// </remarks>
    public static double Ratio(string oldText, string newText)
    {
        ArgumentNullException.ThrowIfNull(oldText);
        ArgumentNullException.ThrowIfNull(newText);

        string old = Trim(oldText);
        string @new = Trim(newText);
        // Lines that are blank or whitespace-only on both sides count as fully alike, so they
        // always pair rather than split into a deletion and an addition.
        if (old.Length == 0 && @new.Length == 0)
        {
            return 1.0;
        }

        if (old.Length == 0 || @new.Length == 0)
        {
            return 0.0;
        }

        if (string.Equals(old, @new, StringComparison.Ordinal))
        {
            return 1.0;
        }

        int[] a = new int[old.Length];
        for (int i = 0; i < old.Length; i++)
        {
            a[i] = old[i];
        }

        int[] b = new int[@new.Length];
        for (int i = 0; i < @new.Length; i++)
        {
            b[i] = @new[i];
        }

        // With 'abcd' against 'abxd' the common length is 3, giving 2 * 3 / 8 = 0.75.
        int common = MyersDiff.CommonLength(a, b, MyersDiff.DefaultMaxEditDistance);
        // Beyond the edit cap the common length is 0, so very different long lines score 0 rather
        // than a partial value.
        return 2.0 * common / (old.Length + @new.Length);
    }

    private static string Trim(string text)
    {
        string trimmed = text.Trim();
        return trimmed.Length <= SampleLimit ? trimmed : trimmed[..SampleLimit];
    }
}
