using System;
using System.Collections.Generic;

namespace PrineVik.Core.Syntax;

/// <summary>
/// Tokenizes DataWindow, query and pipeline source: statements such as
/// <c>text(band=header name=t_1 text="Name")</c> and the SQL inside them. A string left open at the
/// end of a line carries over to the next one.
/// </summary>
public sealed class DataWindowTokenizer : ITokenizer
{
    public static DataWindowTokenizer Instance { get; } = new();

    public string Language => "datawindow";

    // Words that are keywords without a following '(': the release statement and the SQL of a
    // query, matched without regard to case.
    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "release", "select", "distinct", "from", "where", "and", "or", "not", "in", "is", "null",
        "like", "between", "exists", "as", "join", "inner", "outer", "left", "right", "on", "group",
        "by", "having", "order", "asc", "desc", "union", "all", "insert", "into", "values", "update",
        "set", "delete", "case", "when", "then", "else", "end",
    };

    public IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state)
    {
        ArgumentNullException.ThrowIfNull(line);

        var tokens = new List<Token>();
        int i = 0;
        // Set after an '=', so the word that follows is read as the attribute's value.
        bool afterEquals = false;

        if (state.OpenQuote != '\0')
        {
            i = ScanString(line, 0, ref state);
            tokens.Add(new Token(TokenClass.String, 0, i));
        }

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

            // The export header's "$PBExportHeader$" is a directive, as in script.
            if (c is '$')
            {
                int close = line.IndexOf('$', i + 1);
                i = close < 0 ? line.Length : close + 1;
                tokens.Add(new Token(TokenClass.Directive, start, i - start));
                continue;
            }

            if (c is '"' or '\'')
            {
                state.OpenQuote = c;
                i = ScanString(line, i + 1, ref state);
                tokens.Add(new Token(TokenClass.String, start, i - start));
                afterEquals = false;
                continue;
            }

            if (char.IsDigit(c))
            {
                while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] is '.')) i++;
                tokens.Add(new Token(TokenClass.Number, start, i - start));
                afterEquals = false;
                continue;
            }

            // Words take dots, so "font.face" and "employee.emp_id" are single tokens.
            if (char.IsLetter(c) || c is '_')
            {
                while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] is '_' or '.')) i++;

                int next = i;
                while (next < line.Length && char.IsWhiteSpace(line[next])) next++;
                char following = next < line.Length ? line[next] : '\0';

                // A value wins over everything else; then a name before '=' is an attribute, and a
                // word that opens a parenthesis, like "datawindow(" or "COLUMN(", is a keyword.
                var cls = afterEquals ? TokenClass.AttributeValue :
                          following is '=' ? TokenClass.Attribute :
                          following is '(' || Keywords.Contains(line[start..i]) ? TokenClass.Keyword :
                          TokenClass.Identifier;
                tokens.Add(new Token(cls, start, i - start));
                afterEquals = false;
                continue;
            }

            if (c is '(' or ')' or ',' or ';' or '.' or ':')
            {
                tokens.Add(new Token(TokenClass.Punctuation, start, 1));
                i++;
                afterEquals = false;
                continue;
            }

            tokens.Add(new Token(TokenClass.Operator, start, 1));
            i++;
            afterEquals = c is '=';
        }

        return tokens;
    }

    // Scans from inside a string to just past its closing quote and clears the open quote; a '~'
    // escapes the next character, so "~"" does not close the string. With no close on the line the
    // string runs to the end and the quote stays open for the next line.
    static int ScanString(string line, int from, ref TokenizerState state)
    {
        int i = from;
        while (i < line.Length)
        {
            if (line[i] is '~')
            {
                i += 2;
                continue;
            }

            if (line[i] == state.OpenQuote)
            {
                state.OpenQuote = '\0';
                return i + 1;
            }

            i++;
        }

        return line.Length;
    }
}
