/*
 * Tokenizes one line per call and carries state across lines through the ref parameter.
 */
namespace PrineVik.Core.Syntax;

public interface ITokenizer
{
    string Language { get; }
    IReadOnlyList<Token> Tokenize(string line, ref TokenizerState state);
}
