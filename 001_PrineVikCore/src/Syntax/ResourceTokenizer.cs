/*
 * Splits a reference into words and the separators '(', ')', '.', '/', ':' and '\'. Words up to
 * the first '(' are classed as Directive and words after it as Identifier, and the state is
 * neither read nor changed.
 */
using System;
using System.Collections.Generic;

namespace PrineVik.Core.Syntax;

public sealed class ResourceTokenizer : ITokenizer
{
    public static ResourceTokenizer Instance { get; } = new();

    public string Language => "ini";

    public IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state)
    {
        ArgumentNullException.ThrowIfNull(line);

        var tokens = new List<Token>();
        // lastDot holds the index of the first '(', or -1 if there is none. In 'lib.pbl(obj)' it
        // is 7, so 'lib' and 'pbl' are Directives and 'obj', starting at 8, is an Identifier. With
        // no '(' every word is a Directive.
        int lastDot = line.IndexOf('(', StringComparison.Ordinal);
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

            if (IsSeparator(c))
            {
                tokens.Add(new Token(TokenClass.Punctuation, start, 1));
                i++;
                continue;
            }

            while (i < line.Length && !char.IsWhiteSpace(line[i]) && !IsSeparator(line[i])) i++;

            TokenClass cls = lastDot >= 0 && start > lastDot ? TokenClass.Identifier : TokenClass.Directive;
            tokens.Add(new Token(cls, start, i - start));
        }

        return tokens;
    }

    static bool IsSeparator(char c) => c is '(' or ')' or '.' or '/' or ':' or '\\';
}
