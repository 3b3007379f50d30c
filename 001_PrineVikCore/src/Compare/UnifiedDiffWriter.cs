using System.Text;
using PrineVik.Core.Diff;
using PrineVik.Core.Model;

namespace PrineVik.Core.Compare;

/// <summary>
/// Writes standard unified line diffs for two comparable Core document snapshots.
/// </summary>
/// <remarks>
/// Files, folders, libraries and selected object snapshots are materialised as the same logical
/// line stream used elsewhere in Core. The comparison already owns document eligibility,
/// tokenisation, detected comments and effective diff options; callers do not parse their adapter
/// resources themselves.
/// </remarks>
public static class UnifiedDiffWriter
{
    public static string Write(
        DocumentComparison comparison,
        string oldLabel,
        string newLabel,
        int context = 3,
        DiffOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        // Both sides are rendered back to text so the patch reflects the written document, not the
        // parser's internal lines.
        string[] oldLines = Lines(comparison.Old);
        string[] newLines = Lines(comparison.New);
        // The new side's tokenizer is used for both sides; explicit options replace the
        // comparison's own diff options.
        LineDiffResult diff = LineDiffEngine.Diff(
            oldLines,
            newLines,
            comparison.New.Tokenizer,
            options ?? comparison.Options.Diff);
        return Write(diff, oldLabel, newLabel, context);
    }

    public static string Write(
        LineDiffResult diff,
        string oldLabel,
        string newLabel,
        int context = 3)
    {
        ArgumentNullException.ThrowIfNull(diff);
        ArgumentNullException.ThrowIfNull(oldLabel);
        ArgumentNullException.ThrowIfNull(newLabel);
        // An unchanged pair yields an empty string rather than a header with no hunks.
        if (!diff.HasChanges)
            return string.Empty;

        StringBuilder patch = new();
        // Lines end with a bare newline whatever the source line endings were, so the output is
        // stable across platforms.
        patch.Append("--- ").Append(oldLabel).Append('\n');
        patch.Append("+++ ").Append(newLabel).Append('\n');
        foreach (DiffHunk hunk in diff.ToHunks(context))
        {
            patch.Append(hunk.Header).Append('\n');
            foreach (DiffRow row in hunk.Rows)
            {
                switch (row.Kind)
                {
                    case LineChangeKind.Unchanged:
                        patch.Append(' ').Append(row.OldText).Append('\n');
                        break;
                    case LineChangeKind.Deleted:
                        patch.Append('-').Append(row.OldText).Append('\n');
                        break;
                    case LineChangeKind.Added:
                        patch.Append('+').Append(row.NewText).Append('\n');
                        break;
                    // A modified row is written as a deletion followed by an addition, as unified
                    // diffs have no in-place change line.
                    default:
                        patch.Append('-').Append(row.OldText).Append('\n');
                        patch.Append('+').Append(row.NewText).Append('\n');
                        break;
                }
            }
        }

        return patch.ToString();
    }

    private static string[] Lines(ParsedDocument document)
    {
        string text = DocumentWriter.Write(document, true);
        // Only one trailing newline is dropped, so a final empty line is not counted as an extra
        // line; an empty document gives zero lines rather than one empty line.
        if (text.EndsWith('\n'))
            text = text[..^1];
        return text.Length == 0
            ? Array.Empty<string>()
            : text.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
    }
}
