/*
 * Runs the report command: it checks the kind and flags against the current tool, then builds the
 * report. Summary kinds come from the same comparison as compare-lib, and other kinds come from
 * the tool's own document reports. The report is then either printed or saved to --output. All
 * argument checks run before any input is read. With --format json, a ReportResultDto describes
 * the result; it embeds the report itself only when nothing was written to a file.
 */
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Core.Compare;
using PrineVik.Core.Reporting;
using PrineVik.Core.Settings;

namespace PrineVik.Cli.Commands;

public static class ReportCommands
{
    public static int Report(ArgumentList args, CliOutput output)
    {
        var tool = CliTool.Current;

        // The kind is the second positional argument, after the command word, so fewer than two
        // entries means it was left out.
        if (args.Positional.Count < 2)
        {
            throw new ArgumentParseException(
                $"'report' needs a kind: {tool.Name} report <{string.Join('|', tool.ReportKinds)}> ...");
        }

        var kind = args.Positional[1].ToLowerInvariant();
        var outputPath = args.GetValue("output");
        var format = ParseFormat(args.GetValue("report-format"), outputPath, output.IsJson);

        // With JSON output and no file, the report is embedded in the JSON payload, so only the
        // json report format fits. ParseFormat already defaults to Json here, so only an explicit
        // --report-format such as html reaches this error.
        if (outputPath is null && output.IsJson && format != ReportFormat.Json)
        {
            throw new ArgumentParseException(
                $"--report-format {format.ToString().ToLowerInvariant()} needs --output: with --format json and no file, the payload is the report itself.");
        }

        var isSummary = kind is "summary" or "summary-changes";

        if (!tool.ReportKinds.Contains(kind))
        {
            // The hint is added only when the kind exists in the full catalogue but not for this
            // tool, and another tool is named to point the user to.
            var wrongTool = CommandCatalog.AllReportKinds.Contains(kind) && tool.ElsewhereTool is not null;

            throw new ArgumentParseException(
                $"Unknown report kind '{kind}'. Expected {string.Join(", ", tool.ReportKinds)}." +
                (wrongTool ? $" The {kind} report is in {tool.ElsewhereTool}, part of prinevik." : string.Empty));
        }

        if (format == ReportFormat.Markdown && !isSummary)
        {
            throw new ArgumentParseException(
                "--report-format markdown is for the summary reports; a " + kind + " report is not one.");
        }

        // Any --pair value or any --mode, even one that would parse as the default, is rejected
        // for non-summary kinds.
        if (!isSummary && (args.GetValues("pair").Count > 0 || args.GetValue("mode") is not null))
        {
            throw new ArgumentParseException(
                "--mode and --pair apply to the summary reports; a " + kind + " report compares one object.");
        }

        if (isSummary && args.GetValue("node") is not null)
        {
            throw new ArgumentParseException("--node applies to the script report only.");
        }

        // Four entries are needed: the command word, the kind, then the old and new inputs. These
        // inputs also become the report labels below.
        if (args.Positional.Count < 4)
        {
            throw new ArgumentParseException($"A {kind} report needs two inputs: {tool.Name} report {kind} <old> <new>");
        }

        var reportOptions = ReportOptions.Default with
        {
            OldLabel = args.Positional[2],
            NewLabel = args.Positional[3],
            Footer = tool.Footer,
        };

        var report = isSummary
            ? SummaryReport(args, changesOnly: kind == "summary-changes", reportOptions, verbose: output.Verbose)
            : tool.DocumentReports(args, kind, reportOptions);

        if (outputPath is null)
        {
            if (output.IsJson)
            {
                output.Json(
                    Describe(kind, report, format, null, null, null),
                    CliJsonContext.Default.ReportResultDto);

                return 0;
            }

            // Only writers that implement ITextReportWriter can go to standard output; any other
            // format needs a file.
            if (ReportWriters.Create(format) is not ITextReportWriter textWriter)
            {
                throw new ArgumentParseException(
                    $"The {format} format is binary; use --output to write it to a file.");
            }

            // Line endings are normalised to \n so the printed text is the same on every platform.
            output.Raw(textWriter.WriteText(report).ReplaceLineEndings("\n"));

            return 0;
        }

        ReportWriters.Save(report, outputPath, format);

        if (output.IsJson)
        {
            // The saved file is read back so the byte count and SHA-256 describe exactly what is
            // on disk.
            var bytes = File.ReadAllBytes(outputPath);

            output.Json(
                Describe(
                    kind,
                    report,
                    format,
                    outputPath,
                    bytes.Length,
                    Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(bytes))),
                CliJsonContext.Default.ReportResultDto);
        }
        else
        {
            output.Line("Report written to " + outputPath + ".");
        }

        return 0;
    }

    /// <summary>
    /// RowCount adds up the table rows across all sections, and a section without a table counts as
    /// zero. The report object is included only when target is null, meaning nothing was saved.
    /// </summary>
    private static ReportResultDto Describe(
        string kind,
        ReportDocument report,
        ReportFormat format,
        string? target,
        long? bytes,
        string? sha256)
    {
        return new ReportResultDto(
            SchemaVersion: 1,
            Kind: kind,
            Old: report.Metadata.OldLabel,
            New: report.Metadata.NewLabel,
            ReportFormat: format.ToString().ToLowerInvariant(),
            Output: target,
            Bytes: bytes,
            Sha256: sha256,
            SectionCount: report.Sections.Count,
            RowCount: report.Sections.Sum(s => s.Table?.Rows.Count ?? 0),
            DiffLineCount: report.DiffLineCount,
            Report: target is null ? report : null);
    }

    /// <summary>
    /// Positional[2] and Positional[3] are the same inputs used as labels, so the report matches
    /// what compare-lib would show for them.
    /// </summary>
    private static ReportDocument SummaryReport(
        ArgumentList args,
        bool changesOnly,
        ReportOptions options,
        bool verbose)
    {
        var run = SummaryCommands.Run(args, args.Positional[2], args.Positional[3], verbose);

        return changesOnly
            ? ReportBuilder.ComparisonChanges(run.Comparison, run.Mode, options)
            : ReportBuilder.Comparison(run.Comparison, run.Mode, options);
    }

    /// <summary>
    /// An explicit value wins and is matched case-insensitively. Otherwise the --output extension
    /// decides, and an extension FromExtension does not recognise falls back to Html. With no file,
    /// the format is Json when the payload is JSON and Html otherwise.
    /// </summary>
    private static ReportFormat ParseFormat(string? value, string? target, bool payloadIsJson)
    {
        if (value is not null)
        {
            return value.ToLowerInvariant() switch
            {
                "pdf" => ReportFormat.Pdf,
                "html" => ReportFormat.Html,
                "csv" => ReportFormat.Csv,
                "json" => ReportFormat.Json,
                "rtf" => ReportFormat.Rtf,
                "markdown" => ReportFormat.Markdown,
                _ => throw new ArgumentParseException(
                    "Unknown report format '" + value + "'. Expected pdf, html, csv, json, rtf or markdown."),
            };
        }

        if (target is not null)
        {
            return ReportWriters.FromExtension(target) ?? ReportFormat.Html;
        }

        return payloadIsJson ? ReportFormat.Json : ReportFormat.Html;
    }
}
