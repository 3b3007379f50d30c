using System;
using System.Collections.Generic;
using PrineVik.Core.Syntax;

namespace PrineVik.Core.Diff;

/// <summary>Turns two line sequences into the row model the side-by-side view renders.</summary>
public static class LineDiffEngine
{
    /// <summary>
    /// Diffs two line sequences into aligned rows with tallies.
    /// </summary>
    /// <param name="oldLines">The original file, one entry per line without terminators.</param>
    /// <param name="newLines">The changed file.</param>
    /// <param name="tokenizer">Provider of token boundaries for inline highlighting; falls
    /// back to a plain-text tokenizer when <c>null</c>.</param>
    /// <param name="options">Comparison options; falls back to
    /// <see cref="DiffOptions.Default"/> when <c>null</c>.</param>
    /// <returns>The rows and their tallies.</returns>
    /// <remarks>
    /// Comparison uses a normalized key per line when
    /// <see cref="DiffOptions.IgnoreWhitespace"/> or
    /// <see cref="DiffOptions.IgnoreCase"/> is set, while the row keeps the original text.
    /// Lines that differ only by normalization therefore align as unchanged. Whitespace is
    /// removed rather than collapsed, so <c>a = b</c> and <c>a=b</c> compare equal.
    /// </remarks>
    public static LineDiffResult Diff(
        IReadOnlyList<string> oldLines,
        IReadOnlyList<string> newLines,
        ITokenizer? tokenizer = null,
        DiffOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(oldLines);
        ArgumentNullException.ThrowIfNull(newLines);

        options ??= DiffOptions.Default;
        tokenizer ??= PlainTextTokenizer.Instance;

        // Two empty inputs return the shared empty result without building a vocabulary.
        if (oldLines.Count == 0 && newLines.Count == 0)
        {
            return LineDiffResult.Empty;
        }

        // Lines are compared by interned key, so one shared vocabulary is needed for equal keys on
        // both sides to share an id.
        Dictionary<string, int> vocabulary = new(StringComparer.Ordinal);
        int[] old = MyersDiff.Intern(oldLines, line => ComparisonKey(line, options), vocabulary);
        int[] @new = MyersDiff.Intern(newLines, line => ComparisonKey(line, options), vocabulary);

        List<DiffRow> rows = [];
        int added = 0;
        int deleted = 0;
        int modified = 0;

        foreach (DiffBlock block in MyersDiff.Compute(old, @new, options.MaxEditDistance))
        {
            if (block.Equal)
            {
                // In an equal block both lengths are the same, so OldLength alone bounds the loop.
                for (int i = 0; i < block.OldLength; i++)
                {
                    rows.Add(Paired(oldLines, newLines, block.OldStart + i, block.NewStart + i, options));
                }

                continue;
            }

            EmitChangeBlock(rows, oldLines, newLines, block, tokenizer, options, ref added, ref deleted, ref modified);
        }

        return new LineDiffResult(rows, added, deleted, modified);
    }

    private static DiffRow Paired(
        IReadOnlyList<string> oldLines,
        IReadOnlyList<string> newLines,
        int oldIndex,
        int newIndex,
        DiffOptions options)
        => new(
            LineChangeKind.Unchanged,
            OldLine: oldIndex + 1,
            NewLine: newIndex + 1,
            OldText: oldLines[oldIndex],
            NewText: newLines[newIndex],
            OldRanges: [],
            NewRanges: [])
        {
            Excluded = (options.IgnoreWhitespace || options.IgnoreCase)
                && !string.Equals(oldLines[oldIndex], newLines[newIndex], StringComparison.Ordinal),
        };

    /// <summary>
    /// Emits rows for a block in which at least one side changed. Lines pair up positionally
    /// as <see cref="LineChangeKind.Modified"/> when they are similar enough; dissimilar pairs
    /// come out as a deletion and an addition, and runs beyond the shorter side as deleted or added.
    /// </summary>
    private static void EmitChangeBlock(
        List<DiffRow> rows,
        IReadOnlyList<string> oldLines,
        IReadOnlyList<string> newLines,
        DiffBlock block,
        ITokenizer tokenizer,
        DiffOptions options,
        ref int added,
        ref int deleted,
        ref int modified)
    {
        // Lines pair by position inside the block, not by best match: with 3 old lines and 2 new
        // ones, old lines 1-2 face new lines 1-2 and old line 3 is a deletion.
        int paired = Math.Min(block.OldLength, block.NewLength);
        for (int i = 0; i < paired; i++)
        {
            int oldIndex = block.OldStart + i;
            int newIndex = block.NewStart + i;
            string oldText = oldLines[oldIndex];
            string newText = newLines[newIndex];

            // A dissimilar pair counts as one deletion and one addition, so it raises both tallies
            // and leaves the modified tally alone.
            if (!ShouldPair(oldText, newText, options))
            {
                rows.Add(DiffRow.Deleted(oldIndex + 1, oldText));
                rows.Add(DiffRow.Added(newIndex + 1, newText));
                deleted++;
                added++;
                continue;
            }

            InlineDiff inline = InlineDiffer.Compute(oldText, newText, options.InlineMode, tokenizer);
            rows.Add(new DiffRow(
                LineChangeKind.Modified,
                oldIndex + 1,
                newIndex + 1,
                oldText,
                newText,
                inline.Old,
                inline.New));
            modified++;
        }

        for (int i = paired; i < block.OldLength; i++)
        {
            rows.Add(DiffRow.Deleted(block.OldStart + i + 1, oldLines[block.OldStart + i]));
            deleted++;
        }

        for (int i = paired; i < block.NewLength; i++)
        {
            rows.Add(DiffRow.Added(block.NewStart + i + 1, newLines[block.NewStart + i]));
            added++;
        }
    }

    private static bool ShouldPair(string oldText, string newText, DiffOptions options)
        => options.ResyncThreshold <= 0.0 || LineSimilarity.Ratio(oldText, newText) >= options.ResyncThreshold;

    /// <summary>Normalizes a line for comparison according to the options.</summary>
    /// <param name="line">The line text.</param>
    /// <param name="options">The comparison options.</param>
    /// <returns>The comparison key; <paramref name="line"/> with trailing whitespace trimmed
    /// when no relaxation is requested.</returns>
    public static string ComparisonKey(string line, DiffOptions options)
    {
        ArgumentNullException.ThrowIfNull(line);
        ArgumentNullException.ThrowIfNull(options);

        string key = line;
        if (options.IgnoreWhitespace)
        {
            System.Text.StringBuilder builder = new(key.Length);
            foreach (char ch in key)
            {
                if (!char.IsWhiteSpace(ch))
                {
                    builder.Append(ch);
                }
            }

            key = builder.ToString();
        }
        else
        {
            // Even without relaxation, trailing whitespace never counts as a change.
            key = key.TrimEnd();
        }

        // Lowercasing uses the invariant culture, so the result does not depend on the user's
        // locale.
        return options.IgnoreCase ? key.ToLowerInvariant() : key;
    }

    /// <summary>Tests two line sequences for equality under the comparison options.</summary>
    /// <param name="oldLines">Original lines.</param>
    /// <param name="newLines">Changed lines.</param>
    /// <param name="options">Comparison options; defaults to <see cref="DiffOptions.Default"/>.</param>
    /// <returns>Whether the two sequences compare identical line by line.</returns>
    public static bool AreEqual(IReadOnlyList<string> oldLines, IReadOnlyList<string> newLines, DiffOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(oldLines);
        ArgumentNullException.ThrowIfNull(newLines);
        options ??= DiffOptions.Default;

        // Sequences of different length are never equal, even when the extra lines are blank.
        if (oldLines.Count != newLines.Count)
        {
            return false;
        }

        for (int i = 0; i < oldLines.Count; i++)
        {
            if (!string.Equals(ComparisonKey(oldLines[i], options), ComparisonKey(newLines[i], options), StringComparison.Ordinal))
            {
                return false;
            }
        }

        return true;
    }
}
