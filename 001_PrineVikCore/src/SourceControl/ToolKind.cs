/*
 * Whether a source-control tool entry is for diff or for merge.
 */
namespace PrineVik.Core.SourceControl;

public enum ToolKind
{
    Diff,
    Merge,
}
