/*
 * Kinds of recent entry: pair, folders, selection, or three-way.
 */
namespace PrineVik.Core.Settings;

public enum RecentKind
{
    Pair,
    Folders,
    Selection,
    ThreeWay,
}
