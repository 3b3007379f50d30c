using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Model;

namespace PrineVik.Core.Merge;

/// <summary>
/// The result of a three-way merge: the three documents, both two-column comparisons of the
/// files with the base, and the computed actions.
/// </summary>
public sealed record ThreeWayComparison(
    ParsedDocument File1,
    ParsedDocument Base,
    ParsedDocument File2,
    DocumentComparison LeftCompare,
    DocumentComparison RightCompare,
    IReadOnlyList<MergeAction> Actions,
    IReadOnlyList<string> Diagnostics)
{
    /// <summary>
    /// Messages about the inputs of all three sides, each stating from which of the three
    /// they came.
    /// </summary>
    public IReadOnlyList<InputDiagnostic> InputDiagnostics =>
    [
        .. DocumentComparison.About("file1", File1),
        .. DocumentComparison.About("base", Base),
        .. DocumentComparison.About("file2", File2),
    ];

    /// <summary>
    /// Each of these filters is evaluated on every enumeration and is not cached.
    /// </summary>
    public IEnumerable<MergeAction> AutoMergeable => Actions.Where(a => a.IsAutoMergeable);
    public IEnumerable<MergeAction> Conflicts     => Actions.Where(a => a.IsConflict);
    public IEnumerable<MergeAction> Changed       => Actions.Where(a => a.Kind != MergeActionKind.Unchanged);
    /// <summary>
    /// This stops at the first conflict and does not walk the rest of the actions.
    /// </summary>
    public bool HasConflicts => Actions.Any(static a => a.IsConflict);

    /// <summary>
    /// The action with the given key, case-insensitively; <c>null</c> when there is no such
    /// action.
    /// </summary>
    public MergeAction? Find(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        // When keys differ only by case, the first matching action in list order is returned.
        return Actions.FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));
    }
}
