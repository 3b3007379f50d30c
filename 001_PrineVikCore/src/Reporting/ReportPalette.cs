using System.Globalization;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Settings;
using PrineVik.Core.Theming;

namespace PrineVik.Core.Reporting;

/// <summary>
/// Resolves the colour settings that drive a report's feedback highlights.
/// </summary>
/// <remarks>
/// <para>
/// Reuses <see cref="ColourSettings"/>, so a report and the app resolve the same
/// colours for the same status. An unparseable value falls back to its default
/// rather than throwing, because settings are hand-editable text.
/// </para>
/// </remarks>
internal sealed class ReportPalette
{
    /// <summary>
    /// One shared instance of the defaults; both a null settings argument and every unparseable
    /// colour fall back to its values.
    /// </summary>
    private static readonly ColourSettings Defaults = new();

    /// <summary>The page palette resolved from the same settings, built on first use.</summary>
    private ChangePalette? _dark;

    /// <param name="settings">The colour settings to resolve; <see langword="null"/> falls back to the defaults.</param>
    /// <param name="dark">Render the dark page counterparts instead of the configured highlights.</param>
    public ReportPalette(ColourSettings? settings, bool dark = false)
    {
        IsDark      = dark;
        _colours    = settings ?? Defaults;
    }

    private readonly ColourSettings _colours;

    /// <summary>Whether this palette renders dark-theme colours.</summary>
    public bool IsDark { get; }

    /// <summary>Highlight for a pure addition.</summary>
    public string New => Shade(Normalise(_colours.NewHighlight, Defaults.NewHighlight), p => p.New);

    /// <summary>Highlight for a modification.</summary>
    public string Modified => Shade(Normalise(_colours.ModifiedHighlight, Defaults.ModifiedHighlight), p => p.Modified);

    /// <summary>Highlight for a deletion.</summary>
    public string Deleted => Shade(Normalise(_colours.DeletedHighlight, Defaults.DeletedHighlight), p => p.Deleted);

    /// <summary>Highlight for an empty side of a line that exists only on one side.</summary>
    public string Empty => Shade(Normalise(_colours.EmptyHighlight, Defaults.EmptyHighlight), p => p.Empty);

    /// <summary>Highlight for a line excluded from the comparison.</summary>
    public string Excluded => Shade(Normalise(_colours.ExclusionHighlight, Defaults.ExclusionHighlight), p => p.Excluded);

    /// <summary>The page's foreground ink.</summary>
    public string Ink => Hex(Page.Foreground);

    /// <summary>Whether a <see cref="LineChangeKind.Modified"/> line is underlined as well.</summary>
    public bool UnderlineModifications => _colours.HighlightLineModification;

    /// <summary>The highlight for a diff line kind, or <see langword="null"/> when it carries none.</summary>
    public string? ForKind(LineChangeKind kind) => kind switch
    {
        LineChangeKind.Added    => New,
        LineChangeKind.Deleted  => Deleted,
        LineChangeKind.Modified => Modified,
        _                       => null,
    };

    /// <summary>The highlight for a change status, or <see langword="null"/> when it carries none.</summary>
    public string? ForStatus(ChangeStatus status) => status switch
    {
        ChangeStatus.New                       => New,
        ChangeStatus.Modified                  => Modified,
        ChangeStatus.Deleted                   => Deleted,
        ChangeStatus.RenamedModified           => Modified,
        _                                      => null,
    };

    /// <summary>One column's colour, light or dark.</summary>
    private string Shade(string light, Func<ChangePalette, Rgb> pick)
        => IsDark ? Hex(pick(Page)) : light;

    /// <summary>The page resolution of the same settings, built on first use.</summary>
    private ChangePalette Page => _dark ??= new(_colours with
    {
        NewHighlight        = Normalise(_colours.NewHighlight,        Defaults.NewHighlight),
        ModifiedHighlight   = Normalise(_colours.ModifiedHighlight,   Defaults.ModifiedHighlight),
        DeletedHighlight    = Normalise(_colours.DeletedHighlight,    Defaults.DeletedHighlight),
        EmptyHighlight      = Normalise(_colours.EmptyHighlight,      Defaults.EmptyHighlight),
        ExclusionHighlight  = Normalise(_colours.ExclusionHighlight,  Defaults.ExclusionHighlight),
    }, IsDark);

    /// <summary>
    /// Relies on the colour type's string form being the same "#RRGGBB" shape the renderers parse
    /// back.
    /// </summary>
    private static string Hex(Rgb colour) => colour.ToString();

    /// <summary>
    /// Channel values, 0-255, of a normalised <c>#RRGGBB</c> value.
    /// </summary>
    public static (byte R, byte G, byte B) Components(string hex)
    {
        // A malformed value falls back to the default empty highlight, so the three two-digit
        // slices below always parse and this never throws on bad input.
        string normalised = Normalise(hex, Defaults.EmptyHighlight);
        return (Component(normalised, 1), Component(normalised, 3), Component(normalised, 5));
    }

    /// <summary>
    /// Offsets 1, 3 and 5 skip the leading '#'; each slice is two hex digits, so a value of
    /// "#1A2B3C" yields (26, 43, 60).
    /// </summary>
    private static byte Component(string hex, int offset)
        => byte.Parse(hex.AsSpan(offset, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);

    /// <summary>
    /// Accepts <c>#RGB</c> or <c>#RRGGBB</c>; anything else is the fallback. Emits the
    /// upper-case <c>#RRGGBB</c> shape every renderer parses back.
    /// </summary>
    private static string Normalise(string? value, string fallback)
    {
        // Only the two shapes "#RGB" and "#RRGGBB" pass; null, empty or any other length returns
        // the fallback.
        if (value is not { Length: 4 or 7 } || value[0] != '#')
        {
            return fallback;
        }

        foreach (char character in value.AsSpan(1))
        {
            if (!char.IsAsciiHexDigit(character))
            {
                return fallback;
            }
        }

        // Short form doubles each digit, so "#a1f" becomes "#AA11FF"; upper-casing keeps palette
        // entries comparable with ordinal string equality.
        return value.Length == 7
            ? value.ToUpperInvariant()
            : $"#{value[1]}{value[1]}{value[2]}{value[2]}{value[3]}{value[3]}".ToUpperInvariant();
    }
}
