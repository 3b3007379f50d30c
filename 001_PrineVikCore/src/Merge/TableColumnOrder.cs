using PrineVik.Core.Model;

namespace PrineVik.Core.Merge;

/// <summary>
///     Reads the column order of a parsed table definition and compares column orders over the
///     columns both sides have in common.
/// </summary>
internal static class TableColumnOrder
{
    /// <summary>The table's <c>table (</c> block, if any.</summary>
    public static HierarchyNode? Table(HierarchyNode root)
    {
        // Only nodes with a real source line, 1 or above, count as the table block.
        return root.DescendantsAndSelf().FirstOrDefault(n => n.Kind == NodeKind.Table && n.SourceStartLine >= 1);
    }

    public static IReadOnlyList<string> Columns(HierarchyNode? table)
    {
        var columns = new List<string>();
        // Columns follow source position, with SourceOrder breaking ties between columns on the
        // same line; a null table gives an empty list.
        columns.AddRange((table?.DescendantsAndSelf() ?? Array.Empty<HierarchyNode>())
            .Where(n => n.Kind == NodeKind.TableColumn)
            .OrderBy(n => n.SourceStartLine).ThenBy(n => n.SourceOrder)
            .Select(n => n.Key));
        return columns;
    }

    /// <summary>
    ///     Whether <paramref name="before" /> and <paramref name="after" /> put their common columns
    ///     in a different relative order.
    /// </summary>
    public static bool Reordered(IReadOnlyList<string> before, IReadOnlyList<string> after)
    {
        var common = new HashSet<string>(before.Intersect(after, StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
        // Columns only one side has are ignored: before a,b,c and after c,a give a,c against c,a,
        // which counts as reordered.
        return !before.Where(common.Contains).SequenceEqual(after.Where(common.Contains), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    ///     The keys of the given tables and all their columns, case-insensitively.
    /// </summary>
    public static HashSet<string> Keys(params HierarchyNode[] tables)
    {
        var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // OfType skips null entries in the array, so a missing side can be passed as null.
        foreach (var table in tables.OfType<HierarchyNode>())
        {
            keys.Add(table.Key);
            foreach (var column in Columns(table))
            {
                keys.Add(column);
            }
        }

        return keys;
    }
}
