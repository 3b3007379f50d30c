using System;
using System.Collections.Generic;

namespace PrineVik.Core.Syntax;

/// <summary>
/// Colours "[section]" headers, "key=value" lines and ';' comment lines; nothing carries over to the
/// next line.
/// </summary>
public sealed class IniTokenizer : ITokenizer
{
    public static IniTokenizer Instance { get; } = new();

    public string Language => "ini";

    public IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state)
    {
        ArgumentNullException.ThrowIfNull(line);

        var tokens = new List<Token>();
        int start = 0;
        while (start < line.Length && char.IsWhiteSpace(line[start]))
            start++;
        if (start > 0)
            tokens.Add(new Token(TokenClass.Whitespace, 0, start));
        if (start == line.Length)
            return tokens;

        int end = line.Length;
        while (char.IsWhiteSpace(line[end - 1]))
            end--;

        // A comment takes the whole line; only a ';' that opens the line starts one.
        if (line[start] is ';')
        {
            tokens.Add(new Token(TokenClass.Comment, start, line.Length - start));
            return tokens;
        }

        int equals = line.IndexOf('=', start);
        if (line[start] is '[' && line[end - 1] is ']' && end - start >= 2)
        {
            tokens.Add(new Token(TokenClass.Punctuation, start, 1));
            Add(tokens, TokenClass.Keyword, line, start + 1, end - 1);
            tokens.Add(new Token(TokenClass.Punctuation, end - 1, 1));
        }
        else if (equals >= 0)
        {
            // The first '=' splits the key from the value, so an '=' later in the value stays part
            // of it.
            Add(tokens, TokenClass.Attribute, line, start, equals);
            tokens.Add(new Token(TokenClass.Operator, equals, 1));
            Add(tokens, TokenClass.AttributeValue, line, equals + 1, end);
        }
        else
        {
            Add(tokens, TokenClass.Text, line, start, end);
        }

        if (end < line.Length)
            tokens.Add(new Token(TokenClass.Whitespace, end, line.Length - end));
        return tokens;
    }

    // Adds the text from start to end as one token of the given class, with the whitespace around
    // it as Whitespace tokens; an empty or blank stretch adds only whitespace.
    static void Add(List<Token> tokens, TokenClass cls, string line, int start, int end)
    {
        int first = start;
        while (first < end && char.IsWhiteSpace(line[first])) first++;
        int last = end;
        while (last > first && char.IsWhiteSpace(line[last - 1])) last--;

        if (first > start)
            tokens.Add(new Token(TokenClass.Whitespace, start, first - start));
        if (last > first)
            tokens.Add(new Token(cls, first, last - first));
        if (end > last)
            tokens.Add(new Token(TokenClass.Whitespace, last, end - last));
    }
}
