using System.Collections.Generic;
using PrineVik.App.Controls;

namespace PrineVik.App.Views;

/// <summary>One term on a page, and what it means.</summary>
public sealed record InfoRow(string Term, string Description, MergeIcon Icon = MergeIcon.None);

/// <summary>A page of the information document: a title, a line of context if the page wants
/// one, and its terms. Licence flags the licence page; Logo shows the wordmark above the terms and
/// Links the licence link and the notice.</summary>
public sealed record InfoPage(string Title, string Blurb, IReadOnlyList<InfoRow> Rows,
    bool Compact = false, bool Licence = false, string? Notice = null, bool Logo = false, bool Links = false)
{
    /// <summary>A page of terms alone.</summary>
    public InfoPage(string title, IReadOnlyList<InfoRow> rows) : this(title, string.Empty, rows) { }
}
