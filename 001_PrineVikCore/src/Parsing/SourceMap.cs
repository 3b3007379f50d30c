using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PrineVik.Core.Model;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary>
/// A run of source lines joined into one text, with the means to map an offset in that
/// text back to its line and to its position in the whole object.
/// </summary>
internal sealed class SourceMap
{
    private readonly int _first;
    private readonly int[] _lineStarts;
    private readonly string[] _lines;
    private readonly int _objectOffset;

    public SourceMap(IReadOnlyList<string> lines, int first, int last)
    {
        _first = first;
        _lineStarts = new int[last - first + 1];
        _lines = lines.Skip(first).Take(last - first + 1).ToArray();
        var text = new StringBuilder();
        for (var i = first; i <= last; i++)
        {
            // Lines are joined with a single newline, so each line start is the previous start
            // plus its length plus one.
            if (i > first)
                text.Append('\n');
            _lineStarts[i - first] = text.Length;
            text.Append(lines[i]);
        }
        Text = text.ToString();

        for (var i = 0; i < first; i++)
            _objectOffset += lines[i].Length + 1;
    }

    public string Text { get; }

    /// <summary>The zero-based source line holding <paramref name="offset"/>.</summary>
    public int LineOf(int offset)
    {
        var index = Array.BinarySearch(_lineStarts, offset);
        // A miss gives the insertion point; one before it is the line that holds the offset, for
        // example starts 0, 5, 12 and offset 7 give line 1.
        if (index < 0)
            index = ~index - 1;
        return _first + Math.Max(0, index);
    }

    public string Slice(int start, int end) => Text[start..end];

    public int Order(int offset) => _objectOffset + offset;

    /// <summary>A node spanning the source lines <paramref name="first"/> to <paramref name="last"/>.</summary>
    public HierarchyNode Statement(NodeKind kind, string name, string key, int first, int last)
    {
        var node = new HierarchyNode(kind, name, key)
        {
            SourceStartLine = first + 1,
            SourceEndLine = last + 1,
            SourceIncludesDescendants = true,
        };
        // The range is relative to the map's first line; lines outside the map would throw.
        var lines = _lines[(first - _first)..(last - _first + 1)];
        foreach (var line in lines)
        {
            var trimmed = line.TrimEnd();
            node.AddLine(trimmed, SourceLines.CollapseWhitespaceOutsideStrings(trimmed));
        }
        // The fragment is placed at its object offset so fragments order by position in the whole
        // file.
        node.AddSourceFragment(Order(_lineStarts[first - _first]), lines);
        return node;
    }
}
