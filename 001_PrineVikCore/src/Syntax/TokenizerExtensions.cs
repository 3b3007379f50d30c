namespace PrineVik.Core.Syntax;

/// <summary>Helpers shared by the language tokenizers.</summary>
public static class TokenizerExtensions
{
    /// <summary>Tokenizes every line of a file in order, threading the multi-line state through.</summary>
    public static IReadOnlyList<IReadOnlyList<Token>> TokenizeAll(this ITokenizer tokenizer, IReadOnlyList<string> lines)
    {
        ArgumentNullException.ThrowIfNull(tokenizer);
        ArgumentNullException.ThrowIfNull(lines);

        var result = new List<IReadOnlyList<Token>>(lines.Count);
        // The same state variable is passed by reference to every line, so a construct left open
        // at the end of one line carries into the next; starting each line from Initial would lose
        // it.
        var state = TokenizerState.Initial;
        foreach (var line in lines)
            result.Add(tokenizer.Tokenize(line, ref state));
        return result;
    }

    /// <summary>The tokens of a line with Whitespace dropped: what a statement reading treats as content.</summary>
    public static List<Token> Significant(this IReadOnlyList<Token> tokens)
    {
        ArgumentNullException.ThrowIfNull(tokens);
        // Only Whitespace is dropped; comments stay.
        return tokens.Where(t => t.Class != TokenClass.Whitespace).ToList();
    }
}
