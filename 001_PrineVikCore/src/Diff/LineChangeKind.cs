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

    /// <summary>A three-way row both sides changed; only a merge's overview strip marks it.</summary>
    Both,
}
