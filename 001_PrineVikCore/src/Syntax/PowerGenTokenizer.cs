/*
 * Colours a line of the form '$name=value' as an attribute name, an '=' operator and a value split
 * into whitespace, punctuation, numbers and words. Any other line is handed, together with its
 * state, to PlainTextTokenizer.
 */
using System;
using System.Collections.Generic;

namespace PrineVik.Core.Syntax;

public sealed class PowerGenTokenizer : ITokenizer
{
    public static PowerGenTokenizer Instance { get; } = new();

    public string Language => "ini";

    public IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state)
    {
        ArgumentNullException.ThrowIfNull(line);

        int nameStart = 0;
        while (nameStart < line.Length && char.IsWhiteSpace(line[nameStart]))
            nameStart++;

        // The first '=' in the line ends the name. Since every character before nameStart is
        // whitespace and line[nameStart] is '$', that '=' always lies after the name, which is at
        // least one character long.
        int equals = line.IndexOf('=', StringComparison.Ordinal);
        if (nameStart >= line.Length || line[nameStart] != '$' || equals < 0)
            return PlainTextTokenizer.Instance.Tokenize(line, ref state);

        var tokens = new List<Token>();
        if (nameStart > 0)
            tokens.Add(new Token(TokenClass.Whitespace, 0, nameStart));

        tokens.Add(new Token(TokenClass.Attribute, nameStart, equals - nameStart));
        tokens.Add(new Token(TokenClass.Operator, equals, 1));

        int i = equals + 1;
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

            if (c is '"' or '(' or ')' or ',' or '\\')
            {
                tokens.Add(new Token(TokenClass.Punctuation, start, 1));
                i++;
                continue;
            }

            // font("Times New Roman",8.40): the family in quotes, the numbers in their own colour.
            if (char.IsDigit(c))
            {
                while (i < line.Length && (char.IsDigit(line[i]) || line[i] is '.')) i++;
                tokens.Add(new Token(TokenClass.Number, start, i - start));
                continue;
            }

            // A value word runs until whitespace or a punctuation character, so 'font(1.5)' gives
            // AttributeValue 'font', '(', Number '1.5' and ')'. Digits that follow a letter stay
            // inside the word.
            while (i < line.Length && !char.IsWhiteSpace(line[i]) &&
                   line[i] is not ('"' or '(' or ')' or ',' or '\\'))
                i++;

            tokens.Add(new Token(TokenClass.AttributeValue, start, i - start));
        }

        return tokens;
    }
}
