/*
 * Builds WPF glyph runs for slices of a line and draws every character at the same cell width
 * taken from the metrics. Glyph indices are cached per line key, and advance arrays are cached per
 * slice length. Reset swaps the metrics and clears both caches, so it has to run whenever the
 * font, size or cell width changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PrineVik.App.Controls;

// Glyph indices and monospace advances, computed once per text and shape across pane repaints.
public sealed class GlyphLines(DiffMetrics metrics)
{
    private DiffMetrics _metrics = metrics ?? throw new ArgumentNullException(nameof(metrics));
    private readonly Dictionary<int, ushort[]> _indices = [];
    private readonly Dictionary<int, double[]> _advances = [];

    public void Reset(DiffMetrics metrics)
    {
        _metrics = metrics ?? throw new ArgumentNullException(nameof(metrics));
        _indices.Clear();
        _advances.Clear();
    }

    // Null when the segment cannot be shaped. Slice bounds must be validated before the
    // ArraySegment is built.
    public GlyphRun? Run(int lineKey, string text, int start, int length, Point origin)
    {
        // Empty slices and starts outside the text give no run. An over-long length is clipped:
        // start 8 with length 10 on a 12-character text becomes length 4.
        if (length <= 0 || start < 0 || start >= text.Length)
        {
            return null;
        }
        length = Math.Min(length, text.Length - start);
        if (length <= 0)
        {
            return null;
        }
        ushort[] indices = IndicesFor(lineKey, text);
        double[] advances = AdvancesOf(length);
        try
        {
            return new GlyphRun(
                _metrics.Glyphs,
                bidiLevel: 0,
                isSideways: false,
                renderingEmSize: _metrics.EmSize,
                pixelsPerDip: (float)_metrics.PixelsPerDip,
                glyphIndices: new ArraySegment<ushort>(indices, start, length),
                baselineOrigin: origin,
                advanceWidths: advances,
                glyphOffsets: null,
                characters: null,
                deviceFontName: null,
                clusterMap: null,
                caretStops: null,
                language: null);
        }
        catch (ArgumentException)
        {
            // An invalid argument from the GlyphRun constructor is reported as null, the same as
            // the unshapeable case.
            return null;
        }
    }

    private ushort[] IndicesFor(int lineKey, string text)
    {
        // A cached array is reused only when the key matches and its length equals the text's
        // length.
        if (_indices.TryGetValue(lineKey, out ushort[]? cached) && cached.Length == text.Length)
        {
            return cached;
        }
        var indices = new ushort[text.Length];
        IDictionary<int, ushort> map = _metrics.Glyphs.CharacterToGlyphMap;
        for (int i = 0; i < text.Length; i++)
        {
            // Characters the font cannot map get glyph 0.
            indices[i] = map.TryGetValue(text[i], out ushort glyph) ? glyph : (ushort)0;
        }
        _indices[lineKey] = indices;
        return indices;
    }

    private double[] AdvancesOf(int length)
    {
        if (_advances.TryGetValue(length, out double[]? cached))
        {
            return cached;
        }
        var advances = new double[length];
        // Every advance is one cell wide, which is what makes the run monospace.
        Array.Fill(advances, _metrics.Cell);
        _advances[length] = advances;
        return advances;
    }
}
