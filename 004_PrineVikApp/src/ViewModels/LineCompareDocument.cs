/*
 * Holds two pieces of pasted or typed text and turns them into coloured, stacked diff rows.
 * Compare splits both texts into lines, runs LineDiffEngine with the chosen engine's inline mode
 * and the language's tokenizer, and builds one StackedLine per diff row. Each StackedLine cuts its
 * text into segments, and each segment has one changed flag and one token class, so it carries a
 * single brush. Setting Engine or Language compares again at once, but setting OldText or NewText
 * does not, so Compare or the Refresh command must follow. ApplySettings, Recolour and
 * OnZoomChanged bring settings, theme and zoom changes into the output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PrineVik.App.Commands;
using PrineVik.App.Controls;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.App.Themes;
using PrineVik.Core.Diff;
using PrineVik.Core.Parsing;
using PrineVik.Core.Settings;
using PrineVik.Core.Syntax;

namespace PrineVik.App.ViewModels;

/// <summary>
/// Compares two loose pieces of text: paste or type the before, paste or type the after, choose an
/// engine and a language, and the result is coloured the same way a comparison of two files is.
/// Nothing is read from disk and nothing is saved.
/// </summary>
public class LineCompareDocument : DocumentViewModel
{
    /// <summary>
    /// Replaced by ApplySettings and read on each Compare for the font and the colour palette.
    /// </summary>
    private PrineVikSettings _settings;
    private InlineEngine _engine;
    private string _language;
    private string _oldText = string.Empty;
    private string _newText = string.Empty;

    public LineCompareDocument(PrineVikSettings settings, string? oldText = null, string? newText = null,
        string language = "powerscript")
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(language);
        _settings = settings;
        // Engines is a property initializer, so it is already filled here, and the first entry, by
        // token, becomes the default engine.
        _engine = Engines[0];
        // An unknown language name becomes "text" instead of throwing.
        _language = ParserRegistry.LanguageNames.Contains(language) ? language : "text";
        _oldText = oldText ?? string.Empty;
        _newText = newText ?? string.Empty;
        Title = Strings.LineCompare_Title;
        StatusText = Strings.LineCompare_Prompt;
        CompareCommand = new RelayCommand(Compare);
        // Swapping is offered only while at least one of the texts is non-empty.
        SwapCommand = new RelayCommand(Swap, () => _oldText.Length > 0 || _newText.Length > 0);
        // Refresh is routed to the same command, so refreshing runs the comparison again.
        Commands[PrineVikCommands.Refresh] = CompareCommand;
        OfferZoom();
        // When both texts are empty, nothing is compared and the status keeps the prompt.
        if (_oldText.Length > 0 || _newText.Length > 0)
        {
            Compare();
        }
    }

    public override string IconKey => "Icon.LineCompare";
    public override string? HelpTopic => "line-compare";

    public RelayCommand CompareCommand { get; }
    public RelayCommand SwapCommand { get; }

    /// <summary>The two engines: by token and by character.</summary>
    public IReadOnlyList<InlineEngine> Engines { get; } =
    [
        new(Strings.LineCompare_EngineToken, InlineDiffMode.Token),
        new(Strings.LineCompare_EngineCharacter, InlineDiffMode.Character),
    ];

    /// <summary>Every language for which this build can divide a source line into tokens.</summary>
    public IReadOnlyList<string> Languages { get; } = ParserRegistry.LanguageNames;

    public override void ApplySettings(PrineVikSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;
        Raise(nameof(FontFamily));
        Raise(nameof(FontSize));
        Compare();
    }

    public string FontFamily => _settings.Editor.FontFamily;
    /// <summary>
    /// Converts points to device-independent pixels at 96 per inch. For example, 10 pt at zoom 1.5
    /// gives 10 × 1.5 × 96 / 72 = 20.
    /// </summary>
    public double FontSize => _settings.Editor.FontSize * Zoom * 96.0 / 72.0;

    protected override void OnZoomChanged() => Raise(nameof(FontSize));

    /// <summary>Redraws the lines with the current colours; the colours answer "is this dark" themselves.</summary>
    public void Recolour() => Compare();

    public string OldText
    {
        get => _oldText;
        // A null value is stored as empty. Changing a text does not compare again on its own.
        set => SetProperty(ref _oldText, value ?? string.Empty);
    }

    public string NewText
    {
        get => _newText;
        set => SetProperty(ref _newText, value ?? string.Empty);
    }

    public InlineEngine Engine
    {
        get => _engine;
        set
        {
            // A null value is ignored, and the comparison runs again only when SetProperty reports
            // that the value really changed.
            if (value is not null && SetProperty(ref _engine, value))
            {
                Compare();
            }
        }
    }

    public string Language
    {
        get => _language;
        set
        {
            if (value is not null && SetProperty(ref _language, value))
            {
                Compare();
            }
        }
    }

    /// <summary>Sets both texts and, when it is known, the language, then compares once.</summary>
    public void LoadPair(string oldText, string newText, string language)
    {
        OldText = oldText ?? string.Empty;
        NewText = newText ?? string.Empty;
        if (language is not null && ParserRegistry.LanguageNames.Contains(language))
        {
            // Sets the field directly instead of using the Language setter, so the pair is
            // compared only once, by the call below.
            SetProperty(ref _language, language);
        }
        Compare();
    }

    public void Swap()
    {
        (OldText, NewText) = (NewText, OldText);
        // The tuple assignment above goes through both setters, so both texts raise change
        // notifications before the rows are rebuilt.
        Compare();
    }

    public void Compare()
    {
        // A language with no registered tokenizer falls back to plain text.
        var tokenizer = ParserRegistry.TokenizerByName(_language) ?? PlainTextTokenizer.Instance;
        var options = DiffOptions.Default with { InlineMode = _engine.Mode, ResyncThreshold = 0 };
        // Line endings are first made into "\n". Empty text splits into one empty line, and "a\n"
        // splits into "a" and an empty line.
        var oldLines = Split(_oldText);
        var newLines = Split(_newText);
        var result = LineDiffEngine.Diff(oldLines, newLines, tokenizer, options);
        // The brushes are built again on every comparison, which is how Recolour and ApplySettings
        // pick up the current theme and colours.
        var brushes = new DiffBrushes(new PrineVik.Core.Theming.ChangePalette(_settings.Colours, ThemeManager.IsDark));
        // Whole texts are tokenized, and each row then takes its tokens by its 1-based line
        // numbers through At.
        var oldTokens = tokenizer.TokenizeAll(oldLines);
        var newTokens = tokenizer.TokenizeAll(newLines);
        // The collection is cleared and filled again instead of being replaced, so the view keeps
        // its binding to the same instance.
        Lines.Clear();
        foreach (var row in result.Rows)
        {
            Lines.Add(new StackedLine(row, At(oldTokens, row.OldLine), At(newTokens, row.NewLine), brushes, tokenizer.Language));
        }
        StatusText = result.HasChanges
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.LineCompare_Counts, result.Added, result.Deleted, result.Modified)
            : Strings.LineCompare_Identical;
    }

    /// <summary>The compared rows the view stacks.</summary>
    public ObservableCollection<StackedLine> Lines { get; } = [];

    private static IReadOnlyList<string> Split(string text) => text.ReplaceLineEndings("\n").Split('\n');

    /// <summary>
    /// Line numbers are 1-based. A missing number, such as the old side of an added row, or one
    /// outside the list gives no tokens.
    /// </summary>
    private static IReadOnlyList<Token> At(IReadOnlyList<IReadOnlyList<Token>> lines, int? number)
        => number is { } n && n >= 1 && n <= lines.Count ? lines[n - 1] : [];
}

/// <summary>One row, already set to what each text reads, so the stacked view is nothing but brushes.</summary>
public sealed class StackedLine
{
    public StackedLine(DiffRow row, IReadOnlyList<Token> oldTokens, IReadOnlyList<Token> newTokens,
        PrineVik.App.Controls.DiffBrushes brushes, string language)
    {
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(oldTokens);
        ArgumentNullException.ThrowIfNull(newTokens);
        ArgumentNullException.ThrowIfNull(brushes);
        Kind = row.Kind;
        OldLine = row.OldLine;
        NewLine = row.NewLine;
        // A deleted row marks its whole old text as changed, and an added row marks its whole new
        // text. Other rows rely on the ranges from the diff.
        Old = Segments(row.OldText, row.OldRanges, row.Kind == LineChangeKind.Deleted, oldTokens, brushes, language);
        New = Segments(row.NewText, row.NewRanges, row.Kind == LineChangeKind.Added, newTokens, brushes, language);
    }

    public LineChangeKind Kind { get; }
    public int? OldLine { get; }
    public int? NewLine { get; }

    public IReadOnlyList<LineSegment> Old { get; }
    public IReadOnlyList<LineSegment> New { get; }

    /// <summary>An added line has no before to show.</summary>
    public bool ShowOld => Kind != LineChangeKind.Added;
    /// <summary>
    /// Unchanged and deleted rows show only the old side, and a modified row shows both.
    /// </summary>
    public bool ShowNew => Kind is LineChangeKind.Added or LineChangeKind.Modified;
    /// <summary>
    /// A side with no line number shows an empty string.
    /// </summary>
    public string OldNumber => OldLine?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;
    public string NewNumber => NewLine?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;

    /// <summary>What the line reads as.</summary>
    public override string ToString() => string.Concat((ShowNew ? New : Old).Select(s => s.Text));

    private static IReadOnlyList<LineSegment> Segments(string text, IReadOnlyList<TextRange> ranges,
        bool wholeLineChanged, IReadOnlyList<Token> tokens, DiffBrushes brushes, string language)
    {
        // An empty line yields no segments at all.
        if (text.Length == 0)
        {
            return [];
        }
        // One flag per character. Ranges are clamped to the text, so out-of-bounds starts or ends
        // are cut off.
        var changed = new bool[text.Length];
        if (wholeLineChanged)
        {
            Array.Fill(changed, true);
        }
        else
        {
            foreach (var range in ranges)
            {
                for (var i = Math.Max(0, range.Start); i < Math.Min(text.Length, range.End); i++)
                {
                    changed[i] = true;
                }
            }
        }
        // Characters covered by no token stay Text, and where tokens overlap the later token wins.
        var kind = new TokenClass[text.Length];
        Array.Fill(kind, TokenClass.Text);
        foreach (var token in tokens)
        {
            for (var i = Math.Max(0, token.Start); i < Math.Min(text.Length, token.End); i++)
            {
                kind[i] = token.Class;
            }
        }
        var segments = new List<LineSegment>();
        var start = 0;
        // Cuts a segment wherever the changed flag or the class differs from the segment's start.
        // For example, in "ab c" with "ab" changed and a keyword, and the rest unchanged Text, it
        // yields "ab" and " c".
        for (var i = 1; i <= text.Length; i++)
        {
            if (i == text.Length || changed[i] != changed[start] || kind[i] != kind[start])
            {
                segments.Add(new LineSegment(text[start..i], changed[start], kind[start], brushes.Syntax(kind[start], language)));
                start = i;
            }
        }
        return segments;
    }
}

/// <summary>How a line is compared, offered as a choice.</summary>
public sealed record InlineEngine(string Name, InlineDiffMode Mode)
{
    /// <summary>
    /// Returns the display name so a list of engines shows readable names.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>One rectangle of a line, already coloured, so the view binds to a colour and nothing else.</summary>
public sealed record LineSegment(string Text, bool Changed, TokenClass Class, System.Windows.Media.Brush Foreground);
