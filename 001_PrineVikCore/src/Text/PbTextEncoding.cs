/*
 * Every encoding that SourceText.FromBytes can report; FromString records whichever encoding the
 * caller passes in.
 */
namespace PrineVik.Core.Text;

public enum PbTextEncoding
{
    Ansi,
    Utf8,
    Utf8Bom,
    Utf16Le,
    HexAscii,
}
