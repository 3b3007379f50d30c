/*
 * Three object comparison modes, named metadata, binary and parsed.
 */
namespace PrineVik.Core.Compare;

public enum ObjectCompareMode
{
    Metadata,
    Binary,
    Parsed,
}
