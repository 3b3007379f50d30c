/*
 * Runs the compare command. It parses two positional inputs as entry addresses and loads each
 * side, either from a plain file or from one entry inside a PowerBuilder library. It then hands
 * both parsed documents to DocumentComparer. The result is written in one of three forms: a raw
 * unified diff under --unified, a JSON CompareResult when output is in JSON mode, or an indented
 * text report otherwise. The options are parsed before either side is loaded, and each output form
 * returns 0 when the sides are identical and 1 when they differ.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Model;
using PrineVik.Core.Parsing;
using PrineVik.Core.Pbl;

namespace PrineVik.Cli.Commands;

/// <summary>
/// The <c>compare</c> command: loads two inputs (plain files or single library entries),
/// compares them object against object, and reports the result as text, a unified diff,
/// or JSON.
/// </summary>
public static class CompareCommands
{
    // Hint shown when a library is given where 'compare' expects one object per side.
    private static string CompareTwoLibraries =>
        $"run '{CliTool.Current.Name} compare-lib' to compare two libraries";

    public static int Compare(ArgumentList args, CliOutput output)
    {
        // Positional[0] holds the command word itself, so two inputs need at least three
        // positional values.
        if (args.Positional.Count < 3)
            throw new ArgumentParseException(
                $"'compare' needs two inputs, e.g. " +
                $"{CliTool.Current.Name} compare old/w_main.srw new/w_main.srw");

        // Each input must name a single object; a library path is refused with the hint that
        // points to compare-lib. The address may be a plain file or one entry in a library.
        var left = EntryAddress.Parse(InputGuard.RequireObject(args.Positional[1], CompareTwoLibraries));
        var right = EntryAddress.Parse(InputGuard.RequireObject(args.Positional[2], CompareTwoLibraries));

        // This conflicting combination is rejected before any side is loaded, so no file work is
        // wasted on it.
        if (args.HasFlag("unified") && output.IsJson)
            throw new ArgumentParseException("--unified writes a text diff, not JSON; leave out --format json.");

        var detect = CompareArguments.ParseDetect(args.GetValue("detect"));
        var parse = CompareArguments.ParserOptions(args);
        var options = CompareArguments.CompareOptionsFrom(args);
        var context = ParseContext(args);

        // Left loads fully before right, so an error on the left side is reported first.
        var leftSide = Load(left, parse, detect);
        var rightSide = Load(right, parse, detect);

        var comparison = DocumentComparer.Compare(leftSide.Document, rightSide.Document, options);

        if (args.HasFlag("unified"))
        {
            // Identical sides produce an empty string, so the piped output is empty rather than a
            // header-only diff.
            var text = comparison.Identical
                ? string.Empty
                : UnifiedDiffWriter.Write(comparison, leftSide.Label, rightSide.Label, context, options.Diff);
            // Content only — no trailing newline appended, no color. Pipe-safe by construction.
            output.Raw(text.ReplaceLineEndings("\n"));
            // Line endings are normalised to "\n", so the output does not depend on the line
            // endings of the inputs.
            return comparison.Identical ? 0 : 1;
        }

        if (output.IsJson)
        {
            // Under --all, unchanged nodes and their rows are kept in the JSON tree.
            var includeUnchanged = args.HasFlag("all");
            output.Json(BuildResult(leftSide, rightSide, comparison, options, context, includeUnchanged),
                CliJsonContext.Default.CompareResult);
            return comparison.Identical ? 0 : 1;
        }

        WriteText(output, leftSide, rightSide, comparison, context, args.HasFlag("all"));
        return comparison.Identical ? 0 : 1;
    }

    // ----- text output -----

    private static void WriteText(CliOutput output, Side left, Side right, DocumentComparison comparison,
        int context, bool includeUnchanged)
    {
        // The header mimics a unified diff's file lines, with the old side first.
        output.Line("--- " + left.Label);
        output.Line("+++ " + right.Label);
        output.Line("");

        // Comparer notes and per-side input warnings are printed before the identical check, so
        // they appear even when nothing differs.
        foreach (var note in comparison.Diagnostics)
            output.Line("note: " + note);
        foreach (var diagnostic in comparison.InputDiagnostics)
            output.Line($"warning: [{diagnostic.Code}] {diagnostic.Side} side: {diagnostic.Message}");

        if (comparison.Identical)
        {
            output.Line("The two sides are identical.");
            return;
        }

        foreach (var node in comparison.ContentNodes())
        {
            // Without --all, unchanged nodes are omitted from the text report but still counted in
            // the summary below.
            if (!includeUnchanged && node.Status == ChangeStatus.Unchanged)
                continue;

            output.Line($"{Marker(node.Status)} {node.Name}  ({node.Kind})");
            // Each hunk keeps up to the requested number of context lines around its changes.
            foreach (var hunk in node.Diff.ToHunks(context))
            {
                output.Line("    " + hunk.Header);
                foreach (var row in hunk.Rows)
                    output.Line("    " + Render(row));
            }
            output.Line("");
        }

        var counts = comparison.Counts;
        output.Line($"{counts.New} new, {counts.Modified} modified, {counts.Deleted} deleted, {counts.Unchanged} unchanged.");
    }

    /// <summary>
    /// The fallback covers any other row kind by printing the old and new text as a pair. The
    /// second line carries four spaces so that it lines up with the indent WriteText puts before
    /// the first line.
    /// </summary>
    private static string Render(DiffRow row) => row.Kind switch
    {
        LineChangeKind.Unchanged => "  " + row.OldText,
        LineChangeKind.Deleted => "- " + row.OldText,
        LineChangeKind.Added => "+ " + row.NewText,
        _ => "- " + row.OldText + "\n    + " + row.NewText,
    };

    /// <summary>
    /// Every marker is ten characters wide ("[modified]" is exactly ten), so object names start in
    /// the same column. Unknown statuses are padded to match.
    /// </summary>
    private static string Marker(ChangeStatus status) => status switch
    {
        ChangeStatus.New => "[new]     ",
        ChangeStatus.Deleted => "[deleted] ",
        ChangeStatus.Modified => "[modified]",
        ChangeStatus.Unchanged => "[same]    ",
        _ => $"[{CompareArguments.StatusText(status)}]".PadRight(10),
    };

    // ----- JSON -----

    private static CompareResult BuildResult(Side left, Side right, DocumentComparison comparison,
        CompareOptions options, int context, bool includeUnchanged) =>
        new(
            SchemaVersion: 1,
            Old: left.ToDto(),
            New: right.ToDto(),
            Identical: comparison.Identical,
            Options: new CompareOptionsDto(options.Diff.IgnoreWhitespace, options.Diff.IgnoreCase,
                options.Diff.ResyncThreshold, options.Diff.InlineMode.ToString().ToLowerInvariant(),
                options.SyncModifiedFunctionNames, context),
            Counts: new CountsDto(comparison.Counts.New, comparison.Counts.Modified,
                comparison.Counts.Deleted, comparison.Counts.Unchanged),
            Diagnostics: comparison.Diagnostics,
            InputDiagnostics: comparison.InputDiagnostics
                .Select(d => new InputDiagnosticDto(d.Side, d.Code, d.Message))
                .ToArray(),
            Root: ToDto(comparison.Root, context, includeUnchanged));

    /// <summary>
    /// A node gets hunks when its diff has changes, or under --all when it has any rows. Otherwise
    /// Hunks is null, so an unchanged node without --all carries no hunk list at all.
    /// </summary>
    private static CompareNodeDto ToDto(NodeComparison node, int context, bool includeUnchanged)
    {
        var hunks = node.Diff.HasChanges || (includeUnchanged && node.Diff.Rows.Count > 0)
            ? node.Diff.ToHunks(context).Select(ToDto).ToArray()
            : null;

        // Filtering is applied again at each level of the recursion, so without --all only the
        // paths down to changed nodes survive.
        var children = includeUnchanged
            ? node.Children
            : node.Children.Where(c => c.HasChanges);

        return new CompareNodeDto(
            Key: node.Key,
            Name: node.Name,
            Kind: node.Kind.ToString(),
            Status: node.EffectiveStatus.ToString().ToLowerInvariant(),
            HasChanges: node.HasChanges,
            OldSignature: node.OldSignature,
            NewSignature: node.NewSignature,
            Added: node.Diff.Added,
            Deleted: node.Diff.Deleted,
            Modified: node.Diff.Modified,
            Hunks: hunks,
            Children: children.Select(c => ToDto(c, context, includeUnchanged)).ToArray());
    }

    private static HunkDto ToDto(DiffHunk hunk) =>
        new(hunk.OldStart, hunk.OldLength, hunk.NewStart, hunk.NewLength,
            hunk.Rows.Select(ToDto).ToArray());

    /// <summary>
    /// A text field is emitted only when its side has a line number; an added row therefore has
    /// null OldText. Empty range lists become null instead of empty arrays.
    /// </summary>
    private static RowDto ToDto(DiffRow row) =>
        new(
            Kind: row.Kind.ToString().ToLowerInvariant(),
            OldLine: row.OldLine,
            NewLine: row.NewLine,
            OldText: row.OldLine is null ? null : row.OldText,
            NewText: row.NewLine is null ? null : row.NewText,
            OldRanges: row.OldRanges.Count == 0 ? null : row.OldRanges.Select(r => new RangeDto(r.Start, r.Length)).ToArray(),
            NewRanges: row.NewRanges.Count == 0 ? null : row.NewRanges.Select(r => new RangeDto(r.Start, r.Length)).ToArray());

    // ----- side loading -----

    /// Everything one input side contributes to the comparison — the label for the human
    /// report, the info block for JSON, and the parsed document for the diff.
    private sealed record Side(
        string Label,
        string Path,
        string? Entry,
        byte[] Bytes,
        ParsedDocument Document)
    {
        /// <summary>
        /// The size and SHA-256 hash cover exactly the bytes that were parsed. For a library entry
        /// these are the extracted payload, not the library file.
        /// </summary>
        public SideDto ToDto() =>
            new(Path, Entry, Document.FileType.ToString(), Document.Source.Encoding.ToString(),
                Bytes.Length, Document.Source.LineCount, Convert.ToHexStringLower(SHA256.HashData(Bytes)));
    }

    /// <summary>
    /// A plain file is read, its type detected from path and content, and its label is simply the
    /// path. A library entry must resolve to exactly one match: zero throws EntryNotFoundException
    /// and two or more throw an argument error.
    /// </summary>
    private static Side Load(EntryAddress address, ParseOptions options, DetectMode detect)
    {
        InputGuard.RequireFile(address.ContainerPath);

        if (!address.IsContainerEntry)
        {
            var bytes = File.ReadAllBytes(address.ContainerPath);
            var fileType = FileTypeDetector.Detect(address.ContainerPath, bytes, detect);
            var source = Core.Text.SourceText.FromBytes(bytes);
            return new Side(address.ContainerPath, address.ContainerPath, null, bytes,
                ParserRegistry.Parse(source, fileType, options));
        }

        // The container is disposed when the method returns, which is after the payload has been
        // read and parsed.
        using var container = OpenContainer(address.ContainerPath);
        var selection = address.Resolve(container);
        if (selection.Count == 0)
            throw new EntryNotFoundException(address.EntryPattern!, address.ContainerPath);
        if (selection.Count > 1)
            throw new ArgumentParseException(
                $"'{address}' selects {selection.Count} entries; compare takes one.");

        var entry = selection[0];
        // Source entries go through PbExport.ExportSource, while all other kinds are read as their
        // raw payload.
        var payload = entry.Kind == PblEntryKind.Source
            ? PbExport.ExportSource(container, entry)
            : container.ReadPayload(entry);

        // The entry name is passed to ParseBytes, so type detection can use it in place of a file
        // path.
        return new Side(address.ToString()!, address.ContainerPath, entry.Name, payload,
            ParserRegistry.ParseBytes(payload, entry.Name, options, detect));
    }

    /// Opens a library, refusing solution library folders and reporting anything that is
    /// not a PowerBuilder library as an input error.
    private static PblContainer OpenContainer(string path)
    {
        // Solution library folders are refused before the file check, so they get this specific
        // error rather than a generic missing-file one.
        InputGuard.RefuseSolutionLibraryFolder(path, "NOT_A_CONTAINER");

        InputGuard.RequireFile(path, container: true);
        try
        {
            return PblContainer.Open(path);
        }
        catch (PblException ex)
        {
            // Library open failures are turned into an input error with code NOT_A_CONTAINER,
            // keeping the library's own message in parentheses.
            throw new CliInputException("NOT_A_CONTAINER",
                $"{path}: not a PowerBuilder library ({ex.Message}).");
        }
    }

    /// <summary>
    /// The value comes from --context or its short alias c and defaults to 3 when absent. It is
    /// parsed with invariant culture; "0" is accepted, while "-1" or "abc" throw an argument error.
    /// </summary>
    private static int ParseContext(ArgumentList args)
    {
        var value = args.GetValue("context", "c");
        if (value is null)
            return 3;
        if (!int.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out var context) || context < 0)
            throw new ArgumentParseException($"--context must be a non-negative number, got '{value}'.");
        return context;
    }
}
