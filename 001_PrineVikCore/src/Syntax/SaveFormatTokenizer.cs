/*
 * Classifies one line in which each '"' toggles a quoted header. Inside the header, separators are
 * punctuation and the runs between them are values. Outside it, '@' words are keywords, digit runs
 * are numbers, the first name is an attribute and later words are identifiers. All flags are local
 * and reset on each line, and TokenizerState is neither read nor changed.
 */
using System;
using System.Collections.Generic;

namespace PrineVik.Core.Syntax;

public sealed class SaveFormatTokenizer : ITokenizer
{
    public static SaveFormatTokenizer Instance { get; } = new();

    public string Language => "ini";

    public IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state)
    {
        ArgumentNullException.ThrowIfNull(line);

        var tokens = new List<Token>();
        bool inHeader = false;
        bool first = false;
        int i = 0;

        while (i < line.Length)
        {
            char c = line[i];
            int start = i;

            // Whitespace is tested before the header branches, but only where a token starts. In
            // '"a b"' the value run starting at 'a' does not stop at the space, so 'a b' is a
            // single AttributeValue.
            if (char.IsWhiteSpace(c))
            {
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                tokens.Add(new Token(TokenClass.Whitespace, start, i - start));
                continue;
            }

            if (c is '"')
            {
                inHeader = !inHeader;
                tokens.Add(new Token(TokenClass.Punctuation, start, 1));
                i++;
                continue;
            }

            // Inside quotes, separators are punctuation and the runs between them are values.
            if (inHeader && IsSeparator(c))
            {
                tokens.Add(new Token(TokenClass.Punctuation, start, 1));
                i++;
                continue;
            }

            if (inHeader)
            {
                while (i < line.Length && line[i] is not '"' && !IsSeparator(line[i])) i++;
                tokens.Add(new Token(TokenClass.AttributeValue, start, i - start));
                continue;
            }

            // An '@' and the letters after it form one Keyword, and like a word it marks the
            // line's first name as seen.
            if (c is '@')
            {
                i++;
                while (i < line.Length && char.IsLetter(line[i])) i++;
                tokens.Add(new Token(TokenClass.Keyword, start, i - start));
                first = true;
                continue;
            }

            if (char.IsDigit(c))
            {
                while (i < line.Length && (char.IsDigit(line[i]) || line[i] is '.')) i++;
                tokens.Add(new Token(TokenClass.Number, start, i - start));
                continue;
            }

            if (char.IsLetter(c) || c is '_')
            {
                while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] is '_')) i++;
                // first stays false until an '@' keyword or a word has been seen. In 'name value'
                // the first word is an Attribute and the second an Identifier, and after '@x'
                // every word is an Identifier.
                tokens.Add(new Token(first ? TokenClass.Identifier : TokenClass.Attribute, start, i - start));
                first = true;
                continue;
            }

            // Any other character outside quotes, such as '=', becomes a one-character Punctuation
            // token.
            tokens.Add(new Token(TokenClass.Punctuation, start, 1));
            i++;
        }

        return tokens;
    }

    static bool IsSeparator(char c) => c is '.' or '\\' or '/' or ';' or '&';
}
