/*
 * Selects no inline diff, or an inline diff by character or by token.
 */
namespace PrineVik.Core.Diff;

public enum InlineDiffMode
{
    None,
    Character,
    Token,
}
