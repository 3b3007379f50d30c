using System.Collections.Generic;
using PrineVik.Core.Compare;

namespace PrineVik.Core.Reporting;

/// <summary>
/// Knobs that shape how a report renders. These live apart from
/// <see cref="ReportDocument"/> because they are a presentation concern: the same
/// document can be written with or without the wrap notice, or stamped with the
/// generation time only when asked.
/// </summary>
public sealed record ReportOptions
{
    /// <summary>The shared, stateless set of defaults.</summary>
    public static ReportOptions Default { get; } = new();

    /// <summary>Label for the old side, shown in the header and behind timeline links.</summary>
    public string OldLabel { get; init; }

    /// <summary>Label for the new side.</summary>
    public string NewLabel { get; init; }

    /// <summary>
    /// When the report was generated. <see langword="null"/> omits the stamp, which is
    /// the deterministic default.
    /// </summary>
    public DateTimeOffset? Generated { get; init; }

    /// <summary>Extra document-level properties, appended after the standard ones.</summary>
    public IReadOnlyList<ReportProperty> Properties { get; init; } = [];

    /// <summary>When set, the closing wrap notice. See <see cref="ReportFooter"/>.</summary>
    public ReportFooter? Footer { get; init; }
}
