/*
 * Splits one line of XML or HTML into classified tokens and carries open comments, CDATA sections
 * and open tags across line breaks in the shared TokenizerState. Tokenize loops over the line and
 * picks each branch first by the carried flags, then by whether the current character is '<'.
 * While a tag is open, each step goes to TokenizeInsideTag, which consumes one token and returns
 * the next position. Callers must pass lines in order with the same state, so that anything left
 * open at a line's end is resumed on the next line.
 */
using System;
using System.Collections.Generic;

namespace PrineVik.Core.Syntax;

public sealed class MarkupTokenizer : ITokenizer
{
    /// <summary>
    /// Tokenize never reads Language, so Xml and Html tokenize identically and differ only in the
    /// name they report.
    /// </summary>
    public static MarkupTokenizer Xml { get; } = new("xml");
    public static MarkupTokenizer Html { get; } = new("html");

    public MarkupTokenizer(string language)
    {
        Language = language;
    }

    public string Language { get; }

    public IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state)
    {
        ArgumentNullException.ThrowIfNull(line);

        var tokens = new List<Token>();
        int i = 0;
        while (i < line.Length)
        {
            // The whole comment, including its '<!--' and '-->', is emitted as Comment. With no
            // '-->' on this line, the rest of the line is comment and the flag stays set for the
            // next line.
            if (state.InBlockComment)
            {
                int end = line.IndexOf("-->", i, StringComparison.Ordinal);
                if (end < 0)
                {
                    tokens.Add(new Token(TokenClass.Comment, i, line.Length - i));
                    return tokens;
                }

                tokens.Add(new Token(TokenClass.Comment, i, end + 3 - i));
                state.InBlockComment = false;
                i = end + 3;
            }
            else if (state.InCData)
            {
                // The CDATA body and its closing ']]>' form one Text token. The opening marker was
                // already emitted as Punctuation when the section began.
                int end = line.IndexOf("]]>", i, StringComparison.Ordinal);
                if (end < 0)
                {
                    tokens.Add(new Token(TokenClass.Text, i, line.Length - i));
                    return tokens;
                }

                tokens.Add(new Token(TokenClass.Text, i, end + 3 - i));
                state.InCData = false;
                i = end + 3;
            }
            else if (state.InTag)
            {
                i = TokenizeInsideTag(line, i, tokens, ref state);
            }
            else if (line[i] == '<')
            {
                if (line.AsSpan(i).StartsWith("<!--", StringComparison.Ordinal))
                {
                    // i is not advanced, so the next pass enters the block-comment branch at '<'
                    // and the '<!--' becomes part of the Comment token.
                    state.InBlockComment = true;
                }
                else if (line.AsSpan(i).StartsWith("<![CDATA[", StringComparison.Ordinal))
                {
                    state.InCData = true;
                    tokens.Add(new Token(TokenClass.Punctuation, i, 9));
                    i += 9;
                }
                else
                {
                    // For '</div>' the '<' is at 0, the '/' moves start to 2 and the name scan
                    // stops at 5. This gives Punctuation(0,2), TagName(2,3) and InTag set, and
                    // TokenizeInsideTag then takes the '>'.
                    int start = i + 1;
                    if (start < line.Length && line[start] is '!' or '/' or '?')
                        start++;

                    int nameEnd = start;
                    while (nameEnd < line.Length &&
                           (char.IsLetterOrDigit(line[nameEnd]) ||
                            line[nameEnd] is '-' or '.' or ':' or '_'))
                        nameEnd++;

                    tokens.Add(new Token(TokenClass.Punctuation, i, start - i));
                    // A '<' followed by no valid name character yields no TagName token, but the
                    // tag is still treated as open.
                    if (nameEnd > start)
                        tokens.Add(new Token(TokenClass.TagName, start, nameEnd - start));

                    state.InTag = true;
                    i = nameEnd;
                }
            }
            else
            {
                // Here line[i] is not '<', so the Text run is at least one character long and the
                // loop always advances.
                int next = line.IndexOf('<', i);
                if (next < 0)
                    next = line.Length;

                tokens.Add(new Token(TokenClass.Text, i, next - i));
                i = next;
            }
        }

        return tokens;
    }

    // Whitespace, attribute names, =, attribute values and the closing > / />.
    private static int TokenizeInsideTag(string line, int i, List<Token> tokens, ref TokenizerState state)
    {
        // Called only while InTag is set and i is inside the line. Each call emits exactly one
        // token, returns the index just past it and clears InTag when it consumes '>' or '/>'.
        char c = line[i];

        if (char.IsWhiteSpace(c))
        {
            int start = i;
            while (i < line.Length && char.IsWhiteSpace(line[i]))
                i++;

            tokens.Add(new Token(TokenClass.Whitespace, start, i - start));
            return i;
        }

        if (c == '>')
        {
            tokens.Add(new Token(TokenClass.Punctuation, i, 1));
            state.InTag = false;
            return i + 1;
        }

        // A '/' not followed by '>' falls through to the single-character fallback below.
        if (c == '/' && i + 1 < line.Length && line[i + 1] == '>')
        {
            tokens.Add(new Token(TokenClass.Punctuation, i, 2));
            state.InTag = false;
            return i + 2;
        }

        // The quotes belong to the value; an unclosed one runs to the end of the line.
        if (c is '"' or '\'')
        {
            int end = line.IndexOf(c, i + 1);
            int length = end < 0 ? line.Length : end + 1;

            tokens.Add(new Token(TokenClass.String, i, length - i));
            return length;
        }

        if (c == '=')
        {
            tokens.Add(new Token(TokenClass.Operator, i, 1));
            return i + 1;
        }

        // An attribute name must start with a letter or '_' but may then include digits, '-', '.'
        // and ':', as in 'xml:lang'.
        if (char.IsLetter(c) || c == '_')
        {
            int start = i;
            while (i < line.Length &&
                   (char.IsLetterOrDigit(line[i]) || line[i] is '-' or '.' or ':' or '_'))
                i++;

            tokens.Add(new Token(TokenClass.Attribute, start, i - start));
            return i;
        }

        // Anything else inside a tag is passed through as a single character.
        tokens.Add(new Token(TokenClass.Operator, i, 1));
        return i + 1;
    }
}
