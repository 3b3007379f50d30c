/*
 * Immutable record of XML comparison options set only at initialisation; the comparison mode
 * defaults to Parsed.
 */
using System.Text.Json.Serialization;

namespace PrineVik.Core.Settings;

/// <summary>Persisted settings for the XML comparer.</summary>
public sealed record XmlSettings
{
    /// <summary>
    /// Serialised as the enum member's name, not its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public XmlCompareType CompareType
    {
        get => field;
        init;
    } = XmlCompareType.Parsed;

    /// <summary>
    /// Each Ignore flag from here on starts false unless set when the record is created.
    /// </summary>
    public bool IgnoreAttributeSequence
    {
        get => field;
        init;
    }

    public bool IgnoreNamespaceDefinition
    {
        get => field;
        init;
    }

    public bool IgnoreNamespacePrefix
    {
        get => field;
        init;
    }

    public bool IgnoreComments
    {
        get => field;
        init;
    }

    public bool IgnoreCData
    {
        get => field;
        init;
    }

    public bool IgnoreElementSequence
    {
        get => field;
        init;
    }
}
