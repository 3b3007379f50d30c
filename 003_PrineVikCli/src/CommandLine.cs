using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Commands;
using PrineVik.Cli.Output;
using PrineVik.Core.Hosting;
using PrineVik.Core.Reporting;

namespace PrineVik.Cli;

/// <summary>
///   Runs one command with its arguments.
/// </summary>
/// <param name="args">The cursor on the command's arguments.</param>
/// <param name="output">The run's output channel.</param>
/// <returns>A process exit code.</returns>
public delegate int CommandHandler(ArgumentList args, CliOutput output);

/// <summary>
///   Runs one command, writing its result in a given output format.
/// </summary>
/// <param name="args">The command's remaining arguments, the options already read off the front.</param>
/// <param name="format">The output format the command's options selected.</param>
/// <returns>The command's exit code.</returns>
public delegate int DirectCommandHandler(ArgumentList args, OutputFormat format);

/// <summary>
///   Builds the document for one kind of report from a command's remaining arguments and options.
/// </summary>
/// <param name="args">The command's remaining arguments, the options already read off the front.</param>
/// <param name="kind">The report kind.</param>
/// <param name="options">The report options.</param>
/// <returns>The document to render.</returns>
public delegate ReportDocument DocumentReportBuilder(ArgumentList args, string kind, ReportOptions options);
