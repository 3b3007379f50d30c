/*
 * Builds the command catalogue for the prinevik-cli tool and passes it, with the raw arguments, to
 * CliHost.Run, which owns the rest of the run. Named commands map to CommandHandler delegates,
 * while "license" alone is registered as a direct handler; both dictionaries match command names
 * ignoring case. The gate delegate returns null for commands the licence code marks exempt, and
 * otherwise returns LicenceCommands.Gate for the requested output format. The help output ends
 * with HelpTrailer, which queries this machine's licence status each time it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PrineVik.Cli;
using PrineVik.Cli.Commands;
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Output;
using PrineVik.Licensing;

internal sealed class Program
{
    private static int Main(string[] args)
    {
        CliTool catalog = new()
        {
            Name = "prinevik-cli",
            Title = "prinevik — PowerBuilder compare and merge toolkit",
            Version = typeof(Program).Assembly.GetName().Version?.ToString(3) ?? "0.0.0",
            Commands =
            [
                CommandCatalog.Info("prinevik-cli"),
                CommandCatalog.List("prinevik-cli"),
                CommandCatalog.Export("prinevik-cli"),
                CommandCatalog.Extract("prinevik-cli"),
                CommandCatalog.Validate("prinevik-cli"),
                CommandCatalog.Compare("prinevik-cli"),
                CommandCatalog.CompareLib("prinevik-cli"),
                CommandCatalog.Merge3("prinevik-cli"),
                CommandCatalog.Report("prinevik-cli", CommandCatalog.AllReportKinds),
                CommandCatalog.Check("prinevik-cli"),
                CommandCatalog.Parse("prinevik-cli"),
                CommandCatalog.Tokens("prinevik-cli"),
                CommandCatalog.License("prinevik-cli"),
                CommandCatalog.Schema("prinevik-cli"),
                CommandCatalog.Help("prinevik-cli"),
            ],
            ExitCodes =
            [
                CommandCatalog.Success,
                CommandCatalog.Differences,
                CommandCatalog.InvalidInput,
                CommandCatalog.Conflicts,
                CommandCatalog.Internal,
                CommandCatalog.LicenceRequired,
            ],
            Handlers = new Dictionary<string, CommandHandler>(StringComparer.OrdinalIgnoreCase)
            {
                ["info"] = ContainerCommands.Info,
                ["list"] = ContainerCommands.List,
                ["export"] = ContainerCommands.Export,
                ["extract"] = ContainerCommands.Extract,
                ["validate"] = ValidateCommand.Run,
                ["compare"] = CompareCommands.Compare,
                ["compare-lib"] = SummaryCommands.CompareLibrary,
                ["merge3"] = MergeCommands.Merge3,
                ["report"] = ReportCommands.Report,
                ["check"] = CheckCommand.Run,
                ["parse"] = ParseCommands.Parse,
                ["tokens"] = ParseCommands.Tokens,
                ["schema"] = SchemaCommand.Run,
            },
            DirectHandlers = new Dictionary<string, DirectCommandHandler>(StringComparer.OrdinalIgnoreCase)
            {
                ["license"] = LicenceCommands.Run,
            },
            Schemas = SchemaCommand.Embedded.ToHashSet(StringComparer.Ordinal),
            ReportKinds = CommandCatalog.AllReportKinds,
            DocumentReports = DocumentReports.Build,
            // Every command outside the licence commands' exempt set needs a
            // licensed machine.
            Gate = (command, format) => LicenceCommands.IsExempt(command) ? null : LicenceCommands.Gate(format),
            HelpTrailer = HelpTrailer,
        };

        // The process exit code is whatever CliHost.Run returns for these arguments and this
        // catalogue.
        return CliHost.Run(args, catalog);
    }

    /// <summary>
    /// Whether this machine carries a valid licence, as a trailer for the help text.
    /// </summary>
    internal static string HelpTrailer()
    {
        const string Unlicensed = "\nNot licensed: run 'prinevik-cli license status' for why, and how to activate.\n";

        // The status is fetched synchronously with no way to cancel it.
        LicenceStatus status = LicenceService.ForThisMachine().Status(CancellationToken.None);

        // The holder is named only when the status is valid and carries details; a valid status
        // without details still gets the unlicensed text.
        return status.IsValid && status.Details is { } details
            ? $"\nLicensed to {details.Holder}.\n"
            : Unlicensed;
    }
}
