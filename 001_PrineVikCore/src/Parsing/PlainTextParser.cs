using System;
using System.Collections.Generic;
using System.Linq;

using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary>
/// The lossless fallback. Every line is kept in one content node, so a change is always
/// reachable even when the file's grammar is unknown.
/// </summary>
public sealed class PlainTextParser : ISourceParser
{
    public static PlainTextParser Instance { get; } = new();

    public IReadOnlyCollection<PbFileType> SupportedTypes => [PbFileType.PlainText, PbFileType.Html];

    /// <summary>The tokenizer reported for a plain text document is the plain one.</summary>
    public ITokenizer Tokenizer { get => PlainTextTokenizer.Instance; }

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        // Parse picks the markup tokenizer for HTML, though the Tokenizer property always reports
        // the plain one.
        var tokenizer = fileType == PbFileType.Html ? (ITokenizer)MarkupTokenizer.Html : PlainTextTokenizer.Instance;
        return Build(source, fileType, tokenizer, fallbackReason: null);
    }

    /// <summary>Treats a source as a plain text document read with the given tokenizer.</summary>
    public ParsedDocument AsText(SourceText source, PbFileType fileType, ITokenizer tokenizer)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(tokenizer);

        return Build(source, fileType, tokenizer, fallbackReason: null);
    }

    /// <summary>
    /// Falls back after a structured parser has refused the content: the reason is
    /// recorded so the report never presents line-level output as object-level analysis.
    /// </summary>
    public ParsedDocument Fallback(SourceText source, PbFileType fileType, ITokenizer tokenizer, string reason)
    {
        ArgumentNullException.ThrowIfNull(source);
        // An empty reason is rejected so a fallback document is never marked used without a reason
        // to report.
        ArgumentException.ThrowIfNullOrEmpty(reason);
        // The tokenizer is not null-checked here, unlike AsText.
        return Build(source, fileType, tokenizer, reason);
    }

    private static ParsedDocument Build(SourceText source, PbFileType fileType, ITokenizer tokenizer, string? fallbackReason)
    {
        var preamble = PbSourcePreamble.Read(source.Lines);

        var root = new HierarchyNode(NodeKind.Root, preamble.ObjectName ?? "(text)", "root");
        if (preamble.ToNode(source.Lines) is { } node)
            root.Add(node);

        // Line numbers are one-based; with no lines after the preamble the start exceeds the end.
        var content = new HierarchyNode(NodeKind.TextBlock, "Content", "content")
        {
            SourceStartLine = preamble.LineCount + 1,
            SourceEndLine = source.Lines.Count,
        };
        for (var i = preamble.LineCount; i < source.Lines.Count; i++)
        {
            // Only trailing whitespace is dropped, so indentation changes still count.
            var raw = source.Lines[i].TrimEnd();
            content.AddLine(raw);
        }

        root.Add(content);

        return new ParsedDocument
        {
            FileType = fileType,
            ObjectName = preamble.ObjectName,
            ObjectComment = preamble.Comment,
            Source = source,
            Root = root,
            Tokenizer = tokenizer,
            SourceSpansAreExact = true,
            UsedFallback = fallbackReason is not null,
            FallbackReason = fallbackReason,
            Diagnostics = fallbackReason is null ? [] :
            [
                new ParseDiagnostic("parse.fallback", fallbackReason),
            ],
        };
    }
}
