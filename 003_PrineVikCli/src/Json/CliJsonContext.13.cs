using System.Text.Json;
using System.Text.Json.Serialization;
using PrineVik.Cli.Json;
using PrineVik.Cli.Commands;
using PrineVik.Cli.Models;
using PrineVik.Core.Compare;
using PrineVik.Core.Reporting;
using ExportResult = PrineVik.Cli.Commands.ExportResult;
using HelpResult = PrineVik.Cli.Commands.HelpResult;
using InfoResult = PrineVik.Cli.Commands.InfoResult;
using ListResult = PrineVik.Cli.Commands.ListResult;
using ValidateResult = PrineVik.Cli.Commands.ValidateResult;
using TokensResult = PrineVik.Cli.Commands.TokensResult;

namespace PrineVik.Cli.Json;

[JsonSourceGenerationOptions(
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    WriteIndented = true,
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
public sealed partial class CliJsonContext : JsonSerializerContext;
