using System.Text.Json.Serialization;

namespace PrineVik.Cli.Json;

/// <summary>
/// Unified JSON output envelopes for CLI commands.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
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
