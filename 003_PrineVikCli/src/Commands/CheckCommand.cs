using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Core.Compare;
using PrineVik.Core.Hosting;
using PrineVik.Core.Parsing;

namespace PrineVik.Cli.Commands;

public static class CheckCommand
{
    // check [-json] [-utf8] path [path...]
    // Every argument after the word is a file or a folder - the dispatcher hands a
    // command the whole of its argument list, the word included, so that sits first.
    // Exit 0 when nothing turned up, 1 when something did.
    public static int Run(ArgumentList args, CliOutput output)
    {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(output);

        // Positional[0] is the word 'check' itself, so it is skipped; an empty remainder is an
        // argument error, reported before any file is touched.
        var paths = args.Positional.Skip(1).ToList();
        if (paths.Count == 0)
            throw new ArgumentParseException(
                $"'check' needs at least one file or folder, e.g. {CliTool.Current.Name} check src\\ws_objects");

        // A library has no source to inspect; that is not what this is for, and it does not
        // become a finding either - there is nothing here that failed to look.
        foreach (var path in paths)
            Refuse(path);

        // Refusal runs over every path first, so one library among the arguments stops the whole
        // run before any checking starts.
        var report = SourceChecker.Check(paths);
        var empty = report.Inputs.FirstOrDefault(i => i.FileCount == 0);
        // Any input that yields no files stops the run, even when other inputs were checked,
        // rather than passing as clean.
        if (empty != null)
            throw new CliInputException("NO_SOURCES", $"{empty.Path}: no object source or build file to check.",
                "Name a folder of .sr* sources - ws_objects, a Solution or one of its PBL folders, or exported objects - or the files themselves.");

        if (output.IsJson)
        {
            output.Json(new CheckResult(1,
                [.. report.Inputs.Select(i => new CheckInputDto(i.Path, i.FileCount))],
                report.FileCount, report.Clean, report.Findings.Count,
                [.. report.Findings.Select(f => new CheckFindingDto(f.Path, f.Code, f.Message, f.Line))],
                [.. report.Notes.Select(SummaryCommands.ToDto)]), CliJsonContext.Default.CheckResult);
            // The JSON path returns here, so none of the text lines below are written into the
            // JSON output.
            return report.Clean ? 0 : 1;
        }

        foreach (var finding in report.Findings)
        {
            // A finding without a line number shows the bare path; with one it reads as
            // path(line).
            var where = finding.Line is { } line ? $"{finding.Path}({line})" : finding.Path;
            output.Line($"{where}: {finding.Code}: {finding.Message}");
        }
        foreach (var note in report.Notes)
            output.Line("note: " + FileSetNoteText.Describe(note));

        // The blank line only separates a list from the summary; with nothing listed the summary
        // stands alone.
        if (report.Findings.Count > 0 || report.Notes.Count > 0)
            output.Line("");
        output.Line(report.Clean
            ? $"{report.FileCount} file(s) checked; nothing noticed. That is not a compile."
            : $"{report.FileCount} file(s) checked; {report.Findings.Count} finding(s).");
        return report.Clean ? 0 : 1;
    }

    // A folder of .sr* sources is the point; a .pbl, .exe or .dll is a library,
    // not a source, and cannot be checked as one.
    private static void Refuse(string path)
    {
        // Folders pass here untouched; whether they hold any sources is decided after checking,
        // through FileCount.
        if (Directory.Exists(path))
            return;
        if (!File.Exists(path))
            throw new CliInputException("FILE_NOT_FOUND", $"File not found: {path}", null);

        var extension = Path.GetExtension(path);
        if (SupportedInputs.NamesALibrary(path)
            || extension.Equals(".exe", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".dll", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentParseException(
                $"{path}: a library is not a source; run '{CliTool.Current.Name} validate {path}' to check a library.");
    }
}
