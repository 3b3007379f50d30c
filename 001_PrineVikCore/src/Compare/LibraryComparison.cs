using System;
using System.Collections.Generic;
using System.Linq;
using PrineVik.Core.Diff;
using PrineVik.Core.Model;
namespace PrineVik.Core.Compare;
/// <summary>One row of the directory listing compare.</summary>
public sealed record EntryComparison(
    string Name,
    string? OldName,
    string? NewName,
    ChangeStatus Status,
    string TypeLabel,
    int OldSize,
    int NewSize,
    DateTimeOffset? OldModified,
    DateTimeOffset? NewModified)
{
    /// <summary>True when the entry pairs an old name with a different new name (renamed, with or without content changes).</summary>
    public bool IsRenamedPair => Status is ChangeStatus.RenamedModified or ChangeStatus.RenamedUnchanged;
}
/// <summary>Asks the caller to produce content for an object that exists under exactly one version (a rename candidate).</summary>
public sealed record RenamePairRequest(string? Old, string? New, bool OldFound, bool NewFound)
{
    /// <summary>The name that lacks a counterpart and therefore needs to be located by the caller.</summary>
    public string? MissingName => OldFound ? New : Old;
}
/// <summary>The result of comparing two libraries' object directories.</summary>
public sealed record LibraryComparison(
    string OldContainer,
    string NewContainer,
    ObjectCompareMode Mode,
    IReadOnlyList<EntryComparison> Entries,
    ChangeCounts Counts)
{
    /// <summary>Objects exactly one side has; a caller resolves each against its re-exports and re-runs the compare with the rename mapping.</summary>
    public IReadOnlyList<RenamePairRequest> UnresolvedPairs { get; init; } = Array.Empty<RenamePairRequest>();

    /// <summary>True when neither the object directories nor (when content was supplied) any object content differ.</summary>
    public bool Identical => Counts.Changed == 0;

    /// <summary>The entries that are not simply unchanged.</summary>
    public IEnumerable<EntryComparison> Changed() => Entries.Where(e => e.Status is not (ChangeStatus.Unchanged or ChangeStatus.RenamedUnchanged));
}
