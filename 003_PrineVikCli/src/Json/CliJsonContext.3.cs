using System.Text.Json.Serialization;

namespace PrineVik.Cli.Json;

/// <summary>
/// Source-generated <see cref="JsonSerializerContext"/> for the CLI's JSON
/// envelopes. Two config notes:
/// <list type="bullet">
///   <item><c>JsonIgnoreCondition.WhenWritingNull</c> so optional fields
///         (diagnostics, message, remedy) disappear when unset instead of
///         appearing as <c>null</c> — the envelope spec says optional
///         fields are omitted, not null.</item>
///   <item><c>JsonKnownNamingPolicy.CamelCase</c> matches the spec's
///         <c>{"ok":true,"command":"list","result":{…}}</c> shape.</item>
/// </list>
/// </summary>
[JsonSourceGenerationOptions(
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    UseStringEnumConverter = true,
    WriteIndented = true,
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
public sealed partial class CliJsonContext : JsonSerializerContext { }
