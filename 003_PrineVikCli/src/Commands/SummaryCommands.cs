using System.Globalization;
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Core.Compare;
using PrineVik.Core.Hosting;
using PrineVik.Core.Pbl;

namespace PrineVik.Cli.Commands;

/// <summary>
/// One side of a summary: a library, folder or file. <c>Path</c> is the name the
/// user gave, kept so the report shows what was compared.
/// </summary>
internal sealed record SummaryInput(string Path, string Kind)
{
    public SummarySideDto ToDto() => new(Path, Kind);
}

/// <summary>
/// What a resolved summary covers: two inputs and the comparison between them.
/// </summary>
internal sealed record SummaryRun(
    SummaryInput Old,
    SummaryInput New,
    ObjectCompareMode Mode,
    FileSetComparison Comparison);

public static class SummaryCommands
{
    public static int CompareLibrary(ArgumentList args, CliOutput output)
    {
        if (args.Positional.Count < 3)
        {
            throw new ArgumentParseException("'compare-lib' needs two inputs, e.g. " + CliTool.Current.Name + " compare-lib old/ui.pbl new/ui.pbl");
        }

        var run = Run(args, args.Positional[1], args.Positional[2], output.Verbose);
        var comparison = run.Comparison;
        // --changed-only filters the rows shown and counted in EntryCount, but Counts and Identical
        // always cover the full comparison.
        IReadOnlyList<SummaryRow> rows = args.HasFlag("changed-only") ? [.. comparison.Changed()] : comparison.Rows;

        if (output.IsJson)
        {
            output.Json(
                new CompareLibraryResult(
                    SchemaVersion: 1,
                    Old: run.Old.ToDto(),
                    New: run.New.ToDto(),
                    Mode: run.Mode.ToString().ToLowerInvariant(),
                    Identical: comparison.Identical,
                    Counts: new CountsDto(
                        comparison.Counts.New,
                        comparison.Counts.Modified,
                        comparison.Counts.Deleted,
                        comparison.Counts.Unchanged),
                    EntryCount: rows.Count,
                    Entries: rows.Select(ToDto).ToList(),
                    Notes: comparison.Notes.Select(ToDto).ToList()),
                CliJsonContext.Default.CompareLibraryResult);

            // Exit code 1 means the inputs differ, not an error; both output modes return the same
            // code.
            return comparison.Identical ? 0 : 1;
        }

        if (rows.Count == 0)
        {
            output.Line("No entries matched.");
        }
        else
        {
            // Sizes use invariant "N0" so thousands separators do not vary with the machine's
            // culture.
            var body = rows.Select(
                    r => (IReadOnlyList<string>)[
                CompareArguments.StatusText(r.Status),
                    r.Name,
                    r.TypeLabel,
                    r.OldSize.ToString("N0", CultureInfo.InvariantCulture),
                    r.NewSize.ToString("N0", CultureInfo.InvariantCulture),
                ])
                .ToList();

            output.Table(["STATUS", "NAME", "TYPE", "OLD SIZE", "NEW SIZE"], body);
        }

        // A blank line sets the notes and the counts apart from the table.
        if (comparison.Notes.Count > 0)
        {
            output.Line("");
        }

        foreach (var note in comparison.Notes)
        {
            output.Line("note: " + FileSetNoteText.Describe(note));
        }

        // The counts line is always preceded by a blank line, even when there are no notes.
        output.Line("");
        output.Line($"{comparison.Counts.New} new, {comparison.Counts.Modified} modified, {comparison.Counts.Deleted} deleted, {comparison.Counts.Unchanged} unchanged.");

        return comparison.Identical ? 0 : 1;
    }

    /// <summary>
    /// Resolves the two inputs and compares them. Shared by compare-lib and the
    /// summary reports, so a report agrees with the command it was asked from.
    /// </summary>
    internal static SummaryRun Run(ArgumentList args, string oldPath, string newPath, bool verbose)
    {
        // Both inputs are resolved before comparing, so a bad input fails fast with its own error
        // code rather than inside the comparer.
        var oldInput = Resolve(oldPath);
        var newInput = Resolve(newPath);
        var options = new LibraryCompareOptions
        {
            Mode = CompareArguments.ParseMode(args.GetValue("mode")),
            Parse = CompareArguments.ParserOptions(args),
            Compare = CompareArguments.CompareOptionsFrom(args),
            RenamedPairs = CompareArguments.ParsePairs(args),
        };

        var comparison = FileSetComparer.Compare(
            [oldPath],
            [newPath],
            options,
            progress: verbose ? new StderrProgress() : null,
            CancellationToken.None);

        // A --pair that named nothing in scope means the caller matched against
        // the wrong input — name a row by its address or check the input order.
        if (comparison.UnresolvedPairs.Count > 0)
        {
            // Only the first unresolved pair is reported.
            var rename = comparison.UnresolvedPairs[0];
            // If the old name was found, the missing one is the new name, so the new input is
            // named in the message, and vice versa.
            var input = rename.OldFound ? newPath : oldPath;

            throw new CliInputException(
                "ENTRY_NOT_FOUND",
                $"--pair {rename.Old}={rename.New}: '{rename.MissingName}' is not one row of {input}.",
                "Name a row as the summary does: by object name, or by its address (src\\w_a.srw, ui.pbl!w_a.srw) when two inputs share the name.");
        }

        return new SummaryRun(oldInput, newInput, options.Mode, comparison);
    }

    /// <summary>
    /// Classifies an input as a folder, a plain file or a library.
    /// </summary>
    private static SummaryInput Resolve(string path)
    {
        if (Directory.Exists(path))
        {
            return new SummaryInput(path, "folder");
        }

        if (!File.Exists(path))
        {
            // A path like "ui.pbl!w_a.srw" addresses one library entry; separator > 0 requires a
            // library name before the '!'.
            var separator = path.IndexOf('!', StringComparison.Ordinal);

            if (separator > 0 && File.Exists(path[..separator]))
            {
                throw new ArgumentParseException(
                    $"'{path}' addresses one entry; compare-lib compares whole libraries, folders and files. " +
                    $"Name the library: {path[..separator]}");
            }

            throw new CliInputException("FILE_NOT_FOUND", "File not found: " + path, null);
        }

        // A file named as a library, or an .exe, .dll or .bin that may carry an
        // appended library, is checked as a container; anything else is a plain file.
        InputGuard.RefuseForeignLibrary(path);

        var extension = Path.GetExtension(path).ToLowerInvariant();
        var isContainer = SupportedInputs.NamesALibrary(path) || extension is ".exe" or ".dll" or ".bin";

        if (!isContainer)
        {
            return new SummaryInput(path, "file");
        }

        // Only a definite "not a library" is refused here; an undecided probe
        // is left to the open below.
        var probed = PblContainer.Probe(path);

        // Probe returns a nullable result: null means undecided and falls through to the open
        // attempt.
        if (probed == false)
        {
            throw new CliInputException(
                "NOT_A_CONTAINER",
                path + ": not a PowerBuilder library.",
                "Expected a .pbl, .pbd, or an .exe/.dll with an appended library.");
        }

        // Opened once here so an unreadable library is reported as bad input.
        try
        {
            // The container is opened and disposed straight away; only a PblException is turned
            // into bad-input, other exceptions propagate.
            using (PblContainer.Open(path))
            {
            }
        }
        catch (PblException ex)
        {
            throw new CliInputException("NOT_A_CONTAINER", path + ": not a PowerBuilder library (" + ex.Message + ").", null);
        }

        return new SummaryInput(path, "library");
    }

    private static LibraryEntryDto ToDto(SummaryRow row) =>
        new(
            Name: row.Name,
            OldName: row.Old?.Name,
            NewName: row.New?.Name,
            Status: CompareArguments.StatusText(row.Status),
            Type: row.TypeLabel,
            OldSize: row.OldSize,
            NewSize: row.NewSize,
            OldMtimeUtc: CompareArguments.Utc(row.OldModified),
            NewMtimeUtc: CompareArguments.Utc(row.NewModified),
            OldPath: row.Old?.ToString(),
            NewPath: row.New?.ToString());

    internal static SummaryNoteDto ToDto(FileSetNote note) =>
        new(
            Kind: FileSetNoteText.Kind(note.Kind),
            Side: FileSetNoteText.Side(note.Side),
            Name: note.Name,
            Paths: note.Paths,
            Detail: note.Detail,
            Message: FileSetNoteText.Describe(note));

    private sealed class StderrProgress : IProgress<FileSetCompareProgress>
    {
        public void Report(FileSetCompareProgress value)
        {
            // Any stage other than Reading is shown as "comparing".
            var stage = value.Stage == FileSetCompareStage.Reading ? "reading" : "comparing";
            // rewrite: true keeps the progress on one updating line instead of one line per
            // update.
            CliOutput.Progress($"{stage} {value.Done}/{value.Total}", rewrite: true);
            // The last update ends the line, so what follows on stderr starts on a line of its own.
            if (value.Stage == FileSetCompareStage.Comparing && value.Done >= value.Total) CliOutput.Progress(string.Empty);
        }
    }
}
