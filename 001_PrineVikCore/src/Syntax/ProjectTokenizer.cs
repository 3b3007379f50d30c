/*
 * Tokenizes a line of the form 'CODE:value', where CODE is two or more letters, digits or
 * underscores, as an attribute, a colon operator and a value split into whitespace, punctuation,
 * numbers and words. Any other line goes to IniTokenizer with the same state, including one with
 * whitespace before the code.
 */
using System;
using System.Collections.Generic;

namespace PrineVik.Core.Syntax;

public sealed class ProjectTokenizer : ITokenizer
{
    public static ProjectTokenizer Instance { get; } = new();

    public string Language => "ini";

    // Everything after the first colon is a value, whatever it contains: resource
    // references and database URLs are full of colons and slashes.
    public IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state)
    {
        ArgumentNullException.ThrowIfNull(line);

        int colon = line.IndexOf(':', StringComparison.Ordinal);
        // colon < 2 covers a line with no colon (-1) and codes of zero or one character.
        if (colon < 2 || !IsCode(line.AsSpan(..colon)))
            return IniTokenizer.Instance.Tokenize(line, ref state);

        // The code and the first colon come first; the value follows.
        List<Token> tokens =
        [
            new Token(TokenClass.Attribute, 0, colon),
            new Token(TokenClass.Operator, colon, 1),
        ];

        int i = colon + 1;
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

            if (c is '(' or ')' or ',' or ';' or '\\')
            {
                tokens.Add(new Token(TokenClass.Punctuation, start, 1));
                i++;
                continue;
            }

            // Numbers are marked apart from the words around them.
            if (char.IsDigit(c))
            {
                while (i < line.Length && (char.IsDigit(line[i]) || line[i] is '.')) i++;
                tokens.Add(new Token(TokenClass.Number, start, i - start));
                continue;
            }

            // ':' and '/' are not separators in the value, so 'LIB:c:\x\y.pbl' gives Attribute
            // 'LIB' and ':', then the values 'c:', 'x' and 'y.pbl' separated by '\' punctuation.
            while (i < line.Length && !char.IsWhiteSpace(line[i]) &&
                   line[i] is not ('(' or ')' or ',' or ';' or '\\'))
                i++;

            tokens.Add(new Token(TokenClass.AttributeValue, start, i - start));
        }

        return tokens;
    }

    static bool IsCode(ReadOnlySpan<char> code)
    {
        foreach (char c in code)
        {
            if (!char.IsLetterOrDigit(c) && c is not '_')
                return false;
        }
        return true;
    }
}
