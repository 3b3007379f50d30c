namespace PrineVik.Core.SourceControl
{
    using System.Text.Json.Serialization;

    [JsonSourceGenerationOptions(WriteIndented = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, UseStringEnumConverter = true)]
    [JsonSerializable(typeof(IntegrationsFile))]
    public sealed partial class IntegrationsJsonContext : JsonSerializerContext
    {
    }
}
