using System;
using System.Collections.Generic;
using System.Linq;
using PrineVik.Core.Syntax;

namespace PrineVik.Core.Diff;

/// <summary>Computes the intra-line highlight ranges for one pair of changed lines.</summary>
public static class InlineDiffer
{
    /// <summary>
    /// Computes the highlight pair for one replaced line pair. Falls back to whole-line
    /// spans for any mode other than character or token highlighting.
    /// </summary>
    /// <param name="oldText">Original line text.</param>
    /// <param name="newText">Changed line text.</param>
    /// <param name="mode">Highlight granularity.</param>
    /// <param name="tokenizer">Provider of token boundaries, required only for
    /// <see cref="InlineDiffMode.Token"/>.</param>
    /// <returns>The range pair.</returns>
    public static InlineDiff Compute(string oldText, string newText, InlineDiffMode mode, ITokenizer tokenizer)
    {
        ArgumentNullException.ThrowIfNull(oldText);
        ArgumentNullException.ThrowIfNull(newText);

        return mode switch
        {
            InlineDiffMode.Character => Characters(oldText, newText),
            InlineDiffMode.Token => Tokens(oldText, newText, tokenizer),
            _ => InlineDiff.Whole(oldText, newText),
        };
    }

    /// <summary>Highlights every character difference.</summary>
    /// <param name="oldText">Original line text.</param>
    /// <param name="newText">Changed line text.</param>
    /// <returns>The range pair.</returns>
    public static InlineDiff Characters(string oldText, string newText)
    {
        ArgumentNullException.ThrowIfNull(oldText);
        ArgumentNullException.ThrowIfNull(newText);

        // Each UTF-16 code unit becomes one element, so a surrogate pair can be highlighted as two
        // separate positions.
        int[] old = new int[oldText.Length];
        for (int i = 0; i < oldText.Length; i++)
        {
            old[i] = oldText[i];
        }

        int[] @new = new int[newText.Length];
        for (int i = 0; i < newText.Length; i++)
        {
            @new[i] = newText[i];
        }

        List<TextRange> oldRanges = [];
        List<TextRange> newRanges = [];
        // The default edit cap applies here, so a pair of lines more than 1200 character edits
        // apart is highlighted as one whole replacement on each side.
        foreach (DiffBlock block in MyersDiff.Compute(old, @new))
        {
            if (block.Equal)
            {
                continue;
            }

            // A replacement block may be empty on one side; that side gets no range rather than a
            // zero-length marker.
            if (block.OldLength > 0)
            {
                Append(oldRanges, block.OldStart, block.OldLength);
            }

            if (block.NewLength > 0)
            {
                Append(newRanges, block.NewStart, block.NewLength);
            }
        }

        return new InlineDiff(oldRanges, newRanges);
    }

    /// <summary>Highlights every token difference.</summary>
    /// <param name="oldText">Original line text.</param>
    /// <param name="newText">Changed line text.</param>
    /// <param name="tokenizer">Provider of token boundaries for the language.</param>
    /// <returns>The range pair, falling back to <see cref="InlineDiff.Whole"/> when either
    /// line has no significant token.</returns>
    public static InlineDiff Tokens(string oldText, string newText, ITokenizer tokenizer)
    {
        ArgumentNullException.ThrowIfNull(oldText);
        ArgumentNullException.ThrowIfNull(newText);
        ArgumentNullException.ThrowIfNull(tokenizer);

        List<Token> oldTokens = Significant(tokenizer, oldText);
        List<Token> newTokens = Significant(tokenizer, newText);
        // A line of only whitespace or comments has no significant token, so there is nothing to
        // align it with and the whole line is highlighted.
        if (oldTokens.Count == 0 || newTokens.Count == 0)
        {
            return InlineDiff.Whole(oldText, newText);
        }

        // One vocabulary serves both lines so equal token text gets the same id on each side;
        // separate vocabularies would make every token look changed.
        Dictionary<string, int> vocabulary = new(StringComparer.Ordinal);
        int[] old = MyersDiff.Intern(oldTokens, token => token.Text(oldText), vocabulary);
        int[] @new = MyersDiff.Intern(newTokens, token => token.Text(newText), vocabulary);

        List<TextRange> oldRanges = [];
        List<TextRange> newRanges = [];
        foreach (DiffBlock block in MyersDiff.Compute(old, @new))
        {
            if (block.Equal)
            {
                continue;
            }

            if (block.OldLength > 0)
            {
                Append(oldRanges, Span(oldTokens, block.OldStart, block.OldLength));
            }

            if (block.NewLength > 0)
            {
                Append(newRanges, Span(newTokens, block.NewStart, block.NewLength));
            }
        }

        return new InlineDiff(oldRanges, newRanges);
    }

    private static List<Token> Significant(ITokenizer tokenizer, string line)
    {
        // Each line is tokenized from the initial state, so a line inside a block comment or a
        // multi-line string is read as if it stood alone.
        TokenizerState state = TokenizerState.Initial;
        return tokenizer.Tokenize(line, ref state).Significant();
    }

    /// <summary>
    /// The range runs from the first token's start to the last token's end, so whitespace between
    /// the changed tokens is highlighted too; for tokens at 4..7 and 9..12 the result is start 4,
    /// length 8.
    /// </summary>
    private static TextRange Span(List<Token> tokens, int start, int length)
    {
        int from = tokens[start].Start;
        int to = tokens[start + length - 1].End;
        return new TextRange(from, to - from);
    }

    /// <summary>
    /// Appends a highlight range, merging it into the previous one when the two touch or overlap.
    /// </summary>
    /// <param name="ranges">The list to extend.</param>
    /// <param name="start">Range start.</param>
    /// <param name="length">Range length.</param>
    private static void Append(List<TextRange> ranges, int start, int length)
    {
        Append(ranges, new TextRange(start, length));
    }

    private static void Append(List<TextRange> ranges, TextRange range)
    {
        if (range.Length <= 0)
        {
            return;
        }

        if (ranges.Count > 0)
        {
            TextRange last = ranges[^1];
            // Blocks arrive in ascending order, so only the last range can touch the new one;
            // ranges such as 2..5 and 5..8 merge into start 2, length 6.
            if (last.End >= range.Start)
            {
                int end = Math.Max(last.End, range.End);
                ranges[^1] = new TextRange(last.Start, end - last.Start);
                return;
            }
        }

        ranges.Add(range);
    }
}
