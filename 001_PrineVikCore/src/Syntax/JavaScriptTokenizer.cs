using System;
using System.Collections.Generic;

namespace PrineVik.Core.Syntax;

/// <summary>
/// Tokenizes JavaScript lines. Block comments and template literals, with the <c>${…}</c>
/// expressions inside them, carry over to the next line through the state; so does the reading of
/// a <c>/</c> as division or as the start of a regular expression.
/// </summary>
public sealed class JavaScriptTokenizer : ITokenizer
{
    public static JavaScriptTokenizer Instance { get; } = new();

    public string Language => "javascript";

    static readonly HashSet<string> Keywords = new(StringComparer.Ordinal)
    {
        "async", "await", "break", "case", "catch", "class", "const", "continue", "debugger",
        "default", "delete", "do", "else", "export", "extends", "false", "finally", "for", "from",
        "function", "get", "if", "import", "in", "instanceof", "let", "new", "null", "of", "return",
        "set", "static", "super", "switch", "this", "throw", "true", "try", "typeof", "undefined",
        "var", "void", "while", "with", "yield",
    };

    // Keywords that stand for a value, so a '/' after them divides.
    static readonly HashSet<string> ValueKeywords = new(StringComparer.Ordinal)
    {
        "false", "null", "super", "this", "true", "undefined",
    };

    public IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state)
    {
        ArgumentNullException.ThrowIfNull(line);

        var tokens = new List<Token>();
        // The innermost ${…} expression open, or null in code outside any template literal, where
        // each line starts as if after an operator.
        JavaScriptTemplateState? level = state.JavaScriptTemplate;
        bool canStartExpression = level?.CanStartExpression ?? true;
        bool afterDot = level?.AfterDot ?? false;
        int i = 0;

        while (i < line.Length)
        {
            char c = line[i];
            int start = i;

            if (state.InBlockComment)
            {
                int close = line.IndexOf("*/", i, StringComparison.Ordinal);
                state.InBlockComment = close < 0;
                i = close < 0 ? line.Length : close + 2;
                tokens.Add(new Token(TokenClass.Comment, start, i - start));
                continue;
            }

            // Template text, whether it begins with the backtick, goes on from an earlier line, or
            // resumes at the '}' that closes a ${…} expression, is one string token up to and
            // including the backtick or the "${" that ends it.
            if (state.OpenQuote is '`' || c is '`' ||
                (c is '}' && level is { BraceDepth: 0 }))
            {
                if (state.OpenQuote is not '`')
                {
                    if (c is '}')
                        level = level!.Parent;
                    i++;
                }

                i = ScanTemplate(line, i, ref state, ref level);
                tokens.Add(new Token(TokenClass.String, start, i - start));
                // A ${ begins code where an expression may start; a closed literal is a value.
                canStartExpression = line[i - 1] is '{' && state.OpenQuote is not '`';
                afterDot = false;
                continue;
            }

            if (char.IsWhiteSpace(c))
            {
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                tokens.Add(new Token(TokenClass.Whitespace, start, i - start));
                continue;
            }

            if (c is '/' && i + 1 < line.Length && line[i + 1] is '/')
            {
                tokens.Add(new Token(TokenClass.Comment, start, line.Length - start));
                break;
            }

            if (c is '/' && i + 1 < line.Length && line[i + 1] is '*')
            {
                state.InBlockComment = true;
                i += 2;
                int close = line.IndexOf("*/", i, StringComparison.Ordinal);
                if (close >= 0)
                {
                    state.InBlockComment = false;
                    i = close + 2;
                }
                else
                {
                    i = line.Length;
                }

                tokens.Add(new Token(TokenClass.Comment, start, i - start));
                continue;
            }

            bool wasAfterDot = afterDot;
            afterDot = false;

            // A '/' where an expression may start opens a regular expression; anywhere else it
            // divides. A regular expression never spans lines.
            if (c is '/' && canStartExpression && ScanRegex(line, i) is var regexEnd and > 0)
            {
                i = regexEnd;
                tokens.Add(new Token(TokenClass.String, start, i - start));
                canStartExpression = false;
                continue;
            }

            if (c is '"' or '\'')
            {
                i++;
                while (i < line.Length && line[i] != c)
                    i += line[i] is '\\' ? 2 : 1;
                // An unclosed string runs to the end of the line.
                i = Math.Min(i + 1, line.Length);
                tokens.Add(new Token(TokenClass.String, start, i - start));
                canStartExpression = false;
                continue;
            }

            if (char.IsDigit(c) || (c is '.' && i + 1 < line.Length && char.IsDigit(line[i + 1])))
            {
                while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] is '.' or '_')) i++;
                tokens.Add(new Token(TokenClass.Number, start, i - start));
                canStartExpression = false;
                continue;
            }

            if (char.IsLetter(c) || c is '_' or '$')
            {
                while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] is '_' or '$')) i++;

                string word = line[start..i];
                // After a '.', every word is a member name, so "list.delete" holds no keyword.
                bool keyword = !wasAfterDot && Keywords.Contains(word);
                tokens.Add(new Token(keyword ? TokenClass.Keyword : TokenClass.Identifier, start, i - start));
                canStartExpression = keyword && !ValueKeywords.Contains(word);
                continue;
            }

            if (c is '(' or ')' or '[' or ']' or '{' or '}' or ',' or ';' or ':' or '.')
            {
                // Braces inside a ${…} expression are counted, so only its own '}' ends it.
                if (level is not null && c is '{')
                    level = level with { BraceDepth = level.BraceDepth + 1 };
                else if (level is not null && c is '}')
                    level = level with { BraceDepth = level.BraceDepth - 1 };

                tokens.Add(new Token(TokenClass.Punctuation, start, 1));
                i++;
                canStartExpression = c is not (')' or ']' or '}');
                afterDot = c is '.';
                continue;
            }

            // Operators are one character each, so an arrow reads as '=' then '>'.
            tokens.Add(new Token(TokenClass.Operator, start, 1));
            i++;
            canStartExpression = true;
        }

        state.JavaScriptTemplate = level is null ? null! :
            level with { CanStartExpression = canStartExpression, AfterDot = afterDot };
        return tokens;
    }

    // Scans template text from from to just past the closing backtick or the "${" that interrupts
    // it, opening a new level for the expression; at the end of the line the text stays open.
    static int ScanTemplate(string line, int from, ref TokenizerState state, ref JavaScriptTemplateState? level)
    {
        state.OpenQuote = '\0';
        int i = from;
        while (i < line.Length)
        {
            char c = line[i];
            if (c is '\\')
            {
                i += 2;
                continue;
            }

            if (c is '`')
                return i + 1;

            if (c is '$' && i + 1 < line.Length && line[i + 1] is '{')
            {
                level = new JavaScriptTemplateState(0, level);
                return i + 2;
            }

            i++;
        }

        state.OpenQuote = '`';
        return line.Length;
    }

    // Returns the position just past a regular expression starting at start, its flags included,
    // or -1 when no closing '/' follows on the line. A '/' inside a character class does not close it.
    static int ScanRegex(string line, int start)
    {
        bool inClass = false;
        for (int i = start + 1; i < line.Length; i++)
        {
            char c = line[i];
            if (c is '\\')
                i++;
            else if (c is '[')
                inClass = true;
            else if (c is ']')
                inClass = false;
            else if (c is '/' && !inClass)
            {
                i++;
                while (i < line.Length && char.IsLetter(line[i])) i++;
                return i;
            }
        }

        return -1;
    }
}
