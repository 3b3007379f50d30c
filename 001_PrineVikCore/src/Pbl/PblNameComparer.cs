namespace PrineVik.Core.Pbl;

/// <summary>
/// PBL entry-name ordering: ASCII case-insensitive with first-difference
/// comparison, then length breaks ties.
/// </summary>
public sealed class PblNameComparer : IComparer<string>
{
    /// <summary>
    /// Stateless, so one shared instance serves all sorts.
    /// </summary>
    public static PblNameComparer Instance { get; } = new();

    private PblNameComparer() { }

    public int Compare(string? x, string? y)
    {
        // Also makes two nulls compare equal.
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        if (x is null)
        {
            // Null sorts before any string.
            return -1;
        }

        if (y is null)
        {
            return 1;
        }

        // ASCII-only letter fold; all other characters compare ordinally, then
        // length breaks ties when one name prefixes the other.
        int len = Math.Min(x.Length, y.Length);
        for (int i = 0; i < len; i++)
        {
            int cx = Fold(x[i]);
            int cy = Fold(y[i]);
            if (cx != cy)
            {
                // Difference of folded code units, so only the sign is meaningful; "Ab" vs "aC"
                // gives 'b'-'c' = -1.
                return cx - cy;
            }
        }

        // Equal prefixes: the shorter name sorts first, e.g. "abc" before "abcd".
        return x.Length - y.Length;
    }

    /// <summary>
    /// Only A-Z fold to lower case; accented letters and symbols stay ordinal, so '_' (95) sorts
    /// before 'a' (97).
    /// </summary>
    private static int Fold(char c) => c is >= 'A' and <= 'Z' ? c + 32 : c;
}
