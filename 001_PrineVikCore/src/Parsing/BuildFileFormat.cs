using PrineVik.Core.Model;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary>
/// Shapes and predicates specific to the PowerBuilder project and build files.
/// </summary>
public static class BuildFileFormat
{
    /// <summary>
    /// Collapse runs of whitespace to a single space outside <c>"..."</c>, copying the bytes of each
    /// quoted run verbatim.
    /// </summary>
    /// <remarks>
    /// Leading and trailing whitespace is dropped. When <paramref name="tildeEscapes"/> is set, a
    /// <c>~</c> inside quotes escapes the character after it, so an escaped quote does not close the run.
    /// </remarks>
    internal static string CollapseWhitespaceOutsideQuotes(string text, bool tildeEscapes = false)
    {
        // Capacity is the input length because collapsing and trimming never make the output
        // longer than the input.
        var builder = new System.Text.StringBuilder(text.Length);
        var inQuotes = false;
        var pendingSpace = false;
        for (var index = 0; index < text.Length; index++)
        {
            var current = text[index];
            if (!inQuotes && char.IsWhiteSpace(current))
            {
                // Whitespace before any output sets no pending space, so leading whitespace is
                // dropped; trailing whitespace is dropped because no character follows it to flush
                // the pending space.
                pendingSpace = builder.Length > 0;
                continue;
            }

            // A whole run of whitespace yields one space, written only once the next kept
            // character arrives.
            if (pendingSpace)
            {
                builder.Append(' ');
            }

            pendingSpace = false;
            builder.Append(current);
            // A tilde as the last character has nothing to escape and is kept as it stands.
            if (inQuotes && tildeEscapes && current == '~' && index + 1 < text.Length)
            {
                // The escaped character belongs to the quoted text; 'a~"b' is one value, not two.
                builder.Append(text[++index]);
            }
            else if (current == '"')
            {
                // Whitespace inside quotes reaches this point too, so it is copied verbatim rather
                // than collapsed.
                inQuotes = !inQuotes;
            }
        }

        return builder.ToString();
    }

    /// <summary>The display noun for a recognised type, used in refusal and diagnostic messages.</summary>
    public static string Describe(PbFileType type) => type switch
    {
        PbFileType.Workspace => "PowerBuilder workspace",
        PbFileType.Target => "PowerBuilder target",
        PbFileType.Solution => "PowerBuilder 2025 solution",
        PbFileType.SolutionProject => "PowerBuilder 2025 project",
        PbFileType.Resource => "PowerBuilder resource file",
        PbFileType.PowerGen => "PowerGen project",
        _ => type.ToString(),
    };

    /// <summary>
    /// The first non-blank line of <paramref name="source"/>, trimmed, or an empty string when every
    /// line is blank.
    /// </summary>
    public static string FirstLine(SourceText source)
    {
        ArgumentNullException.ThrowIfNull(source);
        foreach (var line in source.Lines)
        {
            // Trailing NUL padding is stripped as well, so a line holding only NULs counts as
            // blank.
            var text = line.Trim().Trim('\0');
            if (text.Length > 0)
            {
                return text;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// The reason a file will be compared as text instead of as the type its name declares, or
    /// <see langword="null"/> when the file is acceptable.
    /// </summary>
    public static string? MismatchOf(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        // The type is taken from the trailing extension alone, so 'x.srd.bak' is Unknown and
        // returns null below.
        var declared = FileTypeDetector.FromFileName(path);
        if (FileTypeDetector.IsBuildFile(declared))
        {
            // A build file is judged by whether its own parser had to fall back.
            var parsed = ParserRegistry.Parse(SourceText.FromFile(path), declared);
            return parsed.UsedFallback ? parsed.FallbackReason : null;
        }

        // The parent folder's name is checked, so for 'lib.pbl/w_main.srw' the name is 'lib.pbl'
        // and the file is accepted without reading it.
        if (!FileTypeDetector.IsPowerBuilderObject(declared) ||
            Path.GetFileName(Path.GetDirectoryName(path.AsSpan()))
                .EndsWith(".pbl", StringComparison.OrdinalIgnoreCase))
        {
            // Other extensions are not exports, and a file inside a folder named '*.pbl' is a
            // library member rather than an export.
            return null;
        }

        // Only the first 4096 bytes are read, the same window FromExportHeader scans; a shorter
        // file gives a smaller length.
        var span = new byte[4096];
        int length;
        using (var stream = File.OpenRead(path))
        {
            // With throwOnEndOfStream false, a file shorter than the buffer returns what it has
            // instead of throwing.
            length = stream.ReadAtLeast(span, span.Length, throwOnEndOfStream: false);
        }

        // Content is checked only for an export header; an object file without one is reported
        // even if its body is well formed.
        return FileTypeDetector.FromExportHeader(span.AsSpan(0, length)) == PbFileType.Unknown
            ? "Not a PowerBuilder export: it has no $PBExportHeader$ line; compared as text."
            : null;
    }

    /// <summary>
    /// A plain-text fallback for <paramref name="source"/>, carrying the reason it was not parsed as
    /// <paramref name="type"/>.
    /// </summary>
    public static ParsedDocument Refuse(SourceText source, PbFileType type, Syntax.ITokenizer tokenizer, string reason) =>
        PlainTextParser.Instance.Fallback(source, type, tokenizer,
            $"Not a {Describe(type)}: {reason}; compared as text.");
}
