/*
 * A library's character format, either ANSI or Unicode.
 */
namespace PrineVik.Core.Pbl;

public enum PblFlavour
{
    Ansi,
    Unicode,
}
