using PrineVik.Core.Diff;

namespace PrineVik.Core.Text;

/// <summary>
/// A line with its tabs expanded to tab stops, and the mapping between source indexes and display
/// columns.
/// </summary>
public sealed class TabExpansion
{
    // _columns[i] is the display column of source index i; one extra entry holds the width.
    private readonly int[] _columns;

    private TabExpansion(string text, int[] columns)
    {
        Text = text;
        _columns = columns;
    }

    /// <summary>The line with every tab replaced by spaces up to the next tab stop.</summary>
    public string Text { get; }

    /// <summary>The line has no tab, so indexes and columns are the same.</summary>
    public bool IsIdentity { get; private init; }

    /// <summary>Expands the tabs of <paramref name="text"/> to stops every <paramref name="tabSize"/> columns.</summary>
    public static TabExpansion Of(string text, int tabSize)
    {
        ArgumentNullException.ThrowIfNull(text);
        tabSize = Math.Max(1, tabSize);
        int[] columns = new int[text.Length + 1];
        if (!text.Contains('\t'))
        {
            for (int i = 0; i <= text.Length; i++) columns[i] = i;
            return new TabExpansion(text, columns) { IsIdentity = true };
        }

        var builder = new System.Text.StringBuilder(text.Length + 16);
        for (int i = 0; i < text.Length; i++)
        {
            columns[i] = builder.Length;
            if (text[i] == '\t')
                builder.Append(' ', tabSize - builder.Length % tabSize);
            else
                builder.Append(text[i]);
        }

        columns[text.Length] = builder.Length;
        return new TabExpansion(builder.ToString(), columns);
    }

    /// <summary>Maps ranges of the source line to the display columns they cover.</summary>
    public IReadOnlyList<TextRange> Map(IReadOnlyList<TextRange> ranges)
    {
        ArgumentNullException.ThrowIfNull(ranges);
        if (IsIdentity) return ranges;
        var mapped = new TextRange[ranges.Count];
        for (int i = 0; i < ranges.Count; i++)
        {
            int start = _columns[Math.Clamp(ranges[i].Start, 0, _columns.Length - 1)];
            int end = _columns[Math.Clamp(ranges[i].End, 0, _columns.Length - 1)];
            mapped[i] = new TextRange(start, end - start);
        }

        return mapped;
    }

    /// <summary>The source index shown at a display column; a column inside a tab maps to the tab.</summary>
    public int Index(int displayColumn)
    {
        if (IsIdentity) return displayColumn;
        int index = Array.BinarySearch(_columns, displayColumn);
        return index >= 0 ? index : Math.Max(0, ~index - 1);
    }
}
