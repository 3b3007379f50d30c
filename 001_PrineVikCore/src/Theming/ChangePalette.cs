using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Settings;
using PrineVik.Core.Syntax;

namespace PrineVik.Core.Theming;

/// <summary>
/// The colours for one side by side comparison, chosen by their meaning and
/// never by their place in a list. A change is two colours at once: a strong one behind
/// the whole line and a deeper one behind the words that changed inside it — unless the
/// person chose differently, because accessibility is not a luxury they should have to
/// ask for (NFR-04).
/// </summary>
public sealed class ChangePalette
{
    /// <summary>
    /// Picks every colour once, at construction; all members are fixed afterwards. A null dark
    /// takes the page shade from the syntax theme, so only SyntaxTheme.Dark counts as dark.
    /// </summary>
    public ChangePalette(ColourSettings colours, bool? dark = null)
    {
        ArgumentNullException.ThrowIfNull(colours);

        // An explicit dark wins over the theme. This lets a System theme be drawn dark or light as
        // the caller decides.
        var isDark = dark ?? colours.SyntaxTheme == SyntaxTheme.Dark;

        Background = isDark ? new Rgb(30, 30, 30) : new Rgb(255, 255, 255);
        Foreground = isDark ? new Rgb(220, 220, 220) : new Rgb(0, 0, 0);
        Gutter = isDark ? new Rgb(37, 37, 37) : new Rgb(245, 245, 245);
        GutterText = new Rgb(128, 128, 128);
        Separator = new Rgb(176, 176, 176);

        Edited = isDark ? new Rgb(34, 44, 58) : new Rgb(220, 230, 245);
        UnderlineModifications = colours.HighlightLineModification;

        // The base syntax table has to exist before the overrides below, because each override
        // falls back to the base colour for its token. Then the row colours are tested against the
        // finished tables.
        _syntax = BuildSyntax(Resolve(colours.SyntaxTheme, isDark));
        foreach (var (token, colour) in colours.SyntaxColours)
        {
            // A token name that is not a TokenClass is skipped without error. A colour that does
            // not parse keeps the current colour of that token.
            if (Enum.TryParse(token, ignoreCase: true, out TokenClass parsed))
                _syntax[parsed] = Rgb.Parse(colour, _syntax.GetValueOrDefault(parsed, Foreground));
        }

        // A colouring per language, resolved once. Where no language is set, or it does
        // not name one we recognise, the base set above is exactly what it was before.
        foreach (var (language, colours_) in colours.LanguageSyntaxColours)
        {
            // A blank language or an empty table adds nothing. A language is stored only if at
            // least one of its tokens parses.
            if (string.IsNullOrWhiteSpace(language) || colours_.Count == 0)
                continue;

            var resolved = new Dictionary<TokenClass, Rgb>();
            foreach (var (token, colour) in colours_)
            {
                // Unparsable per-language colours fall back to the base table's colour for that
                // token. They do not fall back to an earlier language's colour.
                if (Enum.TryParse(token, ignoreCase: true, out TokenClass parsed))
                    resolved[parsed] = Rgb.Parse(colour, _syntax.GetValueOrDefault(parsed, Foreground));
            }

            // Keys are trimmed here. The dictionary ignores case, so "SQL " and "sql" share one
            // entry, and the later one wins.
            if (resolved.Count > 0)
                _byLanguage[language.Trim()] = resolved;
        }

        // An empty or malformed setting keeps the built-in light colour. The dark conversion below
        // is then applied to whichever one survives.
        var defaultNew = Rgb.Parse(colours.NewHighlight, DefaultNew);
        var defaultModified = Rgb.Parse(colours.ModifiedHighlight, DefaultModified);
        var defaultDeleted = Rgb.Parse(colours.DeletedHighlight, DefaultDeleted);
        var defaultEmpty = Rgb.Parse(colours.EmptyHighlight, DefaultEmpty);
        var defaultExcluded = Rgb.Parse(colours.ExclusionHighlight, DefaultExcluded);

        // On a dark page each configured row colour becomes a dim row of the same hue.
        // See ForDarkPage.
        New = isDark ? ForDarkPage(defaultNew) : defaultNew;
        // This runs after all syntax tables are filled, because ForDarkPage checks readability
        // against them.
        Modified = isDark ? ForDarkPage(defaultModified) : defaultModified;
        Deleted = isDark ? ForDarkPage(defaultDeleted) : defaultDeleted;
        Empty = isDark ? ForDarkPage(defaultEmpty) : defaultEmpty;
        Excluded = isDark ? ForDarkPage(defaultExcluded) : defaultExcluded;

        // The word *inside* a changed line is a third level, deeper than the whole
        // line: it is what tells the eye which words were touched.
        InlineNew = Emphasise(New, isDark);
        InlineDeleted = Emphasise(Deleted, isDark);
        InlineModified = Emphasise(Modified, isDark);
    }

    // The grey a row's dimmest channel is set to on a dark page.
    private const byte DarkFloor = 42;

    // The largest spread between the brightest and dimmest channel a dark row keeps.
    private const int DarkChroma = 48;

    /// <summary>
    /// The row to paint on a dark background for a configured line colour. Every channel
    /// is moved by the same amount so the dimmest one lands on <see cref="DarkFloor"/>,
    /// and the spread between channels is scaled down to at most <see cref="DarkChroma"/>,
    /// which keeps the hue while keeping the row dark.
    /// </summary>
    private Rgb ForDarkPage(Rgb highlight)
    {
        // Worked example with the default new colour (221,245,221): low is 221, chroma is 24, so
        // gain stays 1 and the row becomes (42,66,42). The default deleted colour (251,221,221)
        // becomes (72,42,42).
        var low = Math.Min(highlight.R, Math.Min(highlight.G, highlight.B));
        var chroma = Math.Max(highlight.R, Math.Max(highlight.G, highlight.B)) - low;

        // A colour whose channels are already close together keeps its spread as it is.
        var gain = chroma > DarkChroma ? (double)DarkChroma / chroma : 1.0;

        // Each channel keeps its offset above the dimmest one, times gain, and is rounded. With
        // chroma 96 the gain is 0.5, so a channel 96 above low lands on 42+48=90.
        byte Lift(byte channel) => (byte)Math.Clamp(
            Math.Round(DarkFloor + (channel - low) * gain), 0, 255);

        var pastel = new Rgb(Lift(highlight.R), Lift(highlight.G), Lift(highlight.B));

        // Scaling back toward black, so a user with a very light custom colour cannot be
        // left with a row the syntax colours wash out on.
        var attempt = pastel;
        // There are at most eight darkening steps of 0.92 each, about 0.51 in total. If none of
        // them is readable, the undarkened pastel is returned.
        for (var i = 0; i < 8; i++)
        {
            if (Readable(attempt))
                return attempt;

            // Scaled truncates rather than rounds. For example, 66 × 0.92 = 60.72 becomes 60.
            attempt = attempt.Scaled(0.92);
        }

        return pastel;
    }

    /// <summary>
    /// One step deeper than a line colour, still readable on top of it — unless that
    /// would fail, in which case the line colour alone is the safer answer.
    /// </summary>
    private Rgb Emphasise(Rgb row, bool isDark)
    {
        // Light rows are darkened, and the factors tried are 0.75, 0.78 … 0.96. Dark rows are
        // brightened, from 1.35 down to 1.07.
        var scale = isDark ? 1.35 : 0.75;

        var attempt = row;
        for (var i = 0; i < 8; i++)
        {
            var candidate = isDark ? scale - i * 0.04 : scale + i * 0.03;
            var emphasised = row.Scaled(candidate);

            if (Readable(emphasised))
                return emphasised;
        }

        // This is reached only when no factor gave a readable colour, and it returns the row
        // colour.
        return Readable(attempt) ? attempt : row;
    }

    /// <summary>
    /// Whether every syntax colour, in the base colouring and in each language's, keeps a
    /// contrast of at least 3 to 1 on this background.
    /// </summary>
    private bool Readable(Rgb background)
    {
        // Every syntax colour counts, including language tables that a given view may never use.
        // So one poor custom colour can hold back every row's adjustment.
        foreach (var colour in _syntax.Values)
        {
            // 3.0 is the threshold applied to every syntax colour on a candidate background.
            if (Rgb.Contrast(colour, background) < 3.0)
                return false;
        }

        foreach (var byLanguage in _byLanguage.Values)
        {
            foreach (var colour in byLanguage.Values)
            {
                if (Rgb.Contrast(colour, background) < 3.0)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The colour for a token in the colouring of the named language — or in the base
    /// colouring where that language has none.
    /// </summary>
    public Rgb Syntax(TokenClass token, string? language)
    {
        // A language without its own table, or a token missing from that table, falls through to
        // the base table. Matching ignores case but not surrounding spaces.
        if (language is { Length: > 0 } && _byLanguage.TryGetValue(language, out var table)
            && table.TryGetValue(token, out var colour))
        {
            return colour;
        }

        return Syntax(token);
    }

    /// <summary>
    /// The languages that have a colouring of their own. A panel uses this to decide
    /// which languages a setting could still be added for.
    /// </summary>
    public IEnumerable<string> ColouredLanguages => _byLanguage.Keys;

    /// <summary>A line that *exists* only in the change.</summary>
    public Rgb New { get; }

    /// <summary>
    /// A line that survives in modified form: the strong part of a modification,
    /// used around a line whose words changed.
    /// </summary>
    public Rgb Modified { get; }

    /// <summary>A line that existed before and is gone from the change.</summary>
    public Rgb Deleted { get; }

    /// <summary>A slot that holds no line on one side, so counts keep pairing.</summary>
    public Rgb Empty { get; }

    /// <summary>
    /// A group excluded from compare (CM9): visibly distinct so it cannot be
    /// forgotten, but never red or green because excluded is excluded whether or not
    /// its code changed (NFR-04, UI-28).
    /// </summary>
    public Rgb Excluded { get; }

    /// <summary>A line that was rewritten in place rather than added or removed.</summary>
    public Rgb Edited { get; }

    public Rgb Background { get; }

    public Rgb Foreground { get; }

    public Rgb Gutter { get; }

    public Rgb GutterText { get; }

    public Rgb Separator { get; }

    /// <summary>Emphasis behind the words that changed, on a new line (CM4, CM5).</summary>
    public Rgb InlineNew { get; }

    /// <summary>Emphasis behind the words that changed, on a deleted line.</summary>
    public Rgb InlineDeleted { get; }

    /// <summary>Emphasis behind the words that changed, on a modified line.</summary>
    public Rgb InlineModified { get; }

    /// <summary>
    /// False where the person has asked for no underlining — the setting CM17 exists
    /// for. Colour alone must then carry the meaning, and it does (DS-14, UI-28).
    /// </summary>
    public bool UnderlineModifications { get; }

    /// <summary>
    /// The colour for a token. Every <see cref="TokenClass"/> has one — an unknown
    /// class gets the foreground rather than no colour at all (SH2).
    /// </summary>
    public Rgb Syntax(TokenClass token) => _syntax.GetValueOrDefault(token, Foreground);

    /// <summary>The background for a line in a side by side pane.</summary>
    public Rgb RowBackground(LineChangeKind kind, bool isOldSide) => kind switch
    {
        LineChangeKind.Added => isOldSide ? Empty : New,
        LineChangeKind.Deleted => isOldSide ? Deleted : Empty,
        LineChangeKind.Modified => Modified,
        _ => Background,
    };

    /// <summary>
    /// The background behind the changed words themselves, on top of
    /// <see cref="RowBackground"/>: the deleted emphasis on the old side and the new
    /// emphasis on the new side (CM4, CM5).
    /// </summary>
    public Rgb InlineBackground(LineChangeKind kind, bool isOldSide) => kind switch
    {
        LineChangeKind.Added => InlineNew,
        LineChangeKind.Deleted => InlineDeleted,
        _ => isOldSide ? InlineDeleted : InlineNew,
    };

    /// <summary>
    /// The colour for an object or control's row in the hierarchy, where no line has
    /// a position — only its status.
    /// </summary>
    public Rgb StatusBackground(ChangeStatus status) => status switch
    {
        ChangeStatus.New => New,
        ChangeStatus.Deleted => Deleted,
        ChangeStatus.Modified or ChangeStatus.RenamedModified => Modified,

        // A rename with no change in its source: marked, but never red or green.
        ChangeStatus.RenamedUnchanged => Excluded,

        _ => Background,
    };

    /// <summary>The colours a view's own text can sit on.</summary>
    public IEnumerable<Rgb> TextBackgrounds()
    {
        yield return Background;
        yield return New;
        yield return Modified;
        yield return Deleted;
        yield return Empty;
        yield return Excluded;
        yield return Edited;
        yield return InlineNew;
        yield return InlineModified;
        yield return InlineDeleted;
    }

    /// <summary>
    /// System resolves to Dark or Light from the page shade. Any other value passes through, and
    /// BuildSyntax gives it the classic table.
    /// </summary>
    private static SyntaxTheme Resolve(SyntaxTheme theme, bool isDark) =>
        theme == SyntaxTheme.FollowApplication ? (isDark ? SyntaxTheme.Dark : SyntaxTheme.Light) : theme;

    /// <summary>The syntax colours of a theme before any the person has chosen.</summary>
    private static Dictionary<TokenClass, Rgb> BuildSyntax(SyntaxTheme theme) => theme switch
    {
        SyntaxTheme.Light => new Dictionary<TokenClass, Rgb>
        {
            [TokenClass.Keyword] = new(0, 0, 192),
            [TokenClass.Type] = new(34, 116, 140),
            [TokenClass.Identifier] = new(0, 0, 0),
            [TokenClass.String] = new(163, 21, 21),
            [TokenClass.Number] = new(9, 136, 88),
            [TokenClass.Comment] = new(0, 128, 0),
            [TokenClass.Operator] = new(64, 64, 64),
            [TokenClass.Punctuation] = new(64, 64, 64),
            [TokenClass.Directive] = new(128, 0, 128),
            [TokenClass.Attribute] = new(125, 38, 64),
            [TokenClass.TagName] = new(0, 0, 192),
            [TokenClass.AttributeValue] = new(163, 21, 21),
            [TokenClass.Text] = new(0, 0, 0),
        },

        SyntaxTheme.Dark => new Dictionary<TokenClass, Rgb>
        {
            [TokenClass.Keyword] = new(86, 156, 214),
            [TokenClass.Type] = new(78, 201, 176),
            [TokenClass.Identifier] = new(220, 220, 220),
            [TokenClass.String] = new(206, 145, 120),
            [TokenClass.Number] = new(181, 206, 168),
            [TokenClass.Comment] = new(106, 153, 85),
            [TokenClass.Operator] = new(212, 212, 212),
            [TokenClass.Punctuation] = new(212, 212, 212),
            [TokenClass.Directive] = new(197, 134, 192),
            [TokenClass.Attribute] = new(156, 220, 254),
            [TokenClass.TagName] = new(86, 156, 214),
            [TokenClass.AttributeValue] = new(206, 145, 120),
            [TokenClass.Text] = new(220, 220, 220),
        },

        // The classic colouring, for any other theme.
        _ => new Dictionary<TokenClass, Rgb>
        {
            [TokenClass.Keyword] = new(0, 0, 128),
            [TokenClass.Type] = new(0, 0, 128),
            [TokenClass.Identifier] = new(0, 0, 0),
            [TokenClass.String] = new(128, 0, 0),
            [TokenClass.Number] = new(0, 0, 255),
            [TokenClass.Comment] = new(0, 128, 0),
            [TokenClass.Operator] = new(0, 0, 0),
            [TokenClass.Punctuation] = new(0, 0, 0),
            [TokenClass.Directive] = new(128, 0, 128),
            [TokenClass.Attribute] = new(128, 0, 128),
            [TokenClass.TagName] = new(0, 0, 128),
            [TokenClass.AttributeValue] = new(128, 0, 0),
            [TokenClass.Text] = new(0, 0, 0),
        },
    };

    /// <summary>
    /// These are light-page defaults. On a dark page they go through ForDarkPage, and so does a
    /// configured colour.
    /// </summary>
    private static readonly Rgb DefaultNew = new(221, 245, 221);
    private static readonly Rgb DefaultModified = new(255, 246, 213);
    private static readonly Rgb DefaultDeleted = new(251, 221, 221);
    private static readonly Rgb DefaultEmpty = new(240, 240, 240);
    private static readonly Rgb DefaultExcluded = new(232, 232, 245);

    private readonly Dictionary<TokenClass, Rgb> _syntax;

    // language → its table.
    private readonly Dictionary<string, Dictionary<TokenClass, Rgb>> _byLanguage =
        new(StringComparer.OrdinalIgnoreCase);
}
