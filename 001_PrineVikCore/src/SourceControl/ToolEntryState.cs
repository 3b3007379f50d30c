/*
 * State of a tool entry: unset, current, stale, or other.
 */
namespace PrineVik.Core.SourceControl;

public enum ToolEntryState
{
    Unset,
    Current,
    Stale,
    Other,
}
