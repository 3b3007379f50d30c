/*
 * Whether XML is compared as plain text or as parsed structure.
 */
namespace PrineVik.Core.Settings;

public enum XmlCompareType
{
    Text,
    Parsed,
}
