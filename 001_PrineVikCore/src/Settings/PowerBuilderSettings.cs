/*
 * Immutable record of PowerBuilder comparison options set only at initialisation; the mode
 * defaults to Parsed and every flag defaults to true.
 */
using System.Text.Json.Serialization;

namespace PrineVik.Core.Settings;

/// <summary>Persisted settings for the PowerBuilder comparer.</summary>
public sealed record PowerBuilderSettings
{
    /// <summary>
    /// Written and read as the enum member's name rather than its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ObjectCompareType ObjectCompareType
    {
        get => field;
        init;
    } = ObjectCompareType.Parsed;

    public bool SyncModifiedFunctionNames
    {
        get => field;
        init;
    } = true;

    public bool IncludeDataWindowKeyFeatures
    {
        get => field;
        init;
    } = true;

    public bool NormaliseDataWindowAttributeCase
    {
        get => field;
        init;
    } = true;

    public bool NormaliseDataWindowUnquotedCase
    {
        get => field;
        init;
    } = true;
}
