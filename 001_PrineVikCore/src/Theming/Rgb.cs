using System.Globalization;

namespace PrineVik.Core.Theming;

/// <summary>
/// A colour, dependency free. The settings store colours as text (#RRGGBB) and UI-25
/// names the relative luminance test that decides how the controls are drawn; both go
/// through here so the maths and the rounding can only live in one place.
/// </summary>
public readonly record struct Rgb(byte R, byte G, byte B)
{
    /// <summary>
    /// Above this the contrasting foreground is black, at or below it white (UI-25).
    /// It is the luminance at which black and white give about the same contrast.
    /// </summary>
    public const double BlackWinsAbove = 0.179;

    /// <summary>
    /// Accepts exactly six hex digits, with an optional leading '#' and surrounding spaces, in
    /// either case. For example, "#1E1E1E" gives (30,30,30). Three-digit or eight-digit forms
    /// return fallback.
    /// </summary>
    public static Rgb Parse(string value, Rgb fallback)
    {
        if (string.IsNullOrWhiteSpace(value))
            return fallback;

        var text = value.Trim().TrimStart('#');
        if (text.Length != 6)
            return fallback;

        return int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var packed)
            ? new Rgb((byte)((packed >> 16) & 0xff), (byte)((packed >> 8) & 0xff), (byte)(packed & 0xff))
            : fallback;
    }

    /// <summary>
    /// WCAG relative luminance: the channels are linearised with the sRGB transfer
    /// curve and weighted green first, so that white is 1 and black is 0.
    /// </summary>
    public double Luminance
    {
        get
        {
            static double Channel(byte value)
            {
                var c = value / 255.0;

                // The sRGB transfer curve: channels at or below 0.03928 are linear, and above it
                // the 2.4 power applies.
                return c <= 0.03928
                    ? c / 12.92
                    : Math.Pow((c + 0.055) / 1.055, 2.4);
            }

            return 0.2126 * Channel(R) + 0.7152 * Channel(G) + 0.0722 * Channel(B);
        }
    }

    /// <summary>Whether the black foreground should be used on this background.</summary>
    public bool IsLight => Luminance > BlackWinsAbove;

    /// <summary>
    /// The contrast ratio between two colours, 1 to 21 (UI-25). NFR-04 asks that no
    /// one colour should carry meaning alone, by pairing it with an attribute; this is
    /// the measure a test holds that pairing to.
    /// </summary>
    public static double Contrast(Rgb a, Rgb b)
    {
        var light = a.Luminance;
        var dark = b.Luminance;

        // The brighter luminance always goes on top, so the argument order does not matter. Black
        // on white gives 1.05 / 0.05 = 21.
        return light < dark
            ? (dark + 0.05) / (light + 0.05)
            : (light + 0.05) / (dark + 0.05);
    }

    /// <summary>
    /// This colour with every channel multiplied by <paramref name="factor"/> and
    /// clamped to 0..255.
    /// </summary>
    public Rgb Scaled(double factor) => new(
        (byte)Math.Clamp(R * factor, 0, 255),
        (byte)Math.Clamp(G * factor, 0, 255),
        (byte)Math.Clamp(B * factor, 0, 255));

    public override string ToString() => $"#{R:X2}{G:X2}{B:X2}";
}
