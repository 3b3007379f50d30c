using System.Diagnostics.CodeAnalysis;
using PrineVik.Cli.Commands;
using PrineVik.Cli.Json;
using PrineVik.Core.Check;
using PrineVik.Core.Diffing;
using PrineVik.Core.Format;
using PrineVik.Core.Hosting;
using PrineVik.Core.Parity;
using PrineVik.Core.Reporting;

namespace PrineVik.Cli.Output;

/// <summary>The output format every command writes its result in.</summary>
public enum OutputFormat {
  /// <summary>The human-readable format; the default.</summary>
  Text,

  /// <summary>JSON.</summary>
  Json
}
