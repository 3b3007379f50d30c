using System.Text.Json.Serialization;

namespace PrineVik.Cli.Json;

[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(LicenceResult))]
public sealed partial class LicenceJsonContext : JsonSerializerContext
{
}
