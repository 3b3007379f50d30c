/*
 * Finds positions in DataWindow text while ignoring anything inside single or double quotes. '~'
 * is treated as an escape that skips the next character, both inside and outside quotes. Both
 * scanners return -1 when nothing is found.
 */
namespace PrineVik.Core.Parsing.DataWindow;

internal static class DwScanner
{
    public static int IndexOfOutsideQuotes(string text, string needle, int from)
    {
        char quote = '\0';
        for (int index = from; index <= text.Length - needle.Length; index++)
        {
            char current = text[index];
            if (current == '~')
            {
                index++;
                continue;
            }

            if (quote != '\0')
            {
                if (current == quote)
                {
                    quote = '\0';
                }

                continue;
            }

            if (current is '"' or '\'')
            {
                quote = current;
                continue;
            }

            // The match is ordinal and case-insensitive, and is tried only at positions outside
            // quotes.
            if (string.Compare(text, index, needle, 0, needle.Length, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return index;
            }
        }

        return -1;
    }

    public static int MatchingParenthesis(string text, int openIndex)
    {
        int depth = 0;
        char quote = '\0';
        for (int index = openIndex; index < text.Length; index++)
        {
            char current = text[index];
            if (current == '~')
            {
                index++;
                continue;
            }

            if (quote != '\0')
            {
                if (current == quote)
                {
                    quote = '\0';
                }

                continue;
            }

            switch (current)
            {
                case '"' or '\'':
                    quote = current;
                    break;
                case '(':
                    depth++;
                    break;
                // Every ')' outside quotes lowers the depth, and the one that brings it to zero is
                // the match. For example, in a("x)" (b)) from index 1, the quoted ')' is ignored
                // and the last ')' is returned.
                case ')' when --depth == 0:
                    return index;
            }
        }

        return -1;
    }
}
