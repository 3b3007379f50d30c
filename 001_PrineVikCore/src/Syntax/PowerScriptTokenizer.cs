/*
 * Tokenizes PowerScript source one line at a time into whitespace, comments, '$' directives,
 * strings, numbers, words, punctuation and operators. Nested block comments are carried to later
 * lines through InBlockComment and CommentDepth in TokenizerState. At each position Tokenize tries
 * its cases in a fixed order and hands string, operator and comment scanning to ScanString,
 * OperatorLength and CommentEnd. Two static helpers rerun Instance from a fresh state to decide
 * whether a line ends in an '&' that continues the statement or an open string onto the next line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrineVik.Core.Syntax;

public sealed class PowerScriptTokenizer : ITokenizer
{
    public static PowerScriptTokenizer Instance { get; } = new();

    public string Language => "powerscript";

    // Keywords and built-in type names, matched without regard to case.
    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "and", "autoinstantiate", "call", "case", "catch", "choose", "close", "commit", "connect",
        "constant", "continue", "create", "cursor", "declare", "delete", "describe", "destroy",
        "disconnect", "do", "dynamic", "else", "elseif", "end", "enumerated", "event", "execute",
        "exit", "external", "false", "fetch", "finally", "first", "for", "forward", "from",
        "function", "global", "goto", "halt", "if", "immediate", "indirect", "insert", "into",
        "is", "last", "library", "local", "loop", "next", "not", "of", "on", "open", "or",
        "parent", "post", "prepare", "prior", "private", "privateread", "privatewrite", "procedure",
        "protected", "protectedread", "protectedwrite", "prototypes", "public", "read", "readonly",
        "ref", "return", "rollback", "rpcfunc", "select", "selectblob", "set", "shared", "static",
        "step", "subroutine", "super", "system", "systemread", "systemwrite", "then", "this",
        "throw", "throws", "to", "trigger", "true", "try", "type", "until", "update", "updateblob",
        "using", "variables", "while", "with", "within", "write", "_debug",
    };

    static readonly HashSet<string> Types = new(StringComparer.OrdinalIgnoreCase)
    {
        "any", "blob", "boolean", "byte", "char", "character", "date", "datetime", "dec", "decimal",
        "double", "int", "integer", "long", "longlong", "longptr", "real", "string", "time", "uint",
        "ulong", "unsignedinteger", "unsignedlong", "window", "commandbutton", "datawindow",
        "datastore", "structure", "menu", "application", "nonvisualobject", "userobject",
        "function_object", "transaction", "message", "error", "environment",
    };

    public IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state)
    {
        ArgumentNullException.ThrowIfNull(line);

        var tokens = new List<Token>();
        int i = 0;

        while (i < line.Length)
        {
            if (state.InBlockComment)
            {
                int end = CommentEnd(line, i, ref state);
                tokens.Add(new Token(TokenClass.Comment, i, end - i));
                i = end;
                continue;
            }

            char c = line[i];

            if (char.IsWhiteSpace(c))
            {
                int start = i;
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                tokens.Add(new Token(TokenClass.Whitespace, start, i - start));
                continue;
            }

            // A '//' comment takes the rest of the line and sets no state, so it never reaches the
            // next line.
            if (c is '/' && i + 1 < line.Length && line[i + 1] is '/')
            {
                tokens.Add(new Token(TokenClass.Comment, i, line.Length - i));
                return tokens;
            }

            if (c is '/' && i + 1 < line.Length && line[i + 1] is '*')
            {
                state.InBlockComment = true;
                state.CommentDepth = 1;
                int end = CommentEnd(line, i + 2, ref state);
                tokens.Add(new Token(TokenClass.Comment, i, end - i));
                i = end;
                continue;
            }

            // A directive runs from '$' to the next '$' inclusive, or to the line end. A '$'
            // inside a word is taken by the word scan below instead.
            if (c is '$')
            {
                int close = line.IndexOf('$', i + 1);
                int end = close < 0 ? line.Length : close + 1;
                tokens.Add(new Token(TokenClass.Directive, i, end - i));
                i = end;
                continue;
            }

            if (c is '"' or '\'')
            {
                int start = i;
                i = ScanString(line, i, c);
                tokens.Add(new Token(TokenClass.String, start, i - start));
                continue;
            }

            // A leading '.' counts only before a digit, so '.5' is a Number and a lone '.' falls
            // to punctuation. The run also takes letters, so '1.5e3' or '10d' stays one token.
            if (char.IsDigit(c) || (c == '.' && i + 1 < line.Length && char.IsDigit(line[i + 1])))
            {
                int start = i;
                while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] == '.'))
                    i++;
                tokens.Add(new Token(TokenClass.Number, start, i - start));
                continue;
            }

            if (char.IsLetter(c) || c == '_')
            {
                int start = i;
                while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] is '$' or '_'))
                    i++;

                string word = line[start..i];
                // Keywords is checked before Types, so a word in both sets would be a Keyword.
                // Both lookups ignore case, so 'IF' and 'If' match 'if'.
                var cls = Keywords.Contains(word) ? TokenClass.Keyword :
                          Types.Contains(word) ? TokenClass.Type :
                          TokenClass.Identifier;
                tokens.Add(new Token(cls, start, i - start));
                continue;
            }

            // A ':' is punctuation unless another ':' follows it; then OperatorLength takes '::'
            // as one two-character operator.
            if ((c is '(' or ')' or '[' or ']' or '{' or '}' or ',' or ';' or ':' or '.') &&
                !(c is ':' && i + 1 < line.Length && line[i + 1] is ':'))
            {
                tokens.Add(new Token(TokenClass.Punctuation, i, 1));
                i++;
                continue;
            }

            // Every character no earlier branch claims, such as '&', '+' or '=', becomes an
            // Operator of one or two characters, so the loop always advances.
            int operatorLength = OperatorLength(line, i);
            tokens.Add(new Token(TokenClass.Operator, i, operatorLength));
            i += operatorLength;
        }

        return tokens;
    }

    // A doubled quote is an escape for the quote itself. ~ escapes the next character outright.
    static int ScanString(string line, int start, char quote)
    {
        // Scanning starts after the opening quote. In 'it''s' the middle pair of quotes is skipped
        // together, and the scan returns the index past the final quote. A '~' as the last
        // character of the line escapes nothing and is read as plain text. With no closing quote
        // the result is the line length.
        int i = start + 1;

        while (i < line.Length)
        {
            char c = line[i];

            if (c is '~' && i + 1 < line.Length)
            {
                i += 2;
                continue;
            }

            if (c == quote)
            {
                if (i + 1 < line.Length && line[i + 1] == quote)
                {
                    i += 2;
                    continue;
                }

                return i + 1;
            }

            i++;
        }

        return line.Length;
    }

    static int OperatorLength(string line, int i)
    {
        // Only the listed pairs are two characters long, so '++' or '==' come out as two
        // one-character operators.
        if (i + 1 < line.Length)
        {
            string twoChar = line.Substring(i, 2);
            if (twoChar is "<=" or ">=" or "<>" or "+=" or "-=" or "*=" or "/=" or "::")
                return 2;
        }

        return 1;
    }

    // Scans to the comment's matching close and returns the position past it. The comment
    // may run to the end of the line, in which case the scan stops there.
    static int CommentEnd(string line, int from, ref TokenizerState state)
    {
        if (state.CommentDepth == 0)
            state.CommentDepth = 1;

        int i = from;
        // The loop stops one short of the end because both markers are two characters long; a lone
        // '*' or '/' in the last position is plain comment text.
        while (i + 1 < line.Length)
        {
            if (line[i] is '/' && line[i + 1] is '*')
            {
                state.CommentDepth++;
                i += 2;
            }
            else if (line[i] is '*' && line[i + 1] is '/')
            {
                i += 2;
                if (--state.CommentDepth == 0)
                {
                    state.InBlockComment = false;
                    return i;
                }
            }
            else
            {
                i++;
            }
        }

        // No matching close was found on this line. InBlockComment stays set and CommentDepth
        // keeps its count, so the next line resumes inside the comment.
        return line.Length;
    }

    // True when the line ends inside a string literal that runs to the end of the line
    // and whose last character is the & continuation mark.
    public static bool ContinuesStringOnNextLine(string line)
    {
        ArgumentNullException.ThrowIfNull(line);

        // Trailing whitespace is trimmed so that an '&' followed by spaces still counts. A closed
        // string ends with its quote, so a String token that ends at the trimmed length with '&'
        // as its last character must be a string left open, as in 's = "abc &'.
        string trimmed = line.TrimEnd();
        if (!trimmed.EndsWith('&'))
            return false;

        // Each check starts from Initial, so a block comment opened on an earlier line is not
        // taken into account.
        TokenizerState state = TokenizerState.Initial;
        Token last = Instance.Tokenize(trimmed, ref state).LastOrDefault(t => t.Class is not TokenClass.Whitespace);
        bool endsInString = last.Class is TokenClass.String &&
                            last.End == trimmed.Length &&
                            last.Length > 1 &&
                            trimmed[last.Start] is '"' or '\'';

        return endsInString && trimmed[^1] == '&';
    }

    public static bool ContinuesOnNextLine(string line)
    {
        ArgumentNullException.ThrowIfNull(line);

        string trimmed = line.TrimEnd();
        if (!trimmed.EndsWith('&'))
            return false;

        // Decided by class and position, not by text: a string literal may itself end with '&'.
        var state = TokenizerState.Initial;
        // The untrimmed line is tokenized, but trailing whitespace tokens are skipped, so End is
        // compared with the trimmed length. 'a = b + &' ends in an Operator '&' and returns true.
        // In 's = "x &' the '&' lies inside a String, and in '// x &' inside a Comment, so both
        // return false.
        var last = Instance.Tokenize(line, ref state).LastOrDefault(t => t.Class is not TokenClass.Whitespace);
        return last.Class is TokenClass.Operator && last.End == trimmed.Length;
    }
}
