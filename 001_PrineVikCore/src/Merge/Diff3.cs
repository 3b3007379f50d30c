using PrineVik.Core.Diff;

namespace PrineVik.Core.Merge;

/// <summary>
/// Three-way comparison. Two edited logs are compared, each against a
/// common base, and the two sets of changes are merged line by line.
///
/// Lines changed by only one side are taken as edited. Lines that both
/// sides changed alike are taken once. Where the sides differ, the base
/// lines are kept and a conflict is recorded, so conflicts are reported
/// rather than silently dropped.
/// </summary>
public static class Diff3
{
    public static Diff3Result Merge(
        IReadOnlyList<string> baseLines,
        IReadOnlyList<string> file1,
        IReadOnlyList<string> file2,
        DiffOptions? options = null)
    {
        return Merge(baseLines, file1, file2, options, false);
    }

    internal static Diff3Result Merge(
        IReadOnlyList<string> baseLines,
        IReadOnlyList<string> file1,
        IReadOnlyList<string> file2,
        DiffOptions? options,
        bool retainSourceChoices)
    {
        return Merge(baseLines, file1, file2, options, retainSourceChoices, null);
    }

    /// <summary>
    /// <paramref name="retainSourceChoices"/> records, for every change taken
    /// into the merged result, whether it came from file 1 or from file 2.
    /// <paramref name="resolve"/>, when set, is asked about each conflict
    /// first; a null answer keeps the usual report-and-continue.
    /// </summary>
    internal static Diff3Result Merge(
        IReadOnlyList<string> baseLines,
        IReadOnlyList<string> file1,
        IReadOnlyList<string> file2,
        DiffOptions? options,
        bool retainSourceChoices,
        Func<MergeConflict, IReadOnlyList<string>?>? resolve)
    {
        ArgumentNullException.ThrowIfNull(baseLines);
        ArgumentNullException.ThrowIfNull(file1);
        ArgumentNullException.ThrowIfNull(file2);
        options ??= DiffOptions.Default;

        var first = Changes(baseLines, file1, options);
        var second = Changes(baseLines, file2, options);

        var result = new List<string>();
        var conflicts = new List<MergeConflict>();
        var choices = retainSourceChoices ? new List<MergedSourceChoice>() : null;
        var conflictResolved = false;
        var i = 0;
        var j = 0;
        var baseEnd = 0;
        var firstDelta = 0;
        var secondDelta = 0;

        while (i < first.Count || j < second.Count)
        {
            // Changes from one side that overlap nothing on the other side are copied straight
            // through. Once either list runs out, every remaining change is taken from the other
            // list.
            if (i >= first.Count || j >= second.Count || !Overlap(first[i], second[j]))
            {
                // Changes can also come out of the two sides in lock step
                // rather than one whole side at a time, so merge by base
                // position. At the same position the change with the
                // shorter base range goes first.
                var fromFirst = j >= second.Count ||
                    i < first.Count &&
                    (first[i].BaseStart < second[j].BaseStart
                     || first[i].BaseStart == second[j].BaseStart && first[i].BaseLength <= second[j].BaseLength);
                // Whichever side supplied the change is the one whose lines are copied, and that
                // side's delta alone grows by the size of the change.
                var change = fromFirst ? first[i++] : second[j++];
                var lines = fromFirst ? file1 : file2;
                Copy(result, baseLines, baseEnd, change.BaseStart);
                Copy(result, lines, change.SideStart, change.SideEnd);
                choices?.Add(new(
                    new(change.BaseStart, change.BaseLength),
                    fromFirst ? MergeSide.File1 : MergeSide.File2,
                    new(change.SideStart, change.SideLength)));
                // The maximum keeps baseEnd from moving backwards when a change ends before an
                // earlier one did, such as an insertion at a point already passed.
                baseEnd = Math.Max(baseEnd, change.BaseEnd);
                if (fromFirst)
                {
                    // The delta is the running shift from base positions to this side's positions.
                    // If the side has replaced 2 base lines with 5, everything after them sits 3
                    // lines later.
                    firstDelta += change.SideLength - change.BaseLength;
                }
                else
                {
                    secondDelta += change.SideLength - change.BaseLength;
                }
                continue;
            }

            var firstStart = i;
            var secondStart = j;
            // The span starts as the union of the two overlapping changes. It is half-open in base
            // lines, [low, high).
            var low = Math.Min(first[i].BaseStart, second[j].BaseStart);
            var high = Math.Max(first[i].BaseEnd, second[j].BaseEnd);
            i++;
            j++;

            // Gather everything that touches the span so far, then
            // re-check, until nothing more overlaps it.
            var grew = true;
            while (grew)
            {
                grew = false;
                // The test is a strict less-than, so a change that starts exactly at high is not
                // pulled in. Such a change may still overlap on a later pass of the outer loop.
                while (i < first.Count && first[i].BaseStart < high)
                {
                    high = Math.Max(high, first[i++].BaseEnd);
                    grew = true;
                }
                while (j < second.Count && second[j].BaseStart < high)
                {
                    high = Math.Max(high, second[j++].BaseEnd);
                    grew = true;
                }
            }

            // Each side's version of [low, high) is rebuilt from its own changes, and base lines
            // fill the gaps. When one side has no change in part of the span, its version shows
            // the base there.
            var oldSide = Apply(baseLines, file1, first, firstStart, i, low, high);
            var newSide = Apply(baseLines, file2, second, secondStart, j, low, high);

            Copy(result, baseLines, baseEnd, low);

            // When both sides give equal text under the options, that text is taken once. The
            // choices then credit only file 1, because it is file 1's changes that are recorded.
            if (LineDiffEngine.AreEqual(oldSide, newSide, options))
            {
                result.AddRange(oldSide);
                if (choices is not null)
                {
                    for (var k = firstStart; k < i; k++)
                    {
                        var taken = first[k];
                        choices.Add(new(
                            new(taken.BaseStart, taken.BaseLength),
                            MergeSide.File1,
                            new(taken.SideStart, taken.SideLength)));
                    }
                }
            }
            else
            {
                var spanOld = new LineSpan(low, high - low);
                var conflict = new MergeConflict(
                    spanOld,
                    new(low + firstDelta, oldSide.Count),
                    new(low + secondDelta, newSide.Count),
                    Slice(baseLines, low, high),
                    oldSide,
                    newSide);
                // A resolved conflict is left out of the conflict list. Its replacement text is
                // used exactly as given.
                var resolvedTo = resolve?.Invoke(conflict);
                if (resolvedTo is not null)
                {
                    result.AddRange(resolvedTo);
                    conflictResolved = true;
                }
                else
                {
                    conflicts.Add(conflict);
                    // Keep the base here; both versions are in the
                    // conflict already.
                    Copy(result, baseLines, low, high);
                }
            }

            // The deltas grow by the rebuilt span lengths even when the base or a resolution was
            // written instead. They follow the two files, not the merged result.
            firstDelta += oldSide.Count - (high - low);
            secondDelta += newSide.Count - (high - low);
            baseEnd = high;
        }

        Copy(result, baseLines, baseEnd, baseLines.Count);
        var merged = new Diff3Result(result, conflicts);
        // Once any conflict has been resolved by the caller, the source choices are dropped and
        // left empty, because some of the result no longer comes from either file.
        merged = merged with { SourceChoices = conflictResolved ? new() : choices ?? new() };
        return merged;
    }

    private static List<Change> Changes(
        IReadOnlyList<string> baseLines,
        IReadOnlyList<string> side,
        DiffOptions options)
    {
        // One table shared by both sides — see MyersDiff.Intern.
        var table = new Dictionary<string, int>(StringComparer.Ordinal);
        // The keys come from ComparisonKey, so lines count as equal according to the options and
        // not only when the raw text matches.
        var baseIds = MyersDiff.Intern(baseLines, line => LineDiffEngine.ComparisonKey(line, options), table);
        var sideIds = MyersDiff.Intern(side, line => LineDiffEngine.ComparisonKey(line, options), table);
        var changes = new List<Change>();
        foreach (var block in MyersDiff.Compute(baseIds, sideIds, options.MaxEditDistance))
        {
            if (block.Equal)
            {
                continue;
            }
            // Only unequal blocks are kept. The result is in base order, which the merge loop
            // depends on.
            changes.Add(new(block.OldStart, block.OldLength, block.NewStart, block.NewLength));
        }

        return changes;
    }

    private static bool Overlap(Change first, Change second)
    {
        // Two pure insertions have an empty base range, so the range test below could never match
        // them. They count as overlapping only when they share the same point.
        if (first.BaseLength == 0 && second.BaseLength == 0)
        {
            // Two insertions overlap only at the same point.
            return first.BaseStart == second.BaseStart;
        }

        // The ranges are half-open. A change ending at 5 and another starting at 5 do not overlap
        // unless one of them is a deletion and the other an insertion at its edge.
        return BesideADeletion(first, second) || BesideADeletion(second, first)
            || first.BaseStart < second.BaseEnd && second.BaseStart < first.BaseEnd;
    }

    private static bool BesideADeletion(Change deletion, Change insertion)
    {
        // An insertion at either edge of a deletion is usually the other
        // half of a replacement: the new block goes where the old one sat.
        // Keeping both the deletion and the insertion apart would write two
        // blocks where one is meant. Combining them writes the replacement.
        return deletion.SideLength == 0 && deletion.BaseLength > 0
            && insertion.BaseLength == 0
            && (insertion.BaseStart == deletion.BaseStart || insertion.BaseStart == deletion.BaseEnd);
    }

    private static List<string> Apply(
        IReadOnlyList<string> baseLines,
        IReadOnlyList<string> side,
        List<Change> changes,
        int from,
        int toExclusive,
        int low,
        int high)
    {
        var result = new List<string>();
        var position = low;
        for (var k = from; k < toExclusive; k++)
        {
            var change = changes[k];
            Copy(result, baseLines, position, change.BaseStart);
            Copy(result, side, change.SideStart, change.SideEnd);
            position = change.BaseEnd;
        }

        Copy(result, baseLines, position, high);
        return result;
    }

    /// <summary>
    /// Nothing is added when from is at or past toExclusive, so empty or reversed ranges are
    /// harmless.
    /// </summary>
    private static void Copy(List<string> target, IReadOnlyList<string> source, int from, int toExclusive)
    {
        for (var k = from; k < toExclusive; k++)
        {
            target.Add(source[k]);
        }
    }

    private static List<string> Slice(IReadOnlyList<string> source, int from, int toExclusive)
    {
        var result = new List<string>();
        Copy(result, source, from, toExclusive);
        return result;
    }

    private readonly record struct Change(int BaseStart, int BaseLength, int SideStart, int SideLength)
    {
        public int BaseEnd => BaseStart + BaseLength;
        public int SideEnd => SideStart + SideLength;
    }
}
