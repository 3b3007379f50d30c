/*
 * Resolves a monospace font and measures it once into lengths that the diff layout uses for cells,
 * rows and the baseline. For tries the requested family first, then a fixed list of fallbacks,
 * keeping the first one that yields a glyph typeface. It converts points to DIPs, takes the
 * advance of '0', and passes each length through Snap so it spans a whole number of device pixels
 * at the given scale. Instances never change after creation; Gutter and ColumnOffset are derived
 * from Cell and Row when asked.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace PrineVik.App.Controls;

/// <summary>
/// The font, measured once. The advance comes from '0'.
/// </summary>
public sealed class DiffMetrics
{
    /// <summary>
    /// ColumnOffset multiplies one advance by the column, so this glyph's width stands for every
    /// character.
    /// </summary>
    private const char Reference = '0';

    private DiffMetrics(Typeface typeface, GlyphTypeface glyphs, double emSize, double pixelsPerDip,
        double cell, double row, double baseline, int gutterDigits, int tabSize)
    {
        TabSize = tabSize;
        Typeface = typeface;
        Glyphs = glyphs;
        EmSize = emSize;
        PixelsPerDip = pixelsPerDip;
        Cell = cell;
        Row = row;
        Baseline = baseline;
        GutterDigits = gutterDigits;
    }

    public Typeface Typeface { get; }

    public GlyphTypeface Glyphs { get; }
    public double EmSize { get; }
    public double PixelsPerDip { get; }

    /// <summary>Advance of the monospace face, device pixel aligned.</summary>
    public double Cell { get; }

    /// <summary>Line height plus one, device pixel aligned.</summary>
    public double Row { get; }

    /// <summary>Device pixel aligned.</summary>
    public double Baseline { get; }
    public int GutterDigits { get; }
    public int TabSize { get; }

    /// <summary>Width of the line column.</summary>
    public double Gutter => Snap(GutterDigits * Cell + Row, PixelsPerDip);

    public double ColumnOffset(int column) => column * Cell;

    public static DiffMetrics For(string fontFamily, double pointSize, double pixelsPerDip, int gutterDigits = 6, int tabSize = 3)
    {
        // Non-positive sizes and gutterDigits below 1 throw, while tabSize is clamped to 1..16
        // instead of rejected.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(pointSize, 0);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(pixelsPerDip, 0);
        ArgumentOutOfRangeException.ThrowIfLessThan(gutterDigits, 1);

        if (!TryResolve(fontFamily, out Typeface typeface, out GlyphTypeface? glyphs) || glyphs is null)
        {
            throw new InvalidOperationException("No monospace face on this machine could be opened.");
        }

        // Converts points to DIPs at 96 per inch over 72 points per inch, so 12 pt gives 16.
        double emSize = pointSize * 96.0 / 72.0;

        // AdvanceWidths are in em units; if the face has no '0', the advance falls back to 0.6 em.
        double advance = glyphs.CharacterToGlyphMap.TryGetValue(Reference, out ushort glyph)
            ? glyphs.AdvanceWidths[glyph]
            : 0.6;

        double cell = Snap(advance * emSize, pixelsPerDip);
        // Example with Height 1.17, emSize 16 at 1.5x: 18.72 + 1 = 19.72 DIP, which is 29.58 px,
        // rounds to 30 px and gives 20 DIP.
        double row = Snap((glyphs.Height * emSize) + 1, pixelsPerDip);
        double baseline = Snap(glyphs.Baseline * emSize, pixelsPerDip);

        return new DiffMetrics(typeface, glyphs, emSize, pixelsPerDip, cell, row, baseline,
            gutterDigits, Math.Clamp(tabSize, 1, 16));
    }

    public static double Snap(double length, double pixelsPerDip)
    {
        // Rounds to whole device pixels, away from zero on ties, and never below one pixel. For
        // example, 9.7 DIP at 1.25x is 12.125 px, which rounds to 12 px and returns 9.6.
        double pixels = Math.Round(length * pixelsPerDip, MidpointRounding.AwayFromZero);
        return Math.Max(1, pixels) / pixelsPerDip;
    }

    public GuidelineSet Hairline(double x, double y)
    {
        var set = new GuidelineSet([x], [y]);
        // The set is frozen, so it cannot be changed after it is returned.
        set.Freeze();
        return set;
    }

    public double Snapped(double length) => Snap(length, PixelsPerDip);

    private static bool TryResolve(string fontFamily, out Typeface typeface, out GlyphTypeface? glyphs)
    {
        foreach (string candidate in Candidates(fontFamily))
        {
            typeface = new Typeface(new FontFamily(candidate), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

            if (typeface.TryGetGlyphTypeface(out glyphs))
            {
                return true;
            }
        }

        // This typeface comes back with null glyphs, and For throws in that case.
        typeface = new Typeface("Consolas");
        glyphs = null;
        return false;
    }

    private static IEnumerable<string> Candidates(string fontFamily)
    {
        // A blank requested family is skipped, and the built-in names are tried in the order
        // given.
        if (!string.IsNullOrWhiteSpace(fontFamily))
        {
            yield return fontFamily;
        }

        yield return "Cascadia Mono";
        yield return "Consolas";
        yield return "Courier New";
        yield return "Lucida Console";
    }

    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator whatever the machine's locale.
    /// </summary>
    public override string ToString() => string.Create(CultureInfo.InvariantCulture,
        $"cell {Cell:F4} row {Row:F4} baseline {Baseline:F4} at {PixelsPerDip:F2}x");
}
