/*
 * Classifies a merge item as unchanged, automatically mergeable, or in conflict.
 */
namespace PrineVik.Core.Merge;

public enum MergeActionKind
{
    Unchanged,
    AutoMergeable,
    Conflict,
}
