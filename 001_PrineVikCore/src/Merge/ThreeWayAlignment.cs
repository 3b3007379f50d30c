using PrineVik.Core.Diff;
using PrineVik.Core.Model;

namespace PrineVik.Core.Merge;

/// <summary>
/// Joins the two deltas of a three-way merge: <c>base → file1</c> and <c>base → file2</c> into
/// rows for the side-by-side view.
///
/// Every row of the base is always pinned to its own number, and insertions appear, together
/// with their own line number, exactly where each file places them. Insertions that both files
/// place after the same base line are paired up in order.
/// </summary>
public static class ThreeWayAlignment
{
    /// <summary>
    /// Walks the union of base lines from both deltas in ascending order, so a base line present in
    /// only one delta still gets a row with the other side empty.
    /// </summary>
    public static IReadOnlyList<ThreeWayRow> Align(
        IReadOnlyList<DiffRow> left, IReadOnlyList<DiffRow> right)
    {
        ArgumentNullException.ThrowIfNull(left);
        ArgumentNullException.ThrowIfNull(right);
        // Each layout maps base line numbers to indices in its own delta, and every row stores
        // those indices alongside the delta row.
        var l = Layout.Of(left);
        var r = Layout.Of(right);

        // This is only a starting capacity; insertions paired from both sides can make the list
        // longer.
        var rows = new List<ThreeWayRow>(Math.Max(left.Count, right.Count));
        void Pair(IReadOnlyList<int> fromLeft, IReadOnlyList<int> fromRight)
        {
            // Uneven insertion counts are padded with null on the shorter side. For example, 3
            // left and 1 right insertions give 3 rows, and the right side is empty in rows 2 and
            // 3.
            for (var k = 0; k < Math.Max(fromLeft.Count, fromRight.Count); k++)
            {
                var fl = k < fromLeft.Count ? (int?)fromLeft[k] : null;
                var fr = k < fromRight.Count ? (int?)fromRight[k] : null;
                rows.Add(new ThreeWayRow(fl, fl is { } ii ? left[ii] : null,
                                         fr, fr is { } jj ? right[jj] : null));
            }
        }

        // Insertions before the first base line are keyed to 0, so they are emitted before any
        // base row.
        Pair(l.InsertedAfter(0), r.InsertedAfter(0));
        foreach (var b in l.Lines.Union(r.Lines).Order())
        {
            var i = l.At(b);
            var j = r.At(b);
            rows.Add(new ThreeWayRow(i, i is { } ii ? left[ii] : null,
                                     j, j is { } jj ? right[jj] : null));
            Pair(l.InsertedAfter(b), r.InsertedAfter(b));
        }
        return rows;
    }

    /// <summary>
    /// One document laid out by base line: where each base line is and which insertions stand
    /// after it. An insertion at the very beginning is keyed to line 0 and thus appears before
    /// the first row.
    /// </summary>
    private sealed class Layout
    {
        public static Layout Of(IReadOnlyList<DiffRow> rows)
        {
            var layout = new Layout();
            var anchor = 0;
            for (var k = 0; k < rows.Count; k++)
                if (rows[k].OldLine is { } b)
                {
                    // If a base line occurs twice in a delta, its last index wins, but Lines still
                    // lists it twice.
                    layout._at[b] = k;
                    layout.Lines.Add(b);
                    // An insertion belongs to the most recent base line seen, which is 0 until the
                    // first base line appears.
                    anchor = b;
                }
                else
                {
                    if (!layout._after.TryGetValue(anchor, out var list))
                        layout._after[anchor] = list = [];
                    list.Add(k);
                }
            return layout;
        }

        private readonly Dictionary<int, int> _at = [];
        private readonly Dictionary<int, List<int>> _after = [];
        public List<int> Lines { get; } = [];
        public int? At(int line) => _at.TryGetValue(line, out var k) ? k : null;
        public IReadOnlyList<int> InsertedAfter(int line) => _after.TryGetValue(line, out var list) ? list : [];
    }
}
