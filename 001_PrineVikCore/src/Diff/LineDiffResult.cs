namespace PrineVik.Core.Diff;

/// <summary>The aligned rows of a line diff, with how many lines were added, deleted and modified.</summary>
public sealed record LineDiffResult(IReadOnlyList<DiffRow> Rows, int Added, int Deleted, int Modified)
{
    /// <summary>The diff of two empty texts.</summary>
    public static LineDiffResult Empty { get; } = new([], 0, 0, 0);

    /// <summary>Any row differs.</summary>
    public bool HasChanges => Added + Deleted + Modified > 0;

    /// <summary>
    /// Groups the changed rows into hunks, each with up to <paramref name="context"/> unchanged rows
    /// around it; changes closer than twice the context share a hunk.
    /// </summary>
    public IReadOnlyList<DiffHunk> ToHunks(int context)
    {
        context = Math.Clamp(context, 0, Rows.Count);
        List<DiffHunk> hunks = [];
        int index = 0;
        // Old and new lines in the rows before `counted`; hunks start further on each time.
        int counted = 0, oldBefore = 0, newBefore = 0;
        while (index < Rows.Count)
        {
            if (Rows[index].Kind == LineChangeKind.Unchanged)
            {
                index++;
                continue;
            }

            int start = Math.Max(0, index - context);
            int last = index;
            for (int next = index + 1; next < Rows.Count && next <= last + 2 * context + 1; next++)
            {
                if (Rows[next].Kind != LineChangeKind.Unchanged)
                    last = next;
            }

            int end = Math.Min(Rows.Count, last + context + 1);
            for (; counted < start; counted++)
            {
                if (Rows[counted].OldLine is not null) oldBefore++;
                if (Rows[counted].NewLine is not null) newBefore++;
            }

            hunks.Add(Hunk(start, end, oldBefore, newBefore));
            index = end;
        }

        return hunks;
    }

    private DiffHunk Hunk(int start, int end, int oldBefore, int newBefore)
    {
        List<DiffRow> rows = [];
        int oldLength = 0, newLength = 0;
        for (int i = start; i < end; i++)
        {
            rows.Add(Rows[i]);
            if (Rows[i].OldLine is not null) oldLength++;
            if (Rows[i].NewLine is not null) newLength++;
        }

        // An empty side is placed after the line it follows, as unified diffs write it.
        return new DiffHunk(
            oldLength == 0 ? oldBefore : oldBefore + 1,
            oldLength,
            newLength == 0 ? newBefore : newBefore + 1,
            newLength,
            rows);
    }
}

/// <summary>One hunk of a unified diff: a run of rows with the line ranges they cover on each side.</summary>
public sealed record DiffHunk(int OldStart, int OldLength, int NewStart, int NewLength, IReadOnlyList<DiffRow> Rows)
{
    /// <summary>The hunk's unified-diff header, <c>@@ -a,b +c,d @@</c>.</summary>
    public string Header => $"@@ -{OldStart},{OldLength} +{NewStart},{NewLength} @@";
}
