using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace PrineVik.Cli.Json;

/// <summary>
/// Source-generated JSON serialisation context for the PrineVik CLI. All serialised types must be
/// declared here so the publish pipeline does not need reflection-based JSON
/// (<see cref="System.Text.Json.JsonSerializer"/>&apos;s reflection path emits
/// IL2026 / IL3050 warnings under PublishAot=true). Numeric / string properties
/// follow the existing camelCase naming policy and null-skipping behaviour.
/// </summary>
[JsonSourceGenerationOptions(
    MaxDepth = 1024,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    WriteIndented = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true)]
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
