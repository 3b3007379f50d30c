/*
 * Distinguishes fragments that were located, inserted, or derived.
 */
namespace PrineVik.Core.Model;

public enum MergedFragmentKind
{
    Located,
    Inserted,
    Derived,
}
