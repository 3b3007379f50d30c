/*
 * Why a library read failed: the input is not a library, or it could not be read.
 */
namespace PrineVik.Core.Pbl;

public enum LibraryReadFailure
{
    NotALibrary,
    Unreadable,
}
