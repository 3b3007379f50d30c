/*
 * A library's overall condition, from valid through damaged to unreadable or missing.
 */
namespace PrineVik.Core.Pbl;

public enum LibraryState
{
    Valid,
    Warnings,
    Damaged,
    Unreadable,
    Missing,
}
