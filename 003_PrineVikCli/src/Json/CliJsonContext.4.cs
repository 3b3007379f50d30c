using System.Text.Json.Serialization;

namespace PrineVik.Cli.Json
{
    /// <summary>
    /// Provides metadata initialization for CLI JSON contracts.
    /// </summary>
    [JsonSourceGenerationOptions(
        PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
        UseStringEnumConverter = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = true,
        MaxDepth = 1024
    )]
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
}
