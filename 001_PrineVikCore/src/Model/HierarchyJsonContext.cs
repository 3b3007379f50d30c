using System.Text.Json.Serialization;

namespace PrineVik.Core.Model;

[JsonSerializable(typeof(ParsedDocumentDto))]
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = true, UseStringEnumConverter = true)]
internal sealed partial class HierarchyJsonContext : JsonSerializerContext
{
}
