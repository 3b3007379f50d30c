using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Commands;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Core.Hosting;
using PrineVik.Core.Pbl;
using PrineVik.Core.Reporting;

namespace PrineVik.Cli;

/// <summary>
/// The embeddable command-line host for one <see cref="CliTool"/>, whatever
/// that tool's name.
///
/// Consumers call this single entry point as their entire Main() body; it
/// returns the process exit code. Usage, input and I/O problems are reported
/// as structured errors with exit code 2; exit code 4 means an unexpected
/// failure in the host, reported as a problem of code INTERNAL_ERROR.
/// </summary>
public static class CliHost
{
    /// <summary>
    /// Runs one tool against its arguments and returns the process exit
    /// code. The <paramref name="tool"/> describes the commands, the exit
    /// codes, the schemas and the handlers (<see cref="CliTool"/>).
    ///
    /// The output format is first peeked from the raw arguments so that a
    /// failure raised before or during parsing is still reported in the
    /// requested format.
    /// </summary>
    /// <param name="args">The command line after the program name.</param>
    /// <param name="tool">The tool whose commands this host runs.</param>
    /// <returns>
    /// The handler's exit code on a run; 2 for usage, input and I/O errors;
    /// 4 for an unexpected failure.
    /// </returns>
    public static int Run(string[] args, CliTool tool)
    {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(tool);
        // Set before parsing, so anything reached during this run, including the error paths, sees
        // this tool through CliTool.Current.
        CliTool.Current = tool;

        // Problems raised during parsing still need an output format: peek
        // it from the raw arguments first.
        var format = CliHost.PeekFormat(args);

        try
        {
            var flags = CommandCatalog.FlagOptionNames(tool);
            var arguments = ArgumentList.Parse(args, flags);
            // This replaces the peeked format. If the value is invalid, such as "--format xml",
            // the exception is reported in the peeked format, which is Text here.
            format = CliHost.ParseFormat(arguments.GetValue("format"));
            var wantsHelp = arguments.HasFlag("help", "h", "?");

            // The first positional selects the command; 'help' may name one
            // more command to document, and '--help' alongside a command
            // asks for that command's own help.
            var first = arguments.Positional.Count > 0 ? arguments.Positional[0] : "help";
            // With no positional, first is "help", so a bare invocation prints the top-level help.
            var helpQuery = string.Equals(first, "help", StringComparison.OrdinalIgnoreCase);
            var command = tool.Find(first);

            if (command is null)
                return CliHost.UnknownCommand(tool, first, format);
            // Positional[0] is the command itself, hence the minus one. With two declared
            // positionals, "cmd a b c" gives 3 > 2 and fails. A command with a repeated positional
            // accepts any count.
            if (!command.Positionals.Any(positional => positional.Repeated)
                && arguments.Positional.Count - 1 > command.Positionals.Count)
                throw new ArgumentParseException($"Too many positional arguments for '{first}'.");

            // For 'help', the topic is the next positional, or null for the top-level help. For
            // any other command it is the command itself, so '--help' documents that command.
            var helpTopic = helpQuery
                ? arguments.Positional.Count > 1 ? arguments.Positional[1] : null
                : first;
            if (helpQuery && helpTopic is not null && tool.Find(helpTopic) is null)
                return CliHost.UnknownCommand(tool, helpTopic, format);

            // Options are checked against the 'help' command's accepted options, not against those
            // of the topic it names.
            var unknown = CliHost.RejectUnknownOptions(tool, arguments, helpQuery ? "help" : first, format);
            if (unknown is not null) return unknown.Value;
            // Runs after the unknown-option check, so an unknown option is reported before a bad
            // flag value.
            arguments.ValidateFlagValues(flags);

            if (wantsHelp || helpQuery)
            {
                // Help may also write to --out. For 'cmd a --help --out a', the guard runs with
                // cmd's inputs and refuses it.
                CliHost.GuardDestinations(arguments, first);
                return CliHost.RunHelp(tool, arguments, format, helpTopic);
            }

            // Direct handlers bypass Gate and get no CliOutput, so no Commit is done for them
            // here.
            if (tool.DirectHandlers.TryGetValue(first, out var direct))
            {
                CliHost.GuardDestinations(arguments, first);
                return direct(arguments, format);
            }

            // Any per-command precondition vetoes the command before it runs.
            unknown = tool.Gate?.Invoke(first, format);
            if (unknown is not null) return unknown.Value;

            CliHost.GuardDestinations(arguments, first);
            // If the handler throws, disposal happens without Commit.
            using var output = new CliOutput(format,
                arguments.GetValue("out", "o"), arguments.HasFlag("quiet"), arguments.HasFlag("verbose"));
            // The output is committed only after the handler has returned.
            if (!tool.Handlers.TryGetValue(first, out var handler))
                return 2;
            var code = handler(arguments, output);
            output.Commit();
            return code;
        }
        catch (UnsafeOutputException unsafePath)
        {
            CliOutput.Error("BAD_ARGUMENTS", unsafePath.Message, format: format);
            return 2;
        }
        catch (ArgumentParseException problem)
        {
            CliOutput.Error("BAD_ARGUMENTS", problem.Message,
                $"Run '{tool.Name} help' for usage.", format);
            return 2;
        }
        catch (EntryNotFoundException entry)
        {
            CliOutput.Error(entry.Code, entry.Message, entry.Hint, format);
            return 2;
        }
        catch (CliInputException problem)
        {
            CliOutput.Error(problem.Code, problem.Message, problem.Hint, format);
            return 2;
        }
        catch (PblException layout)
        {
            CliOutput.Error("NOT_A_CONTAINER", layout.Message, format: format);
            return 2;
        }
        catch (ReportException unknownNodeType)
        {
            CliOutput.Error("BAD_ARGUMENTS", unknownNodeType.Message,
                $"Run '{tool.Name} parse <file> --format json' for the node keys of an object.", format);
            return 2;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            CliOutput.Error("IO_ERROR", exception.Message, format: format);
            return 2;
        }
        catch (Exception bug)
        {
            // Any other failure is a bug in the host.
            CliOutput.Error("INTERNAL_ERROR", bug.Message,
                "This is a bug in prinevik — please report it.", format);
            // The only path that returns 4.
            return 4;
        }
    }

    /// <summary>
    /// Refuses an output destination that would overwrite one of the
    /// command's input files.
    /// </summary>
    private static void GuardDestinations(
        ArgumentList args, string command)
    {
        var explicitOutput = args.GetValue("out", "o");
        var resultFile = args.GetValue("output", "merged");
        // With neither --out/-o nor --output/--merged given, nothing needs checking.
        if (explicitOutput is null && resultFile is null) return;

        // For 'report', Positional[1] is the report kind, so the inputs start at index 2. For
        // export and extract, only the first argument after the command is an input. Help, schema
        // and license have no inputs.
        var candidates = command.ToLowerInvariant() switch
        {
            "help" or "schema" or "license" => Array.Empty<string>(),
            "report"
                => (args.Positional.Skip(2)),
            "export" or "extract"
                => (args.Positional.Skip(1).Take(1)),
            _
                => (args.Positional.Skip(1)),
        };
        // The '!entry' suffix is stripped only for these commands, and for 'report' only with the
        // kinds full, changes or script.
        var acceptsEntryAddresses = command.ToLowerInvariant()
            is "list" or "export" or "tokens" or "merge3" or "extract" or "compare" or "parse"
            || command.ToLowerInvariant() == "report"
                && args.Positional.Count > 1
                && args.Positional[1].ToLowerInvariant() is "full" or "changes" or "script";
        var inputs = candidates
            .Select(input => CliHost.InputFilePath(input, acceptsEntryAddresses))
            .ToArray();
        if (explicitOutput is not null)
            OutputGuard.EnsureDestination(explicitOutput, inputs);
        // The merged output of merge3 may overwrite one of its inputs; for
        // every other command it is checked against the inputs.
        if (resultFile is not null)
            OutputGuard.EnsureDestination(resultFile,
                command.Equals("merge3", StringComparison.OrdinalIgnoreCase) ? null : inputs);
    }

    /// <summary>
    /// An input's optional '!entry' suffix is not part of the file name —
    /// stripped only for the commands that accept entry addresses.
    /// </summary>
    private static string InputFilePath(
        string input, bool acceptsEntryAddresses)
        => acceptsEntryAddresses && !Path.Exists(input)
            && input.IndexOf('!', StringComparison.Ordinal) is > 0 and var bang && bang < input.Length - 1
                ? EntryAddress.Parse(input).ContainerPath
                : input;

    /// <summary>Parses the --format value, default text.</summary>
    private static OutputFormat ParseFormat(string? value)
        => value?.ToLowerInvariant() switch
        {
            null or "text" => OutputFormat.Text,
            "json" => OutputFormat.Json,
            _ => throw new ArgumentParseException(
                $"Unknown output format '{value}'. Expected 'text' or 'json'."),
        };

    /// <summary>
    /// Decides the output format before parsing: scans the raw arguments
    /// for --format json / --format=json.
    /// </summary>
    private static OutputFormat PeekFormat(string[] arguments)
    {
        for (var index = 0; index < arguments.Length; index++)
        {
            var argument = arguments[index];
            // Skips positionals and a lone "-".
            if (argument.Length < 2 || argument[0] != '-') continue;
            // Any number of leading dashes is accepted, so "-format json" also counts.
            var name = argument.TrimStart('-');
            var inlineValue = name.IndexOf('=', StringComparison.Ordinal);
            // "--format=json" takes the inline value. "--format json" takes the next argument,
            // whatever it is.
            var value = inlineValue >= 0
                ? name[(inlineValue + 1)..]
                : index + 1 < arguments.Length ? arguments[index + 1] : null;
            if (inlineValue >= 0) name = name[..inlineValue];
            // Only json changes the format. Any other or missing value stays Text, and ParseFormat
            // later reports an invalid value.
            if (string.Equals(name, "format", StringComparison.OrdinalIgnoreCase)
                && string.Equals(value, "json", StringComparison.OrdinalIgnoreCase))
                return OutputFormat.Json;
        }
        return OutputFormat.Text;
    }

    /// <summary>The usage error for an unrecognised command name.</summary>
    private static int UnknownCommand(CliTool tool, string name, OutputFormat format)
    {
        // The peer tool is named only when it is set and the name is one of its commands. The name
        // is still rejected as unknown.
        var hint = tool.ElsewhereTool is not null
                && tool.CommandsElsewhere.Contains(name, StringComparer.OrdinalIgnoreCase)
            ? $"'{name.ToLowerInvariant()}' is in {tool.ElsewhereTool}, part of prinevik. " +
              $"{tool.Name} has: {string.Join(", ", tool.Commands.Select(command => command.Name))}"
            : $"Known commands: {string.Join(", ", tool.Commands.Select(command => command.Name))}";
        CliOutput.Error("UNKNOWN_COMMAND", $"Unknown command '{name}'.", hint, format);
        return 2;
    }

    /// <summary>
    /// Emits the help for one command, or the top-level help of the whole
    /// tool.
    /// </summary>
    private static int RunHelp(
        CliTool tool, ArgumentList args, OutputFormat format, string? topic)
    {
        using var output = new CliOutput(format,
            args.GetValue("out", "o"), args.HasFlag("quiet"), args.HasFlag("verbose"));
        // JSON help always carries the whole catalog and ignores the topic.
        if (format == OutputFormat.Json)
        {
            output.Json(new HelpResult(1, tool.Name, tool.Version, tool.Commands,
                    CommandCatalog.GlobalOptions, tool.ExitCodes),
                CliJsonContext.Default.HelpResult);
        }
        else
        {
            // Line endings are normalised to "\n" whatever the platform.
            output.Text(CommandCatalog.RenderText(tool, topic).ReplaceLineEndings("\n"));
            // Tool-specific text is appended to the top-level help only.
            if (topic is null && tool.HelpTrailer is not null) output.Text(tool.HelpTrailer());
        }
        output.Commit();
        return 0;
    }

    /// <summary>
    /// Rejects options that the given command does not accept. Returns the
    /// usage-error exit code when any supplied option name is unknown,
    /// otherwise null.
    /// </summary>
    private static int? RejectUnknownOptions(
        CliTool tool, ArgumentList args, string command, OutputFormat format)
    {
        var accepted = CommandCatalog.AcceptedOptionNames(tool, command);
        // Unknown names are reported in the order they were supplied, all in one error.
        var unknown = args.SuppliedOptionNames.Where(name => !accepted.Contains(name)).ToList();
        if (unknown.Count == 0) return null;
        CliOutput.Error("UNKNOWN_OPTION",
            $"Unknown option{(unknown.Count > 1 ? "s" : "")} for '{command}': " +
            string.Join(", ", unknown.Select(option => "--" + option)),
            $"Run '{tool.Name} help {command}' for the accepted options.", format);
        return 2;
    }
}
