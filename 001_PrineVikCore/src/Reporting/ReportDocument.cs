using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;

namespace PrineVik.Core.Reporting;

/// <summary>
/// One line of a diff block, with its change kind, line numbers, texts and highlighted ranges.
/// </summary>
public sealed record ReportDiffLine(
    LineChangeKind Kind,
    int? OldLine,
    int? NewLine,
    string OldText,
    string NewText,
    IReadOnlyList<TextRange> OldRanges,
    IReadOnlyList<TextRange> NewRanges)
{
    /// <summary>
    /// True when the line is marked as excluded.
    /// </summary>
    public bool Excluded { get; init; }
}

/// <summary>A captioned piece of a diff body.</summary>
public sealed record ReportDiffBlock(string? Caption, IReadOnlyList<ReportDiffLine> Lines);

/// <summary>
/// A group of report content under a heading. <paramref name="Table"/> is null for a section without a table;
/// such a section is not counted by <see cref="ReportDocument.TableSections"/>.
/// </summary>
public sealed record ReportSection(
    string Heading,
    string? Subheading,
    ChangeStatus? Status,
    ReportTable? Table,
    IReadOnlyList<ReportDiffBlock> Blocks);

/// <summary>One diff, fully decided. Every renderer consumes the same value.</summary>
public sealed record ReportDocument(
    string Title,
    ReportKind Kind,
    ReportMetadata Metadata,
    IReadOnlyList<ReportSection> Sections)
{
    /// <summary>
    /// Version of the JSON report shape. Serialized first so a consumer knows how to read the rest.
    /// </summary>
    [JsonPropertyOrder(-1)]
    public int SchemaVersion { get; init; } = 1;

    /// <summary>Footer direction. JSON omits it.</summary>
    [JsonIgnore]
    public ReportFooter? Footer { get; init; }

    /// <summary>The sections that carry a table.</summary>
    [JsonIgnore]
    public IEnumerable<ReportSection> TableSections => Sections.Where(s => s.Table is not null);

    /// <summary>Diff lines across all blocks of all sections.</summary>
    [JsonIgnore]
    public int DiffLineCount => Sections.Sum(s => s.Blocks.Sum(b => b.Lines.Count));
}

/// <summary>
/// A report footer direction made of a lead, an invitation and a URL.
/// </summary>
public sealed record ReportFooter(string Lead, string Invitation, string Url)
{
    /// <summary>The full direction as text: Lead, Invitation and Url joined by spaces, in that order.</summary>
    public string Text => $"{Lead} {Invitation} {Url}";
}
