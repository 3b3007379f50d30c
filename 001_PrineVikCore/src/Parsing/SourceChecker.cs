using PrineVik.Core.Compare;
using PrineVik.Core.Hosting;
using PrineVik.Core.Model;
using PrineVik.Core.Syntax;

namespace PrineVik.Core.Parsing;

/// <summary>
/// One path handed to <see cref="SourceChecker.Check" />: the file or directory as the caller wrote it (so a report
/// names the same string back) and how many source files that path expanded into.
/// </summary>
public sealed record SourceCheckInput(string Path, int FileCount);

/// <summary>
/// The result of sweeping source through the parser without a baseline. There is nothing to compare, so what the
/// sweep reports is the parser's own count of what it could not understand; the per-file breakdown lives in
/// <see cref="Findings" />.
/// </summary>
public sealed record SourceCheck(
    IReadOnlyList<SourceCheckInput> Inputs,
    int FileCount,
    IReadOnlyList<SourceFinding> Findings,
    IReadOnlyList<FileSetNote> Notes)
{
    /// <summary>
    /// Whether the sweep found nothing the parser could not settle. A clean sweep over an empty directory is clean
    /// too, so check <see cref="FileCount" /> before treating this as the good news it reads as.
    /// </summary>
    public bool Clean => Findings.Count == 0;
}

/// <summary>
/// Parses source that arrives without a baseline to measure it against, so the question is not what changed but
/// what the parser can make sense of at all.
/// </summary>
public static class SourceChecker
{
    /// <summary>
    /// Sweeps the given files and directories for source and reports what the parser could not settle.
    /// </summary>
    /// <param name="paths">Files and directories to expand with the recursion the CLI uses for baselines.</param>
    /// <param name="options">Parser limits to apply; <see cref="ParseOptions.Default" /> when omitted.</param>
    /// <param name="cancellation">Abandons the sweep between files.</param>
    /// <exception cref="ArgumentNullException"><paramref name="paths" /> is null.</exception>
    /// <exception cref="OperationCanceledException">
    /// <paramref name="cancellation" /> had been signalled when the next file came up.
    /// </exception>
    public static SourceCheck Check(
        IReadOnlyList<string> paths,
        ParseOptions? options = null,
        CancellationToken cancellation = default)
    {
        ArgumentNullException.ThrowIfNull(paths);
        options ??= ParseOptions.Default;

        List<SourceCheckInput> inputs = [];
        List<SourceFinding> findings = [];
        List<FileSetNote> notes = [];
        HashSet<string> swept = new(StringComparer.OrdinalIgnoreCase);

        foreach (string path in paths)
        {
            // Each path is expanded on its own so that every input gets its own count and keeps
            // the string the caller wrote.
            FileSetExpansion expansion = FileSetExpander.Expand([path], ComparisonSide.Old);
            // Notes about missing inputs are dropped. Such a path simply shows up as an input with
            // a count of zero.
            notes.AddRange(expansion.Notes.Where(n => n.Kind != FileSetNoteKind.MissingInput));

            int fileCount = 0;
            foreach (string file in expansion.Files.Where(IsSource))
            {
                // Checked before each file, so a cancelled sweep throws rather than returning
                // partial findings.
                cancellation.ThrowIfCancellationRequested();
                // Counted before the duplicate check on purpose: an input's count says how many
                // source files that path expanded into, even if another input already parsed them.
                fileCount++;

                string full = Path.GetFullPath(file);
                // Duplicates are matched on the full path, ignoring case, so a file reached
                // through two inputs is parsed once. Each input still counts it, so the per-input
                // counts can add up to more than the total file count, which uses this set.
                if (!swept.Add(full))
                {
                    continue;
                }

                ParsedDocument document = ParserRegistry.ParseFile(file, options, DetectMode.None);
                // Findings keep the path as expanded, not the full path used for the duplicate
                // check.
                findings.AddRange(document.Diagnostics.Select(d => new SourceFinding(file, d.Code, d.Message, d.Line)));
            }

            inputs.Add(new SourceCheckInput(path, fileCount));
        }

        // Case-insensitive first, then ordinal as a tiebreak, so paths that differ only in case
        // still come out in a fixed order. A finding with no line sorts as line 0, ahead of line
        // 1.
        List<SourceFinding> ordered = findings
            .OrderBy(f => f.Path, StringComparer.OrdinalIgnoreCase)
            .ThenBy(f => f.Path, StringComparer.Ordinal)
            .ThenBy(f => f.Line ?? 0)
            .ThenBy(f => f.Code, StringComparer.Ordinal)
            .ToList();
        return new SourceCheck(inputs, swept.Count, ordered, notes);
    }

    /// <summary>
    /// Whether <paramref name="path" /> is something the sweep parses rather than something the caller typed because
    /// they thought it was: libraries, solution companions, and binaries are set aside.
    /// </summary>
    public static bool IsSource(string path)
    {
        ArgumentNullException.ThrowIfNull(path);

        if (SupportedInputs.NamesALibrary(path) || SupportedInputs.IsSolutionCompanion(path))
        {
            return false;
        }

        string extension = Path.GetExtension(path);
        // Binaries are rejected by extension before detection gets a chance to classify them.
        if (extension.Equals(".exe", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".dll", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return FileTypeDetector.FromExtension(extension) != PbFileType.Unknown;
    }
}
