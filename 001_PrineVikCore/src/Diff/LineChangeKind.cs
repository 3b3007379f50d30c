namespace PrineVik.Core.Diff;

public enum LineChangeKind
{
    /// <summary>
    /// Per-line diff outcome; a modified line pairs an old and a new text.
    /// </summary>
    Unchanged,
    Added,
    Deleted,
    Modified,
}
