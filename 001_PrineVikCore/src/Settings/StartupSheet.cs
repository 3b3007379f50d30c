/*
 * Which sheet opens at startup: file selection, three-way compare, or none.
 */
namespace PrineVik.Core.Settings;

public enum StartupSheet
{
    FileSelection,
    ThreeWayCompare,
    None,
}
