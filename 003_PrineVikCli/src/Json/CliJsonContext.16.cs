using System.Text.Json.Serialization;

namespace PrineVik.Cli.Json;

/// <summary>
/// Source-generated <see cref="JsonSerializerContext"/> for all <c>--json</c> output DTOs.
/// Covers every envelope type used today so they are not forced onto the slow reflection path.
/// </summary>
[JsonSourceGenerationOptions(
    MaxDepth = 1024,
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    UseStringEnumConverter = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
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
public sealed partial class CliJsonContext : JsonSerializerContext;
