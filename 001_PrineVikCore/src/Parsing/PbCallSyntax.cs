/*
 * Parses PowerBuilder's saved Name(attr=value, ...) call text into PbCall trees and resolves
 * tilde-escaped quoted values. Read walks the top-level calls, and ReadCall recurses into nested
 * ones, collecting named attributes, positional values and child calls with their offsets in the
 * input. Any failure inside a call returns null, and Read passes that up, so the whole text is
 * rejected rather than partly read. Unescape and Unquote work on single values and back
 * PbCallAttribute.Text.
 */
using System.Text;

namespace PrineVik.Core.Parsing;

/// <summary>Reader for the PowerBuilder call grammar inside an archived SELECT expression.
/// A tilde escapes the next character. A syntax that does not tokenize is rejected
/// and null is returned.</summary>
public static class PbCallSyntax
{
    /// <summary>
    /// Nesting limit for ReadCall's recursion; a call deeper than 128 levels makes the whole Read
    /// return null.
    /// </summary>
    private const int MaxCallDepth = 128;

    public static IReadOnlyList<PbCall>? Read(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        var calls = new List<PbCall>();
        var i = 0;
        while (true)
        {
            i = SkipSeparators(text, i);
            // Empty text, or text made only of separators, yields an empty list, not null.
            if (i >= text.Length) return calls;
            var call = ReadCall(text, ref i, depth: 1);
            // One malformed call discards the calls already read.
            if (call is null) return null;
            calls.Add(call);
        }
    }

    public static (string Text, int[] Map) Unescape(string quoted)
    {
        ArgumentNullException.ThrowIfNull(quoted);
        var istart = 0;
        var iend = quoted.Length;
        // Outer quotes are dropped only when both ends hold the same quote character. Example:
        // 'don~'t' gives Text "don't" and Map [1,2,3,4,6,7].
        if (iend >= 2 && quoted[0] is '"' or '\'' && quoted[^1] == quoted[0])
        {
            istart = 1;
            iend--;
        }
        var builder = new StringBuilder(iend - istart);
        var map = new List<int>(iend - istart);
        for (var i = istart; i < iend; i++)
        {
            var boundary = i;
            // An escaped character is mapped to the tilde's offset; a tilde in the last position
            // is kept as a literal.
            if (quoted[i] == '~' && i + 1 < iend) i++;
            builder.Append(quoted[i]);
            map.Add(boundary);
        }
        // End sentinel: Map has one more entry than Text, so the end of a range of output
        // characters maps back to an offset in the input.
        map.Add(iend);
        return (builder.ToString(), [.. map]);
    }

    internal static string Unquote(string value)
    {
        // Unquoted values keep their tildes, since only quoted values go through Unescape.
        var quoted = value.Length > 0 && value[0] is '"' or '\'';
        return quoted ? Unescape(value).Text : value;
    }

    /// <summary>Reads one call whose open parenthesis follows the name; i is left after its
    /// close parenthesis. Nested calls belong to their parent.</summary>
    private static PbCall? ReadCall(string text, ref int i, int depth)
    {
        if (depth > MaxCallDepth) return null;
        var start = i;
        var name = ReadName(text, ref i);
        if (name is null) return null;
        i = SkipBlanks(text, i);
        if (i >= text.Length || text[i] != '(') return null;
        i++;
        var attributes = new List<PbCallAttribute>();
        var calls = new List<PbCall>();
        while (true)
        {
            i = SkipSeparators(text, i);
            // Running out of text before the closing parenthesis rejects the call.
            if (i >= text.Length) return null;
            if (text[i] == ')')
            {
                i++;
                return new PbCall(name, start, i, attributes, calls);
            }
            var itemStart = i;
            if (text[i] is '"' or '\'')
            {
                var literal = ReadQuoted(text, ref i);
                if (literal is null) return null;
                attributes.Add(new(string.Empty, literal, itemStart, i));
                continue;
            }
            var itemName = ReadName(text, ref i);
            if (itemName is null)
            {
                // Items that do not start with a letter or underscore, such as numbers, become
                // nameless values; an empty run, as at a stray parenthesis, rejects the call.
                var raw = ReadUnquoted(text, ref i);
                if (raw.Length == 0) return null;
                attributes.Add(new(string.Empty, raw, itemStart, i));
                continue;
            }
            var afterName = SkipBlanks(text, i);
            if (afterName < text.Length && text[afterName] == '(')
            {
                // Nested call: rewind to its name and read it whole.
                i = itemStart;
                var nested = ReadCall(text, ref i, depth + 1);
                if (nested is null) return null;
                calls.Add(nested);
                continue;
            }
            if (afterName < text.Length && text[afterName] == '=')
            {
                i = SkipBlanks(text, afterName + 1);
                string? value;
                var quoted = i < text.Length && text[i] is '"' or '\'';
                if (quoted) value = ReadQuoted(text, ref i);
                else value = ReadUnquoted(text, ref i);
                if (value is null) return null;
                attributes.Add(new(itemName, value, itemStart, i));
                continue;
            }
            // A bare name with neither '=' nor '(' after it is kept as a nameless value.
            attributes.Add(new(string.Empty, itemName, itemStart, i));
        }
    }

    private static string? ReadName(string text, ref int i)
    {
        var start = i;
        // Callers check i < text.Length first; after the first letter or underscore, digits and #
        // $ . _ also belong to the name.
        if (!(char.IsLetter(text[i]) || text[i] == '_')) return null;
        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] is '#' or '$' or '.' or '_')) i++;
        return text[start..i];
    }

    /// <summary>Quoted run; a tilde escapes the next character. Returns the raw slice
    /// including both quotes, and advances past it.</summary>
    private static string? ReadQuoted(string text, ref int i)
    {
        var start = i;
        var quote = text[i++];
        while (i < text.Length)
        {
            // Skipping the tilde together with its next character keeps an escaped quote from
            // closing the run.
            if (text[i] == '~' && i + 1 < text.Length)
            {
                i += 2;
                continue;
            }
            if (text[i] == quote)
            {
                i++;
                return text[start..i];
            }
            i++;
        }
        return null;
    }

    /// <summary>Unquoted run up to a parenthesis, a comma or a blank that starts a new
    /// item; a tilde escapes the next character.</summary>
    private static string ReadUnquoted(string text, ref int i)
    {
        var start = i;
        while (i < text.Length)
        {
            var c = text[i];
            if (c == '~' && i + 1 < text.Length) { i += 2; continue; }
            if (c is '(' or ')' or ',')
                break;
            // A blank ends the value only when what follows starts a new item, so in "expr=a + b)"
            // the value read is "a + b".
            if ((char.IsWhiteSpace(c) && StartsItem(text, i)))
                break;
            i++;
        }
        return text[start..i].TrimEnd();
    }

    private static bool StartsItem(string text, int i)
    {
        var j = SkipBlanks(text, i);
        // The end of the text, a close parenthesis or a comma also counts as a boundary.
        if (j >= text.Length || text[j] is ')' or ',') return true;
        var n = j;
        if (ReadName(text, ref n) is null) return false;
        n = SkipBlanks(text, n);
        return n < text.Length && text[n] is '(' or '=';
    }

    private static int SkipBlanks(string text, int i)
    {
        while (i < text.Length && char.IsWhiteSpace(text[i]))
            i++;
        return i;
    }

    /// <summary>Skips whitespace, commas and NUL characters between items.</summary>
    private static int SkipSeparators(string text, int i)
    {
        while (i < text.Length && (char.IsWhiteSpace(text[i]) || text[i] is ',' or '\0'))
            i++;
        return i;
    }
}
