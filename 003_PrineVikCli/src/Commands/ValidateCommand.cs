/*
 * Checks that each input path stands for PowerBuilder libraries, plans and verifies them, then
 * reports the run and returns its exit code. Guards run in a fixed order before any library is
 * opened: argument shape, report rendition, each path through Refuse, the output destination
 * against every input and listed library, then a refusal of any input that yielded no library.
 * Only then does LibraryVerifier.VerifyOne run per planned library. The result goes out as a
 * report rendition, JSON or aligned text, and ExitCodeOf turns it into 0, 1 or 2.
 */
using System;
using System.IO;
using System.Linq;
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Core.Hosting;
using PrineVik.Core.Pbl;
using PrineVik.Core.Reporting;

namespace PrineVik.Cli.Commands;

/// <summary>
/// Verifies PowerBuilder libraries: every library's record chains and its bitmap, unless '--no-chains' or
/// '--no-bitmap' turn those checks off.
/// </summary>
public static class ValidateCommand
{
    /// <summary>
    /// Checks run in order: the Solution-folder refusal first, then any directory passes, then a
    /// missing path fails with FILE_NOT_FOUND, then a file must stand for libraries or fail with
    /// NOT_A_CONTAINER.
    /// </summary>
    private static void Refuse(string path)
    {
        // Name the honest alternative before refusing: a Solution's libraries are folders of PBL files under a Library
        // element, not PBL files.
        InputGuard.RefuseSolutionLibraryFolder(path, "NOT_A_CONTAINER");
        // A directory is accepted here without looking inside; whether it holds any library is
        // settled later by the NO_LIBRARIES check in Run.
        if (Directory.Exists(path))
        {
            return;
        }

        if (!File.Exists(path))
        {
            throw new CliInputException("FILE_NOT_FOUND", "File not found: " + path);
        }

        if (LibraryVerifier.StandsForLibraries(path))
        {
            return;
        }

        throw new CliInputException(
            "NOT_A_CONTAINER",
            path + ": not a PowerBuilder library.",
            "Expected a .pbl, .pbd, an .exe/.dll with an appended library, a folder of libraries, or a workspace, target, Solution or project that lists them.");
    }

    public static int Run(ArgumentList args, CliOutput output)
    {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(output);
        // The first positional token is skipped; only the tokens after it are inputs, so an empty
        // list means no input was named.
        var positional = args.Positional.Skip(1).ToList();
        if (positional.Count == 0)
        {
            throw new ArgumentParseException("'validate' needs at least one library, folder, workspace or target, e.g. " + CliTool.Current.Name + " validate ui.pbl");
        }

        // HasFlag reads the last value, so '--no-chains' alone turns chains off, while
        // '--no-chains=false' keeps them checked.
        var options = new PblValidationOptions
        {
            CheckChains = !args.HasFlag("no-chains"),
            CheckBitmap = !args.HasFlag("no-bitmap"),
        };
        var outputPath = args.GetValue("output");
        // For example, no '--report-format' with '--output r.html' gives Html, '--output r.txt'
        // throws, and neither option gives null.
        var rendition = Rendition(args.GetValue("report-format"), outputPath);
        // Under JSON output standard output carries the payload, so a rendition can only go to a
        // file.
        if (rendition is not null && outputPath is null && output.IsJson)
        {
            throw new ArgumentParseException("--report-format needs --output under --format json: standard output is the payload.");
        }

        foreach (var path in positional)
        {
            // Each path fails with its own error code here, before planning reads anything.
            Refuse(path);
        }

        var plan = LibraryVerifier.Plan(positional);

        // Refused before any library is opened: the report may not overwrite an input.
        if (outputPath is not null)
        {
            // The destination is compared with the handed paths, the list files and every planned
            // library path, so a report cannot replace any of them.
            OutputGuard.EnsureDestination(outputPath, [.. positional, .. plan.Lists, .. plan.Libraries.Select(l => l.Path)]);
        }

        // Every handed path stood for a library, and this one produced none - a name that matched nothing on disk,
        // or a folder or workspace holding no library. Exit 0 over nothing is a silent lie.
        var empty = plan.Inputs.FirstOrDefault(i => i.LibraryCount == 0);
        if (empty is not null)
        {
            // Only the first note recorded for that input is used to explain why it produced
            // nothing.
            var why = plan.Notes.FirstOrDefault(n => n.Input == empty.Path);
            var detail = why is not null ? " " + LibraryVerificationText.Describe(why) : string.Empty;
            throw new CliInputException(
                "NO_LIBRARIES",
                empty.Path + ": no PowerBuilder library to verify." + detail,
                "Name .pbl or .pbd files, a folder holding them, or the workspace, target, Solution or project that lists them. "
                + "A Solution's libraries are folders of sources: check reads those.");
        }

        // Every library is verified with the same options, after all guards have passed.
        var libraries = plan.Libraries.Select(l => LibraryVerifier.VerifyOne(l, options)).ToList();
        var run = new LibraryVerificationRun(plan.Inputs, libraries, plan.Notes);
        // The exit code is fixed before any output, so the early return on the printed-report path
        // returns the same code.
        var exit = ExitCodeOf(run);

        // A report is a deliverable for a colleague: its footer names this build, and after a failure too.
        if (rendition is { } rendered)
        {
            var document = ReportBuilder.LibraryVerification(
                run,
                ReportOptions.Default with { Footer = CliTool.Current.Footer });
            if (outputPath is not null)
            {
                // After saving, control falls through to the JSON or text output below, and the
                // text path then names the written file.
                ReportWriters.Save(document, outputPath, rendered);
            }
            else
            {
                // Under '--format json' a rendition needs '--output', so this is the '--format text' path.
                output.Raw(((ITextReportWriter)ReportWriters.Create(rendered)).WriteText(document).ReplaceLineEndings("\n"));
                // A printed rendition replaces the normal text listing, so nothing more is
                // written.
                return exit;
            }
        }

        if (output.IsJson)
        {
            output.Json(ToDto(run), CliJsonContext.Default.ValidateResult);
            return exit;
        }

        WriteText(run, output);
        if (outputPath is not null)
        {
            output.Line("Report written to " + outputPath + ".");
        }

        return exit;
    }

    /// <summary>
    /// An invalid run gives 2; a valid run with warnings gives 1, for example Warnings of 3 gives
    /// 1; otherwise 0.
    /// </summary>
    internal static int ExitCodeOf(LibraryVerificationRun run)
    {
        if (!run.Valid)
        {
            return 2;
        }

        return run.Counts.Warnings > 0 ? 1 : 0;
    }

    private static ValidateResult ToDto(LibraryVerificationRun run)
    {
        var counts = run.Counts;
        return new ValidateResult(
            1,
            run.Inputs.Select(i => new ValidateInputDto(i.Path, i.LibraryCount)).ToList(),
            run.Valid,
            new ValidateSummaryDto(counts.Total, counts.Valid, counts.Warnings, counts.Damaged, counts.Unreadable, counts.Missing, run.Unverified),
            run.Libraries.Select(ToDto).ToList(),
            run.Notes.Select(n => new ValidateNoteDto(LibraryVerificationText.Kind(n.Kind), n.Path, n.Detail, LibraryVerificationText.Describe(n))).ToList());
    }

    /// <summary>
    /// A read failure of NotALibrary maps to NOT_A_CONTAINER and any other failure to IO_ERROR; a
    /// library without a failure has no error object.
    /// </summary>
    private static ValidateLibraryDto ToDto(LibraryVerification library) => new(
        library.Path,
        LibraryVerificationText.State(library.State),
        library.Flavour?.ToString().ToLowerInvariant(),
        library.ListedBy,
        library.ErrorCount,
        library.WarningCount,
        library.Findings.Select(f => new FindingDto(f.Code, f.Severity.ToString().ToLowerInvariant(), f.Message, f.Offset, f.Entry)).ToList(),
        library.Failure is { } failure
            ? new ValidateErrorDto(failure == LibraryReadFailure.NotALibrary ? "NOT_A_CONTAINER" : "IO_ERROR", library.FailureMessage ?? string.Empty)
            : null);

    private static void WriteText(LibraryVerificationRun run, CliOutput output)
    {
        // Paths are padded to the longest one so the count and finding columns line up across
        // libraries.
        var width = run.Libraries.Max(l => l.Path.Length);
        foreach (var library in run.Libraries)
        {
            var state = LibraryVerificationText.State(library.State);
            // Counts are shown only for Valid and Warnings states; other states leave that column
            // blank.
            var counts = library.State is LibraryState.Valid or LibraryState.Warnings
                ? $"{library.ErrorCount} error(s), {library.WarningCount} warning(s)"
                : string.Empty;
            // TrimEnd drops the padding left when the counts and first finding are empty.
            output.Line($"{state,-10} {library.Path.PadRight(width)}  {counts,-26} {LibraryVerificationText.FirstFinding(library)}".TrimEnd());

            foreach (var finding in library.Findings)
            {
                // Offsets print in hexadecimal, for example 4096 becomes " at 0x1000".
                var offset = finding.Offset is { } value ? $" at 0x{value:X}" : string.Empty;
                var entry = finding.Entry is null ? string.Empty : " [" + finding.Entry + "]";
                output.Line($"    {finding.Severity.ToString().ToLowerInvariant(),-7} {finding.Code}{offset}{entry}: {finding.Message}");
            }
        }

        foreach (var note in run.Notes)
        {
            output.Line("note: " + LibraryVerificationText.Describe(note));
        }

        output.Line(string.Empty);
        output.Line(LibraryVerificationText.Summary(run));
    }

    /// <summary>The '--report-format' values validate accepts: markdown, html and csv. The file name given to
    /// '--output' picks only those three too.</summary>
    private static readonly string[] Renditions = ["markdown", "html", "csv"];

    /// <summary>
    /// An explicit '--report-format' wins over the output file's extension and is matched without
    /// regard to case.
    /// </summary>
    private static ReportFormat? Rendition(string? value, string? target)
    {
        if (value is not null)
        {
            return value.ToLowerInvariant() switch
            {
                "markdown" => ReportFormat.Markdown,
                "html" => ReportFormat.Html,
                "csv" => ReportFormat.Csv,
                _ => throw new ArgumentParseException($"Unknown report format '{value}' for validate. Expected {string.Join(", ", Renditions)}."),
            };
        }

        if (target is null)
        {
            return null;
        }

        // The extension must map to one of the three renditions; any other result, such as a plain
        // text file, is refused.
        var format = ReportWriters.FromExtension(target);
        if (format is not (ReportFormat.Html or ReportFormat.Csv or ReportFormat.Markdown))
        {
            throw new ArgumentParseException(
                target + ": name the rendition with --report-format (" + string.Join(", ", Renditions) + "), or end the file name in .md, .html or .csv.");
        }

        // The extension is read a second time here, giving the same format that passed the check
        // above.
        return ReportWriters.FromExtension(target);
    }
}
