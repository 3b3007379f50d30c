using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using System.Text.Json.Serialization;

namespace PrineVik.Core.Reporting;

/// <summary>
/// Top-level shape that every renderer in this project consumes.
/// </summary>
public sealed record ReportDocument
{
    /// <summary>
    /// Negative order puts schemaVersion ahead of every property left at the default order, so
    /// readers can check the version before parsing the rest.
    /// </summary>
    [JsonPropertyOrder(-1)]
    public int SchemaVersion { get; init; } = SchemaInfo.CurrentVersion;

    public string Title { get; init; }

    public ReportKind Kind { get; init; }

    public ReportMetadata Metadata { get; init; }

    public IReadOnlyList<ReportSection> Sections { get; init; }

    public ReportDocument(
        string title,
        ReportKind kind,
        ReportMetadata metadata,
        IReadOnlyList<ReportSection> sections)
    {
        Title = title;
        Kind = kind;
        Metadata = metadata;
        Sections = sections;
    }

    // Convenience members for renderers; not serialized.
    [JsonIgnore]
    public int DiffLineCount => Sections.Sum(s => s.Blocks.Sum(b => b.Lines.Count));

    /// <summary>
    /// Built fresh on each access; sections without a table are skipped, so the list can be shorter
    /// than Sections and its indexes need not match section positions.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<ReportTable> TableSections => [.. Sections.Where(s => s.Table is not null).Select(s => s.Table!)];

    /// <summary>
    /// Ignored by the serializer, so a footer set here never appears in the JSON and is lost when a
    /// report is read back.
    /// </summary>
    [JsonIgnore]
    public string? Footer { get; init; }
}

public sealed record ReportMetadata(
    string? OldLabel,
    string? NewLabel,
    DateTimeOffset? Generated,
    IReadOnlyList<ReportProperty> Properties);

/// <summary>
/// A single header entry shown above the diff body (variant version,
/// timestamp, file path, etc.).
/// </summary>
public sealed record ReportProperty(string Name, string Value);

/// <summary>
/// A logical group inside a report, with an optional
/// <see cref="Status"/>, an optional table and its diff blocks.
/// </summary>
public sealed record ReportSection
{
    public string Heading { get; init; }

    public string? Subheading { get; init; }

    /// <summary>
    /// Null is omitted from the JSON rather than written, so a missing status and no status read
    /// back the same.
    /// </summary>
    public ChangeStatus? Status { get; init; }

    public ReportTable? Table { get; init; }

    public IReadOnlyList<ReportDiffBlock> Blocks { get; init; }

    public ReportSection(
        string heading,
        string? subheading,
        ChangeStatus? status,
        ReportTable? table,
        IReadOnlyList<ReportDiffBlock> blocks)
    {
        Heading = heading;
        Subheading = subheading;
        Status = status;
        Table = table;
        Blocks = blocks;
    }
}

/// <summary>
/// One contiguous run of lines with an optional <see cref="Caption"/>.
/// </summary>
public sealed record ReportDiffBlock(
    string? Caption,
    IReadOnlyList<ReportDiffLine> Lines);

/// <summary>
/// One diff line, carrying both the raw text and the inline ranges.
/// <see cref="OldRanges"/> and <see cref="NewRanges"/> are the
/// character positions <b>within this one line</b> that should be highlighted.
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
    /// Left out of the positional constructor; set it with an initializer. False is written, since
    /// only nulls are omitted.
    /// </summary>
    public bool Excluded { get; init; }
}

/// <summary>
/// A flat, addressable data table of columns and rows.
/// </summary>
public sealed record ReportTable(
    IReadOnlyList<string> Columns,
    IReadOnlyList<ReportTableRow> Rows);

/// <summary>
/// Status is optional per row, independent of the section's status.
/// </summary>
public sealed record ReportTableRow(
    IReadOnlyList<string> Cells,
    ChangeStatus? Status);
