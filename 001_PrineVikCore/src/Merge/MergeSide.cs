/*
 * Names which input a merge choice refers to: none, base, file 1, file 2, or both.
 */
namespace PrineVik.Core.Merge;

public enum MergeSide
{
    None,
    Base,
    File1,
    File2,
    Both,
}
