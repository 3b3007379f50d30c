/*
 * Names the old or the new version in a merge.
 */
namespace PrineVik.Core.Merge;

public enum MergeVersion
{
    Old,
    New,
}
