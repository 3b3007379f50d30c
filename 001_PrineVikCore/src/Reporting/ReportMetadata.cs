using PrineVik.Core.Compare;

namespace PrineVik.Core.Reporting;

/// <summary>
/// An ordered property for a report document or section. A list of these rather than a name/value
/// dictionary allows repeated names.
/// </summary>
public sealed record ReportProperty(string Name, string Value);

/// <summary>The source files named by a rendered report.</summary>
/// <remarks>
/// A single-file diff has an exact pair. A library verification need not name one, so its labels
/// may be absent rather than forced into old/new fields.
/// </remarks>
public sealed record ReportMetadata(
    string? OldLabel,
    string? NewLabel,
    DateTimeOffset? Generated,
    IReadOnlyList<ReportProperty> Properties);

/// <summary>
/// One table row and its summary status. The status is repeated on each row so a renderer can retain
/// its existing colouring without reconstructing the original delta object from display cells.
/// </summary>
public sealed record ReportTableRow(IReadOnlyList<string> Cells, ChangeStatus? Status);

/// <summary>A generic report table.</summary>
public sealed record ReportTable(IReadOnlyList<string> Columns, IReadOnlyList<ReportTableRow> Rows);
