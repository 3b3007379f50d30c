/*
 * Names the two sides of a pair comparison: old and new.
 */
namespace PrineVik.Core.Compare;

public enum ComparisonSide
{
    Old,
    New,
}
