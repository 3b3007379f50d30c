/*
 * Runs the merge3 command, which takes three inputs: file1, a base and file2. Each can be a disk
 * file or a single entry of a library, and each is parsed into a document. The three must share a
 * file type. They are then compared three ways and auto-merged, and the result is saved. The
 * merged bytes are written only when the saved result has output and an output path was given. A
 * JSON or text report follows. The exit code is Success when the result is clean, and 3 otherwise.
 */
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Core.Compare;
using PrineVik.Core.Hosting;
using PrineVik.Core.Merge;
using PrineVik.Core.Model;
using PrineVik.Core.Parsing;
using PrineVik.Core.Pbl;

namespace PrineVik.Cli.Commands;

/// <summary>
/// <c>prinevik-cli merge3</c>: merge two changed versions of one base file. Conflicts keep
/// markers in the output, and the command exits 3 when any remain.
/// </summary>
public static class MergeCommands
{
    public static int Merge3(ArgumentList args, CliOutput output)
    {
        // Positional[0] is not read here, and the three inputs sit at indexes 1 to 3, so fewer
        // than four positional values cannot name them all.
        if (args.Positional.Count < 4)
        {
            throw new ArgumentParseException("'merge3' needs three inputs: "
                + CliTool.Current.Name + " merge3 <file1> <base> <file2> --output <merged>");
        }

        // Each input passes through InputGuard.RequireObject with the same hint before it is
        // parsed as an entry address.
        var addr1 = EntryAddress.Parse(Object(args.Positional[1], "merge the objects one at a time"));
        var addrBase = EntryAddress.Parse(Object(args.Positional[2], "merge the objects one at a time"));
        var addr2 = EntryAddress.Parse(Object(args.Positional[3], "merge the objects one at a time"));
        // These string forms of the parsed addresses are only labels for the JSON report.
        var file1 = addr1.ToString();
        var basePath = addrBase.ToString();
        var file2 = addr2.ToString();

        // A null path is allowed: the merge still runs and reports, but nothing is written to
        // disk.
        var outputPath = args.GetValue("output", "merged");
        var forcePartial = args.HasFlag("force-partial");
        var detect = CompareArguments.ParseDetect(args.GetValue("detect"));
        var options = ParseOptions.Default;
        // The whitespace and case flags reach only the diff options, and name syncing stays on
        // unless --no-sync-names is given.
        var compareOptions = new CompareOptions
        {
            Diff = new global::PrineVik.Core.Diff.DiffOptions
            {
                IgnoreWhitespace = args.HasFlag("ignore-whitespace", "w"),
                IgnoreCase = args.HasFlag("ignore-case"),
            },
            SyncModifiedFunctionNames = !args.HasFlag("no-sync-names"),
        };

        // All three inputs use the same parse options and detect mode, so their file types are
        // comparable.
        var doc1 = Load(addr1, options, detect);
        var docBase = Load(addrBase, options, detect);
        var doc2 = Load(addr2, options, detect);
        // Both sides are checked against the base, so if file1 is one type and base and file2
        // another, the check fails with TYPE_MISMATCH.
        if (doc1.FileType != docBase.FileType || doc2.FileType != docBase.FileType)
        {
            throw new CliInputException("TYPE_MISMATCH",
                $"The three files must be the same type: file1 is {doc1.FileType}, "
                + $"base is {docBase.FileType}, file2 is {doc2.FileType}.");
        }

        ThreeWayComparison comparison;
        try
        {
            // A MergeException here means the comparer refused the inputs; it is rethrown under
            // the MERGE_REFUSED code with its message kept.
            comparison = ThreeWayComparer.Compare(doc1, docBase, doc2, compareOptions);
        }
        catch (MergeException ex)
        {
            throw new CliInputException("MERGE_REFUSED", ex.Message);
        }

        var session = new ThreeWayMergeSession(comparison);
        // AutoMerge returns how many actions it applied, and that count is what the report prints
        // as "Auto-merged".
        var applied = session.AutoMerge();
        var result = session.Save(forcePartial);

        var written = false;
        // Writing needs both an output from Save and an output path; if either is missing, written
        // stays false and the report explains why.
        if (result.HasOutput && outputPath is not null)
        {
            // GetDirectoryName can return null or empty, for example for a root path, so the
            // directory is created only when one is named.
            var outputDirectory = Path.GetDirectoryName(Path.GetFullPath(outputPath));
            if (!string.IsNullOrEmpty(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }

            OutputGuard.WriteAllBytesAtomic(outputPath, result.ToBytes());
            written = true;
            CliOutput.Progress($"wrote {outputPath}", output.Verbose);
        }

        if (output.IsJson)
        {
            output.Json(BuildResult(file1, basePath, file2, outputPath, written, applied, result, comparison),
                CliJsonContext.Default.MergeResultDto);
        }
        else
        {
            output.Line($"Actions      {comparison.Changed.Count()} "
                + $"({comparison.AutoMergeable.Count()} auto-mergeable, {comparison.Conflicts.Count()} conflicts)");
            output.Line($"Auto-merged  {applied}");
            output.Line($"Clean        {(result.Clean ? "yes" : "no")}");

            foreach (var conflict in result.UnresolvedConflicts)
            {
                output.Line($"  conflict: {conflict.Name} — {conflict.Description}");
            }

            foreach (var warning in result.Warnings)
            {
                output.Line($"  warning: {warning.Message}");
            }

            foreach (var diagnostic in comparison.InputDiagnostics)
            {
                output.Line($"  warning: [{diagnostic.Code}] {diagnostic.Side}: {diagnostic.Message}");
            }

            output.Line("");
            // The closing line follows a decision tree. If there is output, it reports the path
            // written, or clean versus conflicted when no path was given. If there is no output,
            // it blames unresolved conflicts when there are any, and otherwise markers that came
            // from an input.
            output.Line(result.HasOutput
                ? (outputPath is not null ? "Merged result written to " + outputPath + "."
                    : result.Clean ? "Merged cleanly (no output file requested)."
                    : "Conflicts remain (no output file requested).")
                : result.UnresolvedConflicts.Count > 0
                    ? "Not written: conflicts remain. Resolve them, or pass --force-partial."
                    : "Not written: the result carries conflict markers an input already had. Remove them, or pass --force-partial.");
        }

        // A result that is not clean returns 3 even when --force-partial wrote a file.
        return result.Clean ? CommandCatalog.Success.Code : 3;
    }

    /// <summary>
    /// Each changed action is labelled "conflict" or "auto-mergeable", with its source lower-cased.
    /// Each unresolved action expands into one ConflictDto per conflict it holds, carrying the
    /// start and length in base, file1 and file2 plus the lines from each.
    /// </summary>
    private static MergeResultDto BuildResult(string file1, string basePath, string file2, string? outputPath, bool written, int applied, MergeResult result, ThreeWayComparison comparison)
        => new(1, file1, basePath, file2, outputPath,
            result.Clean, written, applied,
            [.. comparison.Changed.Select(a => new MergeActionDto(a.Key, a.Name, a.NodeKind.ToString(),
                a.Kind == MergeActionKind.Conflict ? "conflict" : "auto-mergeable",
                a.Source.ToString().ToLowerInvariant(), a.Description))],
            [.. result.UnresolvedConflicts.SelectMany(a => a.Conflicts.Select(c => new ConflictDto(
                a.Key, a.Name,
                c.Base.Start, c.Base.Length, c.File1.Start, c.File1.Length, c.File2.Start, c.File2.Length,
                [.. c.BaseLines], [.. c.File1Lines], [.. c.File2Lines])))],
            [.. result.Warnings.Select(w => new MergeWarningDto(w.Code, w.NodeKey, w.Message))],
            comparison.Diagnostics,
            [.. comparison.InputDiagnostics.Select(d => new InputDiagnosticDto(d.Side, d.Code, d.Message))]);

    /// <summary>
    /// A plain path is parsed straight from disk. A container address must resolve to exactly one
    /// entry: zero raises EntryNotFoundException and two or more raise an argument error.
    /// </summary>
    private static ParsedDocument Load(EntryAddress address, ParseOptions options, DetectMode detect)
    {
        InputGuard.RequireFile(address.ContainerPath);
        if (!address.IsContainerEntry)
        {
            return ParserRegistry.ParseFile(address.ContainerPath, options, detect);
        }

        using var container = OpenContainer(address.ContainerPath);
        var entries = address.Resolve(container);
        if (entries.Count == 0)
        {
            throw new EntryNotFoundException(address.EntryPattern, address.ContainerPath);
        }

        if (entries.Count > 1)
        {
            throw new ArgumentParseException(
                $"'{address}' selects {entries.Count} entries; merge3 takes one.");
        }

        var entry = entries[0];
        // Source entries are exported to source text first. Every other kind is parsed
        // from its raw stored payload.
        var payload = entry.Kind == PblEntryKind.Source
            ? PbExport.ExportSource(container, entry)
            : container.ReadPayload(entry);
        // The entry name is handed to the parser along with the bytes, since there is no disk file
        // name here.
        return ParserRegistry.ParseBytes(payload, entry.Name, options, detect);
    }

    /// <summary>
    /// Any PblException from opening is reported as NOT_A_CONTAINER, with the library's own message
    /// in parentheses.
    /// </summary>
    private static PblContainer OpenContainer(string path)
    {
        InputGuard.RequireFile(path, true);
        try
        {
            return PblContainer.Open(path);
        }
        catch (PblException ex)
        {
            throw new CliInputException("NOT_A_CONTAINER",
                $"{path}: not a PowerBuilder library ({ex.Message}).");
        }
    }

    private static string Object(string address, string instead)
        => InputGuard.RequireObject(address, instead);
}
