using System.Text.Json.Serialization;

namespace PrineVik.Cli.Json;

/// <summary>
/// Source-gen context for the CLI DTOs: camelCase property names + string
/// enum converters throughout, so DTOs carry runtime-parseable wire strings
/// rather than typed enums.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    UseStringEnumConverter = true,
    MaxDepth = 1024)]
[JsonSerializable(typeof(ErrorEnvelope))]
[JsonSerializable(typeof(InfoResult))]
[JsonSerializable(typeof(ListResult))]
[JsonSerializable(typeof(ValidateResult))]
[JsonSerializable(typeof(ExportResult))]
[JsonSerializable(typeof(HelpResult))]
[JsonSerializable(typeof(TokensResult))]
[JsonSerializable(typeof(CompareResult))]
[JsonSerializable(typeof(CompareLibraryResult))]
[JsonSerializable(typeof(MergeResultDto))]
[JsonSerializable(typeof(ReportResultDto))]
[JsonSerializable(typeof(SchemaListResult))]
[JsonSerializable(typeof(CheckResult))]
public sealed partial class CliJsonContext : JsonSerializerContext
{
}
