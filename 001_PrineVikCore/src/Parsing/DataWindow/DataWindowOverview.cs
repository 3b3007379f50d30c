/*
 * Condenses the statements of a DataWindow source into one summary node that is kept out of
 * navigation and counts. Each (section, statement) pair is classified by the section text before
 * its first dot. Datawindow and table attributes are merged, band sections are listed with their
 * heights, and other statements carrying a band attribute are counted as presentation objects. The
 * collected values are then written as fixed summary lines, with "(unset)" or "(none)" where
 * nothing was found.
 */
using PrineVik.Core.Model;

namespace PrineVik.Core.Parsing.DataWindow;

internal static class DataWindowOverview
{
    public static HierarchyNode Summarise(IEnumerable<(string Section, string Statement)> statements)
    {
        HierarchyNode node = new(NodeKind.KeyFeatures, "DataWindow Overview", "keyfeatures")
        {
            IncludeInNavigationAndCounts = false
        };
        Dictionary<string, string> dataWindow = new(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> table = new(StringComparer.OrdinalIgnoreCase);
        List<string> bands = [];
        List<string> columns = [];
        string? retrieve = null;
        int presentationObjects = 0;

        foreach ((string section, string statement) in statements)
        {
            // Sections are compared lowercased. For example, a section "Header.2" has block
            // "header" and is listed as "header.2 height=…", using the full lowercased name.
            string normalisedSection = section.ToLowerInvariant();
            int dot = normalisedSection.IndexOf('.', StringComparison.Ordinal);
            string block = dot < 0 ? normalisedSection : normalisedSection[..dot];
            IReadOnlyDictionary<string, string> attributes = AttributeReader.Read(statement);
            if (block == "datawindow")
            {
                foreach ((string key, string value) in attributes)
                {
                    dataWindow.TryAdd(key, value);
                }
            }
            else if (block == "table")
            {
                foreach ((string key, string value) in attributes)
                {
                    table.TryAdd(key, value);
                }

                // Each table statement overwrites retrieve, so the last one wins, even when it has
                // no retrieve attribute and sets the value back to null. The merged table
                // attributes keep their first value instead.
                retrieve = attributes.GetValueOrDefault("retrieve");
                foreach (string name in ColumnNames(statement))
                {
                    columns.Add(name);
                }
            }
            else if (block is "detail" or "summary" or "footer" or "trailer" or "header")
            {
                bands.Add($"{normalisedSection} height={attributes.GetValueOrDefault("height", "?")}");
            }
            else if (attributes.ContainsKey("band"))
            {
                presentationObjects++;
            }
        }

        node.AddLine($"processing: {dataWindow.GetValueOrDefault("processing", "(unset)")}", null);
        node.AddLine($"units: {dataWindow.GetValueOrDefault("units", "(unset)")}", null);
        node.AddLine($"columns: {columns.Count}", null);
        if (columns.Count > 0)
        {
            node.AddLine($"column names: {string.Join(", ", columns)}", null);
        }

        node.AddLine($"bands: {(bands.Count == 0 ? "(none)" : string.Join(", ", bands))}", null);
        node.AddLine($"presentation objects: {presentationObjects.ToString(System.Globalization.CultureInfo.InvariantCulture)}", null);
        node.AddLine($"update table: {table.GetValueOrDefault("update", "(unset)")}", null);
        node.AddLine($"retrieve: {(retrieve is null ? "(none)" : Condense(retrieve))}", null);
        return node;
    }

    private static IEnumerable<string> ColumnNames(string tableStatement)
    {
        foreach (DataWindowAttribute attribute in AttributeReader.ReadAll(tableStatement).Where(attribute => string.Equals(attribute.Name, "column", StringComparison.OrdinalIgnoreCase)))
        {
            // The column's raw value is its own parenthesised list, and prefixing "column=" gives
            // ReadAll a statement whose first '(' opens that list. For example, the raw value
            // "(type=long name=id)" yields the name id. Columns without a name attribute are
            // skipped.
            IReadOnlyDictionary<string, string> columnAttributes = AttributeReader.Read("column=" + attribute.RawValue);
            if (columnAttributes.TryGetValue("name", out string? name))
            {
                yield return name;
            }
        }
    }

    private static string Condense(string sql)
    {
        // Line breaks and tabs become single spaces and repeated spaces are collapsed, so
        // multi-line SQL fits on one summary line. Anything past 200 characters is cut and marked
        // with an ellipsis.
        string condensed = string.Join(' ', sql.Split(['\r', '\n', '\t'], StringSplitOptions.RemoveEmptyEntries).Select(part => part.Trim()));
        while (condensed.Contains("  ", StringComparison.Ordinal))
        {
            condensed = condensed.Replace("  ", " ", StringComparison.Ordinal);
        }

        return condensed.Length <= 200 ? condensed : condensed[..200] + "…";
    }
}
