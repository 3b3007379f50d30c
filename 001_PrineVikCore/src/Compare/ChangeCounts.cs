namespace PrineVik.Core.Compare;

/// <summary>How many compared items ended in each status.</summary>
public sealed record ChangeCounts(int New, int Modified, int Deleted, int Unchanged)
{
    /// <summary>Every item counted.</summary>
    public int Total => New + Modified + Deleted + Unchanged;

    /// <summary>Items that differ; a renamed item whose content also changed counts as modified.</summary>
    public int Changed => New + Modified + Deleted;

    /// <summary>Tallies the statuses; a renamed item with unchanged content counts as unchanged.</summary>
    public static ChangeCounts Of(IEnumerable<ChangeStatus> statuses)
    {
        ArgumentNullException.ThrowIfNull(statuses);
        int added = 0, modified = 0, deleted = 0, unchanged = 0;
        foreach (var status in statuses)
        {
            switch (status)
            {
                case ChangeStatus.New: added++; break;
                case ChangeStatus.Modified or ChangeStatus.RenamedModified: modified++; break;
                case ChangeStatus.Deleted: deleted++; break;
                default: unchanged++; break;
            }
        }

        return new ChangeCounts(added, modified, deleted, unchanged);
    }
}
