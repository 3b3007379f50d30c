using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;

namespace PrineVik.Cli;

/// <summary>
/// Everything a consumer passes to CliHost.Run to host one command-line tool:
/// the tool's identity, its commands, the per-command handlers, the schemas
/// it serves, and its help additions.
/// </summary>
public sealed class CliTool
{
    /// <summary>
    /// Handlers that receive the parsed arguments and the output format
    /// directly, keyed by command name (case-insensitive).
    /// </summary>
    public IReadOnlyDictionary<string, DirectCommandHandler> DirectHandlers { get; init; } =
        new Dictionary<string, DirectCommandHandler>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Tool name, e.g. "prinevik".</summary>
    public required string Name { get; init; }

    /// <summary>The help's title line.</summary>
    public required string Title { get; init; }

    /// <summary>Version stamped into every result and schema.</summary>
    public required string Version { get; init; }

    /// <summary>
    /// Optional name of the peer tool that holds the commands listed in
    /// <see cref="CommandsElsewhere"/>; used in the unknown-command hint.
    /// </summary>
    public string? ElsewhereTool { get; init; }

    /// <summary>
    /// Optional pre-dispatch veto. Returning non-null aborts the command
    /// with that exit code before its handler runs. Skipped by the help
    /// paths.
    /// </summary>
    public Func<string, OutputFormat, int?>? Gate { get; init; }

    /// <summary>
    /// Optional tool-specific text appended once to the top-level help.
    /// </summary>
    public Func<string>? HelpTrailer { get; init; }

    /// <summary>The report kinds this tool supports.</summary>
    public required IReadOnlyList<string> ReportKinds { get; init; }

    /// <summary>The command catalog: one entry per command, in help order.</summary>
    public required IReadOnlyList<CommandDto> Commands { get; init; }

    /// <summary>Builder for the tool's document reports, if any.</summary>
    public DocumentReportBuilder? DocumentReports { get; init; }

    /// <summary>The tool's exit codes.</summary>
    public required IReadOnlyList<ExitCodeDto> ExitCodes { get; init; }

    /// <summary>name → handler, the dispatch table.</summary>
    public required IReadOnlyDictionary<string, CommandHandler> Handlers { get; init; }

    /// <summary>schema names this tool serves.</summary>
    public required IReadOnlySet<string> Schemas { get; init; }

    /// <summary>The report footer.</summary>
    public PrineVik.Core.Reporting.ReportFooter? Footer { get; init; }

    /// <summary>
    /// Commands that live in the peer tool <see cref="ElsewhereTool"/>;
    /// naming one here is still an unknown command, with a hint pointing at
    /// the peer.
    /// </summary>
    public IReadOnlyList<string> CommandsElsewhere { get; init; } = [];

    /// <summary>Find a command by name (case-insensitive).</summary>
    public CommandDto? Find(string name) =>
        Commands.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>The tool whose process is currently running.</summary>
    public static CliTool? Current { get; internal set; }
}
