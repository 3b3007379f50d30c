/*
 * Immutable record holding one parsed document's metadata, line and node counts, fallback status
 * and reason, diagnostics, and root hierarchy node.
 */
using System.Collections.Generic;

namespace PrineVik.Core.Model;

/// <summary>
/// Each positional parameter becomes an init-only property and part of the generated deconstructor.
/// </summary>
public sealed record ParsedDocumentDto
    (int SchemaVersion
    ,string FileType
    ,string ObjectName
    ,string ObjectComment
    ,string Encoding
    ,int SourceLineCount
    ,int NodeCount
    ,bool UsedFallback
    ,string FallbackReason
    ,IReadOnlyList<ParseDiagnosticDto> Diagnostics
    ,HierarchyNodeDto Root
);
