/*
 * Turns a ChangePalette into frozen WPF brushes and a caret pen once, in the constructor, and
 * hands them out for drawing a side-by-side diff view. The lookup methods choose a brush by line
 * change kind and side, or by syntax token class with an optional per-language map that falls back
 * to the general syntax map and then to Foreground. MarkerInk is the one lookup that builds a new
 * brush on every call instead of returning a stored one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using PrineVik.Core.Diff;
using PrineVik.Core.Syntax;
using PrineVik.Core.Theming;

namespace PrineVik.App.Controls
{
    public sealed class DiffBrushes
    {
        /// <summary>
        /// Kept only so MarkerInk can read the raw Rgb fills, whose luminance a Brush does not
        /// expose.
        /// </summary>
        private readonly ChangePalette _palette;

        /// <summary>
        /// Holds one brush for each defined TokenClass value, so the Foreground fallback in Syntax
        /// applies only to values cast from outside the enum.
        /// </summary>
        private readonly Dictionary<TokenClass, Brush>                                          _syntax     = new Dictionary<TokenClass, Brush>();
        /// <summary>
        /// Keys ignore case, so "CSharp" and "csharp" reach the same map; if ColouredLanguages
        /// lists both spellings, the later one overwrites the earlier.
        /// </summary>
        private readonly Dictionary<string, Dictionary<TokenClass, Brush>> _byLanguage
            = new Dictionary<string, Dictionary<TokenClass, Brush>>(StringComparer.OrdinalIgnoreCase);

        public DiffBrushes(ChangePalette palette)
        {
            ArgumentNullException.ThrowIfNull(palette);
            _palette = palette;

            Background = Solid(palette.Background);
            Foreground = Solid(palette.Foreground);
            Gutter     = Solid(palette.Gutter);
            GutterText = Solid(palette.GutterText);
            Empty      = Solid(palette.Empty);
            Excluded   = Solid(palette.Excluded);
            Edited     = Solid(palette.Edited);
            Separator  = Solid(palette.Separator);

            New      = Solid(palette.New);
            Modified = Solid(palette.Modified);
            Deleted  = Solid(palette.Deleted);

            InlineNew      = Solid(palette.InlineNew);
            InlineModified = Solid(palette.InlineModified);
            InlineDeleted  = Solid(palette.InlineDeleted);

            // The caret and selection are translucent tints of Foreground (45% and 20% opacity),
            // not separate palette entries.
            var caretBrush = new SolidColorBrush(Colour(palette.Foreground)) { Opacity = 0.45 };
            var caret = new Pen(caretBrush, 1);
            // Freezing makes the pen and brushes immutable, so WPF can share them across threads
            // and skip change tracking.
            caret.Freeze();
            Caret = caret;

            var selectionBrush = new SolidColorBrush(Colour(palette.Foreground)) { Opacity = 0.20 };
            selectionBrush.Freeze();
            Selection = selectionBrush;

            foreach (TokenClass token in Enum.GetValues<TokenClass>())
                _syntax[token] = Solid(palette.Syntax(token));

            foreach (string language in palette.ColouredLanguages)
            {
                var map = new Dictionary<TokenClass, Brush>();
                foreach (TokenClass token in Enum.GetValues<TokenClass>())
                    map[token] = Solid(palette.Syntax(token, language));
                _byLanguage[language] = map;
            }
        }

        public Brush Background { get; }
        public Brush Foreground { get; }
        public Brush Gutter { get; }
        public Brush GutterText { get; }
        public Brush Empty { get; }
        public Brush Excluded { get; }
        public Brush Edited { get; }
        public Brush Separator { get; }
        public Brush New { get; }
        public Brush Modified { get; }
        public Brush Deleted { get; }
        public Brush InlineNew { get; }
        public Brush InlineModified { get; }
        public Brush InlineDeleted { get; }
        public Brush Selection { get; }
        public Pen Caret { get; }

        public Brush Decoration                                                                 => Foreground;
        
        public Brush Syntax(TokenClass token)                                                                  => _syntax.GetValueOrDefault(token, Foreground);

        /// <summary>
        /// A null or empty language, or one without its own map, gives the general syntax brush.
        /// </summary>
        public Brush Syntax(TokenClass token, string language) =>
            language is not { Length: > 0 } || !_byLanguage.TryGetValue(language, out Dictionary<TokenClass, Brush>? map)
                ? Syntax(token)
                : map.GetValueOrDefault(token, Syntax(token));

        /// <summary>
        /// Excluded takes precedence over kind. An added line shows Empty filler on the old side
        /// and New on the new side, and a deleted line does the reverse. Modified looks the same on
        /// both sides, and any other kind gets Background.
        /// </summary>
        public Brush Row(LineChangeKind kind, bool isOldSide, bool excluded = false) =>
            excluded ? Excluded : kind switch
            {
                LineChangeKind.Added       => isOldSide ? Empty : New,
                LineChangeKind.Deleted     => isOldSide ? Deleted : Empty,
                LineChangeKind.Modified    => Modified,
                _                          => Background,
            };

        /// <summary>
        /// Kinds other than Added and Deleted, such as Modified, are coloured by side: the old side
        /// as a deletion and the new side as an insertion.
        /// </summary>
        public Brush Inline(LineChangeKind kind, bool isOldSide) =>
            kind switch
            {
                LineChangeKind.Added       => InlineNew,
                LineChangeKind.Deleted     => InlineDeleted,
                _                          => isOldSide ? InlineDeleted : InlineNew,
            };

        public Brush Marker(LineChangeKind kind) =>
            kind switch
            {
                LineChangeKind.Added       => New,
                LineChangeKind.Deleted     => Deleted,
                _                          => Modified,
            };

        /// <summary>
        /// Gives marker text that contrasts with Marker's fill. Fills with luminance above 0.4 get
        /// ink scaled by 0.35 from the fill, so a fill at 0.7 gets a darker shade of itself. Darker
        /// fills use Foreground.
        /// </summary>
        public Brush MarkerInk(LineChangeKind kind)
        {
            Rgb fill = kind switch
            {
                LineChangeKind.Added       => _palette.New,
                LineChangeKind.Deleted     => _palette.Deleted,
                _                          => _palette.Modified,
            };
            return fill.Luminance > 0.4 ? Solid(fill.Scaled(0.35)) : Foreground;
        }

        private static Brush Solid(Rgb colour)
        {
            var brush = new SolidColorBrush(Colour(colour));
            brush.Freeze();
            return brush;
        }

        private static System.Windows.Media.Color Colour(Rgb colour) =>
            System.Windows.Media.Color.FromRgb(colour.R, colour.G, colour.B);
    }
}
