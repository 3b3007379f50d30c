using System.Diagnostics.CodeAnalysis;
using PrineVik.Cli.Commands;
using PrineVik.Cli.Json;
using PrineVik.Core.Hosting;
using PrineVik.Core.Reporting;

namespace PrineVik.Cli.Output;

/// <summary>The output format every command writes its result in.</summary>
public enum OutputFormat {
  /// <summary>The human-readable format; the default.</summary>
  Text,

  /// <summary>JSON.</summary>
  Json
}
