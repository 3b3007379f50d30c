using System;
using System.Collections.Generic;
using System.Linq;

namespace PrineVik.Core.Diff;

/// <summary>
/// An equal span or a replacement between the two sides of a diff, in zero-based
/// indices and lengths.
/// </summary>
/// <param name="OldStart">Index of the span in the old sequence.</param>
/// <param name="OldLength">Length of the span in old entries.</param>
/// <param name="NewStart">Index of the span in the new sequence.</param>
/// <param name="NewLength">Length of the span in new entries.</param>
/// <param name="Equal">Whether the two spans are equal.</param>
public readonly record struct DiffBlock(int OldStart, int OldLength, int NewStart, int NewLength, bool Equal);

/// <summary>
/// An indel-only shortest edit between two integer sequences, computed with the forward
/// Myers search and a stored trace of its frontiers. Substitutions are never considered;
/// a one-element change shows as one deletion plus one insertion.
/// </summary>
/// <remarks>
/// Equal blocks give the alignment; each replacement block reads as a deletion run and an
/// addition run.
/// </remarks>
public static class MyersDiff
{
    /// <summary>The default bound on the edit distance before a sequence pair falls back to one
    /// replacement block.</summary>
    public const int DefaultMaxEditDistance = 1200;

    /// <summary>
    /// Computes the indel-shortest diff of two integer sequences.
    /// </summary>
    /// <param name="old">The original sequence.</param>
    /// <param name="new">The changed sequence.</param>
    /// <param name="maxEditDistance">Bound on the edit distance explored; sequences whose true
    /// distance exceeds it are reported as one replacement block.</param>
    /// <returns>An ordered cover of the two sequences' lengths.</returns>
    /// <remarks>
    /// A common prefix and suffix are consumed greedily before the search runs, so
    /// the search sees the smallest possible region.
    /// </remarks>
    public static List<DiffBlock> Compute(IReadOnlyList<int> old, IReadOnlyList<int> @new, int maxEditDistance = DefaultMaxEditDistance)
    {
        ArgumentNullException.ThrowIfNull(old);
        ArgumentNullException.ThrowIfNull(@new);

        // The inputs are copied into arrays so the search indexes plain arrays, whatever list type
        // the caller passes.
        int[] a = [.. old];
        int[] b = [.. @new];

        int prefix = 0;
        while (prefix < a.Length && prefix < b.Length && a[prefix] == b[prefix])
        {
            prefix++;
        }

        int suffix = 0;
        // The suffix scan is bounded by what the prefix left, so when one sequence is contained in
        // the other, no element is counted twice.
        while (suffix < a.Length - prefix && suffix < b.Length - prefix
            && a[^(suffix + 1)] == b[^(suffix + 1)])
        {
            suffix++;
        }

        List<DiffBlock> blocks = [];
        if (prefix > 0)
        {
            blocks.Add(new DiffBlock(0, prefix, 0, prefix, Equal: true));
        }

        // The whole sequences and start offsets are passed rather than slices, so Align reports
        // blocks in whole-sequence indices.
        blocks.AddRange(Align(a, prefix, a.Length - prefix - suffix, b, prefix, b.Length - prefix - suffix, maxEditDistance));

        if (suffix > 0)
        {
            blocks.Add(new DiffBlock(a.Length - suffix, suffix, b.Length - suffix, suffix, Equal: true));
        }

        // Align and Backtrack can emit runs of one-element blocks; merging turns them into single
        // blocks and keeps equal and unequal blocks alternating.
        return Merge(blocks);
    }

    /// <summary>
    /// Aligns the middle of both sequences with the forward Myers search, storing each frontier.
    /// When no path within maxD edits reaches (n, m), the spans fall back to one replacement block.
    /// </summary>
    private static List<DiffBlock> Align(int[] a, int aStart, int n, int[] b, int bStart, int m, int maxD)
    {
        if (n == 0 && m == 0)
        {
            return [];
        }

        if (n == 0)
        {
            return [new DiffBlock(aStart, 0, bStart, m, false)];
        }

        if (m == 0)
        {
            return [new DiffBlock(aStart, n, bStart, 0, false)];
        }

        // The cap only shortens the search; a true distance above it ends in one replacement block
        // covering the whole middle.
        int maxSearch = Math.Min(n + m, maxD);
        int off = n + m;
        // v is indexed by diagonal k plus off, so k from -(n+m) to n+m stays in range.
        int[] v = new int[(2 * (n + m)) + 2];
        List<int[]> trace = new(maxSearch + 1);

        for (int d = 0; d <= maxSearch; d++)
        {
            // Before search step d the frontier holds diagonals -d..d, which is exactly what
            // Backtrack reads back as trace[d] with offset d.
            int[] snapshot = new int[(2 * d) + 1];
            Array.Copy(v, off - d, snapshot, 0, snapshot.Length);
            trace.Add(snapshot);

            for (int k = -d; k <= d; k += 2)
            {
                // Choose the predecessor frontier, then slide through the common run it implies.
                int x = (k == -d || (k != d && v[off + k - 1] < v[off + k + 1]))
                    ? v[off + k + 1]
                    : v[off + k - 1] + 1;
                int y = x - k;
                while (x < n && y < m && a[aStart + x] == b[bStart + y])
                {
                    x++;
                    y++;
                }

                v[off + k] = x;
                if (x >= n && y >= m)
                {
                    return Backtrack(trace, d, n, m, aStart, bStart);
                }
            }
        }

        return [new DiffBlock(aStart, n, bStart, m, false)];
    }

    /// <summary>
    /// Recovers the edit script by walking the stored frontiers back from (n, m), emitting each
    /// common run as an equal block and each step as a single deletion or insertion.
    /// </summary>
    private static List<DiffBlock> Backtrack(List<int[]> trace, int d, int n, int m, int aStart, int bStart)
    {
        List<DiffBlock> reversed = [];
        int x = n;
        int y = m;

        for (int step = d; step > 0; step--)
        {
            int[] v = trace[step];
            int k = x - y;
            // This repeats the forward search's choice of predecessor, so the path walked back is
            // the one the search took.
            int trailingVertical = (k == -step || (k != step && v[(k - 1) + step] < v[(k + 1) + step])) ? k + 1 : k - 1;
            int px = v[trailingVertical + step];
            int py = px - trailingVertical;

            int xEnd = x;
            int yEnd = y;
            // The common run taken after the edit step is walked back first and becomes an equal
            // block.
            while (x > px && y > py)
            {
                x--;
                y--;
            }

            if (xEnd > x)
            {
                reversed.Add(new DiffBlock(aStart + x, xEnd - x, bStart + y, yEnd - y, true));
            }

            // After the run, each step leaves exactly one deletion or one insertion; x above px
            // marks a deletion.
            if (x > px)
            {
                reversed.Add(new DiffBlock(aStart + px, 1, bStart + py, 0, false));
            }
            else if (y > py)
            {
                reversed.Add(new DiffBlock(aStart + px, 0, bStart + py, 1, false));
            }

            x = px;
            y = py;
        }

        // At step 0 only the initial common run is left, which begins at the start of the region.
        if (x > 0)
        {
            reversed.Add(new DiffBlock(aStart, x, bStart, y, true));
        }

        reversed.Reverse();
        return reversed;
    }

    /// <summary>Merges adjacent blocks of the same kind and drops empty ones.</summary>
    private static List<DiffBlock> Merge(List<DiffBlock> blocks)
    {
        List<DiffBlock> merged = [];
        foreach (DiffBlock block in blocks)
        {
            if (block is { OldLength: 0, NewLength: 0 })
            {
                continue;
            }

            if (merged.Count > 0)
            {
                DiffBlock last = merged[^1];
                if (last.Equal == block.Equal)
                {
                    merged[^1] = last with { OldLength = last.OldLength + block.OldLength, NewLength = last.NewLength + block.NewLength };
                    continue;
                }
            }

            merged.Add(block);
        }

        return merged;
    }

    /// <summary>
    /// Interns a sequence of items as integer ids through a vocabulary, so the diff can run on
    /// interned integers rather than strings.
    /// </summary>
    /// <typeparam name="T">Item type.</typeparam>
    /// <param name="items">Items in order.</param>
    /// <param name="key">Selector for the comparison key; items with equal keys receive the same id.</param>
    /// <param name="shared">Vocabulary shared across calls so two sequences interned separately
    /// land in one id space; a fresh vocabulary when <c>null</c>.</param>
    /// <returns>Interned ids, where equal keys yield equal ids.</returns>
    public static int[] Intern<T>(IReadOnlyList<T> items, Func<T, string> key, Dictionary<string, int>? shared = null)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(key);

        Dictionary<string, int> vocabulary = shared ?? new Dictionary<string, int>(StringComparer.Ordinal);
        int[] ids = new int[items.Count];
        for (int i = 0; i < items.Count; i++)
        {
            string text = key(items[i]);
            if (!vocabulary.TryGetValue(text, out int id))
            {
                // Ids start at 1 and grow by one with each new key, so equal keys share an id and
                // the first key seen gets 1.
                id = vocabulary.Count + 1;
                vocabulary[text] = id;
            }

            ids[i] = id;
        }

        return ids;
    }

    /// <summary>Counts the elements a sequence pair has in common under the given cap; used by
    /// line similarity to score edits.</summary>
    /// <param name="old">Original sequence.</param>
    /// <param name="new">Changed sequence.</param>
    /// <param name="maxEditDistance">Cap forwarded to the underlying diff.</param>
    /// <returns>The total length of the blocks the diff reports as equal.</returns>
    public static int CommonLength(IReadOnlyList<int> old, IReadOnlyList<int> @new, int maxEditDistance)
    {
        int common = 0;
        foreach (DiffBlock block in Compute(old, @new, maxEditDistance))
        {
            if (block.Equal)
            {
                common += block.OldLength;
            }
        }

        return common;
    }
}
