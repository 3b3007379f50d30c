using System;
using System.Collections.Generic;

namespace PrineVik.Core.Syntax;

/// <summary>
/// Splits a line into words, whitespace runs and single punctuation characters; nothing carries
/// over to the next line.
/// </summary>
public sealed class PlainTextTokenizer : ITokenizer
{
    public static PlainTextTokenizer Instance { get; } = new();

    public string Language => "text";

    public IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state)
    {
        ArgumentNullException.ThrowIfNull(line);

        var tokens = new List<Token>();
        int i = 0;

        while (i < line.Length)
        {
            char c = line[i];
            int start = i;

            if (char.IsWhiteSpace(c))
            {
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                tokens.Add(new Token(TokenClass.Whitespace, start, i - start));
                continue;
            }

            // A word is a run of letters, digits and underscores, so an inline diff marks whole
            // words rather than single characters.
            if (char.IsLetterOrDigit(c) || c is '_')
            {
                while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] is '_')) i++;
                tokens.Add(new Token(TokenClass.Text, start, i - start));
                continue;
            }

            tokens.Add(new Token(TokenClass.Punctuation, start, 1));
            i++;
        }

        return tokens;
    }
}
