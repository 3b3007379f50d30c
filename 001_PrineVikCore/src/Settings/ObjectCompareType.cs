/*
 * Settings value with the same three names as ObjectCompareMode: metadata, binary, parsed.
 */
namespace PrineVik.Core.Settings;

public enum ObjectCompareType
{
    Metadata,
    Binary,
    Parsed,
}
