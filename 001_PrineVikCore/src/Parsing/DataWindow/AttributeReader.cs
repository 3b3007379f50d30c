/*
 * Parses the name=value list inside the first parenthesised group of a DataWindow statement.
 * ReadAll walks that group once, skipping commas and whitespace and reading a name made of
 * letters, digits, dots and underscores. It then reads a value whose end ReadValueEnd finds by
 * quoting and parenthesis rules. Each pair becomes a DataWindowAttribute with its source offsets,
 * and Read flattens the same list into a case-insensitive dictionary.
 */
namespace PrineVik.Core.Parsing.DataWindow;

internal sealed record DataWindowAttribute(
    string Name,
    string Text,
    string RawValue,
    string Value,
    int Start,
    int End);

internal static class AttributeReader
{
    public static IReadOnlyDictionary<string, string> Read(string statement)
    {
        Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);
        foreach (DataWindowAttribute attribute in ReadAll(statement))
        {
            // Duplicate names keep their first value, and names are compared without regard to
            // case.
            values.TryAdd(attribute.Name, attribute.Value);
        }

        return values;
    }

    public static IReadOnlyList<DataWindowAttribute> ReadAll(string statement)
    {
        int open = DwScanner.IndexOfOutsideQuotes(statement, "(", 0);
        if (open < 0)
        {
            return [];
        }

        int close = DwScanner.MatchingParenthesis(statement, open);
        // An unbalanced group is read to the end of the statement.
        if (close < 0)
        {
            close = statement.Length;
        }

        List<DataWindowAttribute> attributes = [];
        int position = open + 1;
        while (position < close)
        {
            while (position < close && (char.IsWhiteSpace(statement[position]) || statement[position] == ','))
            {
                position++;
            }

            int nameStart = position;
            while (position < close && (char.IsLetterOrDigit(statement[position]) || statement[position] is '.' or '_'))
            {
                position++;
            }

            // A character that cannot start a name is stepped over, so the loop always advances.
            if (position == nameStart)
            {
                position++;
                continue;
            }

            string name = statement[nameStart..position];
            while (position < close && char.IsWhiteSpace(statement[position]))
            {
                position++;
            }

            // A name not followed by '=' is a bare word. It is skipped up to the next whitespace
            // and produces no attribute.
            if (position >= close || statement[position] != '=')
            {
                while (position < close && !char.IsWhiteSpace(statement[position]))
                {
                    position++;
                }

                continue;
            }

            position++;
            while (position < close && char.IsWhiteSpace(statement[position]))
            {
                position++;
            }

            int valueStart = position;
            int valueEnd = ReadValueEnd(statement, position, close);
            // An empty value, such as "name=" right before the group's end or before a comma, is
            // dropped. The outer loop then skips the comma.
            if (valueEnd <= valueStart)
            {
                continue;
            }

            string rawValue = statement[valueStart..valueEnd];
            // Only one matching pair of outer quotes is removed, and tilde escapes inside stay as
            // written. For example, "column(type=char(10) name=emp_id dbname="emp.emp_id")" gives
            // the values char(10), emp_id and emp.emp_id.
            string value = rawValue.Length >= 2 && (rawValue[0] == '"' || rawValue[0] == '\'') && rawValue[^1] == rawValue[0]
                ? rawValue[1..^1]
                : rawValue;

            attributes.Add(new DataWindowAttribute(
                name,
                statement[nameStart..valueEnd],
                rawValue,
                value,
                nameStart,
                valueEnd));
            position = valueEnd;
        }

        return attributes;
    }

    private static int ReadValueEnd(string text, int start, int limit)
    {
        if (start >= limit)
        {
            return start;
        }

        char first = text[start];
        if (first is '"' or '\'')
        {
            for (int index = start + 1; index < limit; index++)
            {
                char current = text[index];
                // A tilde escapes the next character, so an escaped quote does not end the value.
                // An unterminated quote runs to the limit.
                if (current == '~' && index + 1 < limit)
                {
                    index++;
                    continue;
                }

                if (current == first)
                {
                    return index + 1;
                }
            }

            return limit;
        }

        if (text[start] == '(')
        {
            int close = DwScanner.MatchingParenthesis(text, start);
            return close >= 0 && close < limit ? close + 1 : limit;
        }

        // An unquoted value may hold nested parentheses, as in char(10). Whitespace or a comma
        // ends it only at depth zero, and a ')' at depth zero stays part of the value.
        int depth = 0;
        for (int index = start; index < limit; index++)
        {
            char current = text[index];
            if (current == '(')
            {
                depth++;
                continue;
            }

            if (current == ')' && depth > 0)
            {
                depth--;
                continue;
            }

            if (depth == 0 && (char.IsWhiteSpace(current) || current == ','))
            {
                return index;
            }
        }

        return limit;
    }
}
