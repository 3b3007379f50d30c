using PrineVik.Core;

namespace PrineVik.Core.Settings;

/// <summary>
/// One remembered comparison. Pairs and folder pairs keep two operands,
/// selections keep one, and three-way source compares keep every side. The
/// same entry type persists in recent.txt and is projected to each legacy
/// pair/triple view without changing the established recent-menu behavior or
/// filenames.
/// </summary>
public sealed record RecentEntry(RecentKind Kind, string First, string Second = "",
    string Third = "")
{
    /// <summary>Build a remembered comparison between two paths.</summary>
    public static RecentEntry Pair(string old, string @new) =>
        new(RecentKind.Pair, old, @new);

    /// <summary>Build a remembered folder pair.</summary>
    public static RecentEntry Folders(string old, string @new) =>
        new(RecentKind.Folders, old, @new);

    /// <summary>Build a remembered directory opened by one folder operand.</summary>
    public static RecentEntry Selection(string path) => new(RecentKind.Selection, path);

    /// <summary>Build a remembered three-way source comparison.</summary>
    public static RecentEntry ThreeWay(string file1, string baseFile, string file2) =>
        new(RecentKind.ThreeWay, file1, baseFile, file2);

    /// <summary>True when the comparison still has every operand needed to open it.</summary>
    public bool IsComplete => Kind switch
    {
        RecentKind.Selection => First.Length > 0,
        RecentKind.ThreeWay => First.Length > 0 && Second.Length > 0 && Third.Length > 0,
        _ => First.Length > 0 && Second.Length > 0,
    };
}

/// <summary>
/// The Recent queue: every unique comparison, newest first, capped at 15 with
/// the five newest three-way comparisons kept when trimming. The legacy pair
/// and triple menu projections preserve their historical order, capacity and
/// persisted storage.
/// </summary>
public sealed class RecentComparisons
{
    /// <summary>Capacity chosen for the Recent queue.</summary>
    public const int Capacity = 15;

    /// <summary>Number of newest three-way comparisons kept when trimming.</summary>
    public const int ThreeWayReserve = 5;

    private const string FoldersToken = "folders";

    private const string SelectionToken = "selection";

    private const string ThreeWayToken = "three-way";

    private readonly List<RecentEntry> _entries = [];

    /// <summary>
    /// Queue backed by <paramref name="path"/> (the profile file by default);
    /// anything already stored there is loaded straight away.
    /// </summary>
    public RecentComparisons(string? path = null)
    {
        // Path must be set before Load, which reads from it.
        Path = path ?? DefaultPath;
        Load();
    }

    /// <summary>The profile file, a plain tab-separated text list (recent.txt).</summary>
    public static string DefaultPath => ProfileFolder.File("recent.txt");

    /// <summary>Backing file.</summary>
    public string Path { get; }

    /// <summary>Every persisted entry in queue order.</summary>
    public IReadOnlyList<RecentEntry> Entries => _entries;

    /// <summary>Pair projection, newest first.</summary>
    public IReadOnlyList<RecentPair> Pairs =>
    [
        .. _entries
            .Where(static e => e.Kind == RecentKind.Pair)
            .Select(static e => new RecentPair(e.First, e.Second)),
    ];

    /// <summary>Three-way projection, newest first.</summary>
    public IReadOnlyList<RecentTriple> Triples =>
    [
        .. _entries
            .Where(static e => e.Kind == RecentKind.ThreeWay)
            .Select(static e => new RecentTriple(e.First, e.Second, e.Third)),
    ];

    /// <summary>
    /// Remember a pair: a repeat moves to the front rather than duplicating,
    /// an empty half records nothing, and the queue is trimmed and saved.
    /// </summary>
    public void Add(RecentPair pair)
    {
        ArgumentNullException.ThrowIfNull(pair);
        // This is routed through the entry overload so pairs share its completeness check,
        // deduplication, trimming and saving.
        Add(RecentEntry.Pair(pair.Old, pair.New));
    }

    /// <summary>
    /// Remember an entry: a repeat moves to the front of the queue, an
    /// incomplete entry records nothing, and overflow trimming protects the
    /// three-way reserve.
    /// </summary>
    public void Add(RecentEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        if (!entry.IsComplete)
        {
            return;
        }
        // Record equality compares the kind and every path. The same two paths stored as a Pair
        // and as Folders count as different entries.
        _entries.RemoveAll(e => e == entry);
        // Index 0 is the newest. Save writes in this order, so the file is also newest first.
        _entries.Insert(0, entry);
        Trim();
        Save();
    }

    /// <summary>Forget everything, on disk too.</summary>
    public void Clear()
    {
        // Saving an empty list leaves an empty file rather than deleting it. A later Load then
        // yields an empty queue.
        _entries.Clear();
        Save();
    }

    private void Trim()
    {
        while (_entries.Count > Capacity)
        {
            // Only the five newest three-way entries are shielded, and they are rebuilt each pass
            // because a removal can change which entries qualify. Older three-way entries beyond
            // the reserve can be dropped like any other.
            var reserved = new HashSet<RecentEntry>(
                _entries.Where(static e => e.Kind == RecentKind.ThreeWay).Take(ThreeWayReserve));
            // This picks the oldest entry outside the reserve. At most five are reserved and the
            // loop runs only above fifteen, so at least eleven entries qualify and the index is
            // never -1. For example, with sixteen entries including seven three-way ones, the last
            // entry that is not among the five newest three-way ones is removed.
            int drop = _entries.FindLastIndex(e => !reserved.Contains(e));
            _entries.RemoveAt(drop);
        }
    }

    /// <summary>
    /// Lenient load: blank lines and unreadable contents are skipped, a missing
    /// file means an empty queue, duplicates or incomplete entries are ignored,
    /// and anything over capacity drops from the end.
    /// </summary>
    private void Load()
    {
        try
        {
            if (!File.Exists(Path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(Path))
            {
                RecentEntry? entry = Parse(line.Split('\t'));
                // The file is read newest first, so keeping the first occurrence keeps the newest
                // copy of a duplicate.
                if (entry is { IsComplete: true } && !_entries.Contains(entry))
                {
                    _entries.Add(entry);
                }
            }
            // A hand-edited or older file may hold more than the capacity. It is cut here with the
            // same reserve rule used by Add.
            Trim();
        }
        catch (Exception ex) when (
            ex is IOException or UnauthorizedAccessException)
        {
            // leave whatever was read so far in place
        }
    }

    /// <summary>
    /// The token patterns must come before the two-field pattern. A line like
    /// "selection&lt;TAB&gt;path" also has two fields and would otherwise be read as a Pair.
    /// </summary>
    private static RecentEntry? Parse(string[] fields) => fields switch
    {
        [SelectionToken, var path] => RecentEntry.Selection(path),
        [FoldersToken, var old, var @new] => RecentEntry.Folders(old, @new),
        [ThreeWayToken, var file1, var baseFile, var file2] =>
            RecentEntry.ThreeWay(file1, baseFile, file2),
        [var old, var @new] => RecentEntry.Pair(old, @new),
        _ => null,
    };

    /// <summary>
    /// Plain pairs carry no token, so their lines are just two tab-separated paths.
    /// </summary>
    private static string Format(RecentEntry entry) => entry.Kind switch
    {
        RecentKind.Selection => $"{SelectionToken}\t{entry.First}",
        RecentKind.Folders => $"{FoldersToken}\t{entry.First}\t{entry.Second}",
        RecentKind.ThreeWay => $"{ThreeWayToken}\t{entry.First}\t{entry.Second}\t{entry.Third}",
        _ => $"{entry.First}\t{entry.Second}",
    };

    private void Save()
    {
        try
        {
            // The profile folder may not exist yet, and the write would fail without it.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
            File.WriteAllLines(Path, _entries.Select(Format));
        }
        catch (Exception ex) when (
            ex is IOException or UnauthorizedAccessException)
        {
            // best effort: what is in memory stays in memory
        }
    }
}
