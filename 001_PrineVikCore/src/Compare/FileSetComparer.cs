using PrineVik.Core.Hosting;
using PrineVik.Core.Model;
using PrineVik.Core.Parsing;
using PrineVik.Core.Pbl;
using PrineVik.Core.Text;

namespace PrineVik.Core.Compare;

/// <summary>
/// Compares two sets of PowerBuilder inputs, opening each file once and reaching into containers by entry.
///
/// The cache is keyed by path, so each container is opened once for the whole run. Every container is closed when the
/// run ends.
///
/// Entries match by name. Requested rename pairs are matched first.
/// </summary>
public static class FileSetComparer
{
    public static FileSetComparison Compare(
        IReadOnlyList<string> oldPaths, IReadOnlyList<string> newPaths, LibraryCompareOptions? options = null)
        => Compare(oldPaths, newPaths, options, null, CancellationToken.None);

    public static FileSetComparison Compare(
        IReadOnlyList<string> oldPaths, IReadOnlyList<string> newPaths, LibraryCompareOptions? options,
        IProgress<FileSetCompareProgress>? progress, CancellationToken cancellation)
    {
        ArgumentNullException.ThrowIfNull(oldPaths);
        ArgumentNullException.ThrowIfNull(newPaths);
        options ??= LibraryCompareOptions.Default;

        // Disposing the cache closes every container opened during the run, including those only
        // probed by IsBuildOutput or IsContainer.
        using var containers = new ContainerCache();
        cancellation.ThrowIfCancellationRequested();

        FileSetExpansion oldSet = FileSetExpander.Expand(oldPaths, ComparisonSide.Old, cancellation);
        FileSetExpansion newSet = FileSetExpander.Expand(newPaths, ComparisonSide.New, cancellation);

        List<FileSetNote> notes = new(oldSet.Notes.Count + newSet.Notes.Count);
        foreach (FileSetNote note in oldSet.Notes) notes.Add(note);
        foreach (FileSetNote note in newSet.Notes) notes.Add(note);

        var reading = new Tally(progress, FileSetCompareStage.Reading, oldSet.Files.Count + newSet.Files.Count, cancellation);
        Side old = Expand(oldSet.Files, containers, options.Granularity, ComparisonSide.Old, notes, reading);
        Side @new = Expand(newSet.Files, containers, options.Granularity, ComparisonSide.New, notes, reading);

        int pairUnknown = 0;
        // Only new keys absent from the old side get a step of their own in the last loop; shared
        // keys were already stepped in the old-key loop.
        foreach (string key in @new.Keys) if (!old.Contains(key)) pairUnknown++;
        // The comparing total counts every rename pair, every old key, and each new key the old
        // side lacks, matching exactly where Step is called below.
        var comparing = new Tally(progress, FileSetCompareStage.Comparing, options.RenamedPairs.Count + old.Keys.Count + pairUnknown, cancellation);

        List<SummaryRow> rows = [];
        List<RenamePairRequest> unresolvedPairs = [];
        HashSet<CompareTarget> oldClaimed = [], newClaimed = [];

        // Rename pairs run before name matching so the targets they claim are no longer candidates
        // for a same-name pair.
        foreach ((string oldName, string newName) in options.RenamedPairs)
        {
            comparing.Step();
            // Locate skips claimed targets, so a target named by two rename requests is paired
            // only by the first one.
            CompareTarget? oldTarget = old.Locate(oldName, options.Granularity, oldClaimed);
            CompareTarget? newTarget = @new.Locate(newName, options.Granularity, newClaimed);
            if (oldTarget is null || newTarget is null)
            {
                unresolvedPairs.Add(new RenamePairRequest(oldName, newName, oldTarget is not null, newTarget is not null));
                continue;
            }

            oldClaimed.Add(oldTarget);
            newClaimed.Add(newTarget);
            bool changed = HasChanged(oldTarget, newTarget, options, containers, notes);
            rows.Add(Row($"{oldTarget.Name} → {newTarget.Name}",
                changed ? ChangeStatus.RenamedModified : ChangeStatus.RenamedUnchanged, oldTarget, newTarget, containers));
        }

        List<CompareTarget> oldSetAside = [], newSetAside = [];

        foreach (string name in old.Keys)
        {
            comparing.Step();
            // Prefer may claim compiled candidates and set them aside, so a name holding both a
            // compiled and a source entry compares only the source.
            IReadOnlyList<CompareTarget> oldCandidates = Prefer(old.Unclaimed(name, oldClaimed), oldClaimed, oldSetAside);
            // An empty list means every old target under this name was already claimed by a rename
            // pair or set aside.
            if (oldCandidates.Count == 0) continue;

            IReadOnlyList<CompareTarget> newCandidates = Prefer(@new.Unclaimed(name, newClaimed), newClaimed, newSetAside);
            // More than one candidate on either side cannot be paired one to one, so all of them
            // are claimed and reported unpaired rather than matched arbitrarily.
            if (oldCandidates.Count > 1 || newCandidates.Count > 1)
            {
                Claim(oldCandidates, oldClaimed);
                Claim(newCandidates, newClaimed);
                Report(name, oldCandidates, newCandidates, rows, notes, containers);
                continue;
            }

            CompareTarget oldTarget = oldCandidates[0];
            oldClaimed.Add(oldTarget);
            if (newCandidates.Count == 0)
            {
                rows.Add(Row(oldTarget.Name, ChangeStatus.Deleted, oldTarget, null, containers));
                continue;
            }

            CompareTarget newTarget = newCandidates[0];
            newClaimed.Add(newTarget);
            bool changed = HasChanged(oldTarget, newTarget, options, containers, notes);
            rows.Add(Row(newTarget.Name, changed ? ChangeStatus.Modified : ChangeStatus.Unchanged,
                oldTarget, newTarget, containers));
        }

        foreach (string name in @new.Keys)
        {
            // A key both sides hold was stepped in the previous loop, so stepping it again would
            // push Done past Total.
            if (!old.Contains(name))
            {
                comparing.Step();
            }

            // New targets already paired by name or rename are filtered out here; what is left is
            // new or an unpairable duplicate.
            IReadOnlyList<CompareTarget> newCandidates = Prefer(@new.Unclaimed(name, newClaimed), newClaimed, newSetAside);
            if (newCandidates.Count == 0) continue;

            Claim(newCandidates, newClaimed);
            if (newCandidates.Count > 1)
            {
                Report(name, Array.Empty<CompareTarget>(), newCandidates, rows, notes, containers);
            }
            else
            {
                rows.Add(Row(newCandidates[0].Name, ChangeStatus.New, null, newCandidates[0], containers));
            }
        }

        if (oldSetAside.Count > 0)
            notes.Add(new FileSetNote(
                FileSetNoteKind.CompiledSetAside, ComparisonSide.Old, oldSetAside[0].Name,
                new List<string>(oldSetAside.Select(t => t.ToString())).AsReadOnly()));
        if (newSetAside.Count > 0)
            notes.Add(new FileSetNote(
                FileSetNoteKind.CompiledSetAside, ComparisonSide.New, newSetAside[0].Name,
                new List<string>(newSetAside.Select(t => t.ToString())).AsReadOnly()));

        // Rows are sorted once at the end, so their order never depends on which loop produced
        // them.
        var ordered = rows.OrderBy(r => r.Name, PblNameComparer.Instance).ToList();
        var comparison = new FileSetComparison(ordered, ChangeCounts.Of(ordered.Select(r => r.Status)), notes)
        {
            UnresolvedPairs = unresolvedPairs
        };
        // A cancellation raised after the last Step still discards the result instead of returning
        // it.
        cancellation.ThrowIfCancellationRequested();
        return comparison;
    }

    /// <summary>
    /// When a name matches both compiled and non-compiled candidates, the compiled ones are claimed and set aside so
    /// that only the non-compiled ones take part in the comparison.
    /// </summary>
    private static IReadOnlyList<CompareTarget> Prefer(IReadOnlyList<CompareTarget> candidates, HashSet<CompareTarget> claimed, List<CompareTarget> setAside)
    {
        // With fewer than two candidates there is nothing to choose between, so nothing is set
        // aside.
        if (candidates.Count < 2) return candidates;
        var compiled = candidates.Where(IsCompiled).ToArray();
        // Only a mix is narrowed; all-compiled or all-source groups pass through whole and are
        // treated as duplicates if there are several.
        if (compiled.Length == 0 || compiled.Length == candidates.Count) return candidates;

        Claim(compiled, claimed);
        setAside.AddRange(compiled);
        return candidates.Where(c => !IsCompiled(c)).ToList();
    }

    private static bool IsCompiled(CompareTarget target)
        => target.Entry is not null && PblEntryClassifier.Classify(target.Entry) == PblEntryKind.Compiled;

    private static void Claim(IReadOnlyList<CompareTarget> targets, HashSet<CompareTarget> claimed)
    {
        foreach (CompareTarget target in targets) claimed.Add(target);
    }

    /// <summary>
    /// Candidates that cannot be paired one to one are reported unpaired: the old ones as deleted, the new ones as new,
    /// with a note for each side that holds more than one of them.
    /// </summary>
    private static void Report(string name, IReadOnlyList<CompareTarget> old, IReadOnlyList<CompareTarget> @new,
                              List<SummaryRow> rows, List<FileSetNote> notes, ContainerCache containers)
    {
        void Unpaired(IReadOnlyList<CompareTarget> candidates, ComparisonSide side, ChangeStatus status, bool isOld)
        {
            if (candidates.Count == 0) return;
            if (candidates.Count > 1)
                notes.Add(new FileSetNote(FileSetNoteKind.EntryWithConflictingDuplicates, side, name,
                    new List<string>(candidates.Select(candidate => candidate.ToString())).AsReadOnly()));
            foreach (CompareTarget candidate in candidates)
                rows.Add(Row(candidate.ToString(), status,
                    isOld ? candidate : null, isOld ? null : candidate, containers));
        }

        Unpaired(old, ComparisonSide.Old, ChangeStatus.Deleted, true);
        Unpaired(@new, ComparisonSide.New, ChangeStatus.New, false);
    }

    /// <summary>Compare two specific resolved targets — no enumeration, used by the picker to descend.</summary>
    public static DocumentComparison CompareTargets(
        CompareTarget old, CompareTarget @new, ParseOptions? parseOptions = null, CompareOptions? compareOptions = null,
        DetectMode detect = DetectMode.None)
    {
        ArgumentNullException.ThrowIfNull(old);
        ArgumentNullException.ThrowIfNull(@new);
        return DocumentComparer.Compare(old.Parse(parseOptions, detect), @new.Parse(parseOptions, detect), compareOptions);
    }

    private static SummaryRow Row(string name, ChangeStatus status, CompareTarget? old, CompareTarget? @new, ContainerCache containers)
    {
        (int oldBytes, DateTimeOffset? oldModified) = Describe(old, containers);
        (int newBytes, DateTimeOffset? newModified) = Describe(@new, containers);
        // The new side supplies the type label when present; at least one side is always non-null
        // at every call.
        CompareTarget type = @new ?? old!;

        PbFileType fileType = FileTypeDetector.FromFileName(type.Name);
        string label = !type.IsEntry && FileTypeDetector.IsBuildFile(fileType)
            ? $"build/{fileType.ToString().ToLowerInvariant()}"
            : PblEntryClassifier.TypeLabel(type.Name);

        return new SummaryRow(name, status, label, old, @new, oldBytes, newBytes, oldModified, newModified);
    }

    private static (int bytes, DateTimeOffset? modified) Describe(CompareTarget? target, ContainerCache containers)
    {
        if (target is null) return (0, null);
        try
        {
            if (!target.IsEntry)
            {
                var info = new FileInfo(target.Path);
                // Sizes above int.MaxValue are clamped so the row still shows a value instead of
                // overflowing.
                return info.Exists ? ((int)Math.Min(info.Length, int.MaxValue), info.LastWriteTimeUtc) : (0, null);
            }
            PblContainer? container = containers.Get(target.Path);
            PblEntry? entry = container?.Find(target.Entry!);
            return entry is null ? (0, null) : (entry.PayloadLength, entry.Modified);
        }
        catch (Exception ex) when (ex is IOException or PblException or UnauthorizedAccessException)
        {
            return (0, null);
        }
    }

    private static Side Expand(IReadOnlyList<string> paths, ContainerCache containers, CompareGranularity granularity,
                               ComparisonSide which, List<FileSetNote> notes, Tally tally)
    {
        var side = new Side();
        List<string> buildOutputs = [];

        foreach (string path in paths)
        {
            tally.Step();
            // Missing paths are skipped silently; they still count as a reading step so the bar
            // reaches its total.
            if (!File.Exists(path)) continue;

            // A PBD beside its own PBL in the same set would duplicate every entry, so it is left
            // out and noted once for the side.
            if (IsBuildOutput(path, paths, containers))
            {
                buildOutputs.Add(path);
                continue;
            }

            // A file named as a library that does not open as one is noted and left out.
            if (SupportedInputs.NamesALibrary(path) && containers.Get(path) is null)
            {
                notes.Add(new FileSetNote(FileSetNoteKind.NotALibrary, which, Path.GetFileName(path), new[] { path }));
                continue;
            }

            string? mismatch = BuildFileFormat.MismatchOf(path);
            if (mismatch is not null)
                notes.Add(new FileSetNote(FileSetNoteKind.NotItsFormat, which, Path.GetFileName(path), new[] { path }, mismatch));

            foreach ((string key, CompareTarget target) in ExpandOne(path, containers, granularity))
                side.Add(key, target);
        }

        if (buildOutputs.Count > 0)
            notes.Add(new FileSetNote(FileSetNoteKind.CompiledBesideSource, which,
                Path.GetFileName(buildOutputs[0]), buildOutputs));

        return side;
    }

    /// <summary>
    /// A PBD is skipped when its PBL sibling is part of this set and opens as a library.
    /// </summary>
    private static bool IsBuildOutput(string path, IReadOnlyList<string> paths, ContainerCache containers)
    {
        if (!Path.GetExtension(path).Equals(".pbd", StringComparison.OrdinalIgnoreCase)) return false;
        string source = Path.ChangeExtension(path, ".pbl");
        // The PBD is kept if its PBL sibling is not in the set or fails to open, so an unreadable
        // PBL does not hide the compiled copy.
        return paths.Contains(source, StringComparer.OrdinalIgnoreCase) && containers.Get(source) is not null;
    }

    /// <summary>One container file becomes either one target keyed by its own name, or one per entry keyed by a name either side can name.</summary>
    private static Dictionary<string, CompareTarget> ExpandOne(string path, ContainerCache containers, CompareGranularity granularity)
    {
        Dictionary<string, CompareTarget> result = new(StringComparer.OrdinalIgnoreCase);
        PblContainer? container = IsContainer(path) ? containers.Get(path) : null;

        // A solution companion that opens as a library is compared by its single entry under its own file name;
        // one with any other number of entries contributes nothing.
        if (container is not null && SupportedInputs.IsSolutionCompanion(path))
        {
            if (container.SortedEntries.Count == 1)
                result[Path.GetFileName(path)] = new CompareTarget(path, container.SortedEntries[0].Name);
            return result;
        }

        if (container is null)
        {
            result[LibraryComparer.KeyFor(Path.GetFileName(path), granularity)] = new CompareTarget(path);
            return result;
        }

        foreach (PblEntry entry in container.SortedEntries)
        {
            // Resources keep their full entry name as key even in coarser granularity, since they
            // have no source and compiled pair to merge.
            if (granularity == CompareGranularity.Entry || entry.Kind == PblEntryKind.Resource)
            {
                // TryAdd keeps the first entry under a repeated name; later ones are dropped.
                result.TryAdd(entry.Name, new CompareTarget(path, entry.Name));
                continue;
            }

            string key = PblEntryClassifier.BaseName(entry.Name);
            // A source entry replaces any other entry already keyed under the same base name.
            if (!result.TryGetValue(key, out CompareTarget? existing))
                result[key] = new CompareTarget(path, entry.Name);
            else if (existing.Entry is { } name && PblEntryClassifier.Classify(name) != PblEntryKind.Source
                && entry.Kind == PblEntryKind.Source)
                result[key] = new CompareTarget(path, entry.Name);
        }
        return result;
    }

    private static bool IsContainer(string path)
    {
        // .exe, .dll and .bin count only when their content opens as a library.
        string extension = Path.GetExtension(path).ToLowerInvariant();
        return extension is ".pbl" or ".pbd" || (extension is ".exe" or ".dll" or ".bin") && PblContainer.IsContainer(path);
    }

    /// <summary>
    /// Two entries are compared by the library comparer once both are loaded whole. Anything else is compared by size
    /// and date in metadata mode, otherwise by its bytes and, in parsed mode, by its parsed source.
    /// </summary>
    private static bool HasChanged(CompareTarget old, CompareTarget @new, LibraryCompareOptions options, ContainerCache containers, List<FileSetNote> notes)
    {
        try
        {
            if (old.IsEntry && @new.IsEntry)
            {
                PblContainer oldContainer = containers.Get(old.Path) ?? throw new PblException($"Could not open {old.Path}.");
                PblContainer newContainer = containers.Get(@new.Path) ?? throw new PblException($"Could not open {@new.Path}.");
                // Both entries were found by the name that produced these targets, so the lookups
                // are taken to succeed.
                PblEntry oldEntry = oldContainer.Find(old.Entry!)!;
                PblEntry newEntry = newContainer.Find(@new.Entry!)!;
                // Load each entry whole before it is compared.
                EnsureWhole(oldContainer, oldEntry);
                EnsureWhole(newContainer, newEntry);
                return LibraryComparer.HasChanged(oldContainer, oldEntry, newContainer, newEntry, options);
            }

            if (options.Mode == ObjectCompareMode.Metadata)
            {
                (int oldBytes, DateTimeOffset? oldModified) = Describe(old, containers);
                (int newBytes, DateTimeOffset? newModified) = Describe(@new, containers);
                // Metadata mode reports a change on any difference in size or date, with no
                // content read.
                return oldBytes != newBytes || oldModified != newModified;
            }

            byte[] oldBytes2 = ReadThrough(old, containers);
            byte[] newBytes2 = ReadThrough(@new, containers);
            // Identical bytes short-circuit before any parsing, in every mode.
            if (oldBytes2.AsSpan().SequenceEqual(newBytes2)) return false;
            if (options.Mode != ObjectCompareMode.Parsed) return true;

            // Parsing only applies to source entries; a differing compiled entry is counted as
            // changed.
            if ((old.IsEntry && !PblEntryClassifier.IsSource(old.Entry!)) ||
                (@new.IsEntry && !PblEntryClassifier.IsSource(@new.Entry!)))
                return true;

            ParsedDocument oldDoc = ParserRegistry.Parse(SourceText.FromBytes(oldBytes2), FileTypeDetector.FromFileName(old.Name), options.Parse);
            ParsedDocument newDoc = ParserRegistry.Parse(SourceText.FromBytes(newBytes2), FileTypeDetector.FromFileName(@new.Name), options.Parse);
            return !DocumentComparer.Compare(oldDoc, newDoc, options.Compare).Identical;
        }
        // A side that cannot be read is noted and the pair is counted as changed rather than guessed at.
        catch (Exception ex) when (ex is IOException or PblException or UnauthorizedAccessException)
        {
            // Only the old side is re-read: if it reads, the failure is charged to the new side
            // without checking it.
            bool oldReadable = Readable(old, containers);
            CompareTarget unreadable = oldReadable ? @new : old;
            notes.Add(new FileSetNote(FileSetNoteKind.UnreadableEntry,
                oldReadable ? ComparisonSide.New : ComparisonSide.Old,
                unreadable.Name, new[] { unreadable.ToString() }, ex.Message));
            return true;
        }
    }

    private static void EnsureWhole(PblContainer container, PblEntry entry) =>
        container.EnsureComplete(entry);

    private static bool Readable(CompareTarget target, ContainerCache containers)
    {
        try
        {
            ReadThrough(target, containers);
            return true;
        }
        catch (Exception ex) when (ex is IOException or PblException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    private static byte[] ReadThrough(CompareTarget target, ContainerCache containers)
    {
        if (!target.IsEntry) return target.Read();
        PblContainer container = containers.Get(target.Path) ?? throw new PblException($"Could not open {target.Path}.");
        return target.Read(container);
    }

    private sealed class ContainerCache : IDisposable
    {
        private readonly Dictionary<string, PblContainer?> _open = new(StringComparer.OrdinalIgnoreCase);

        public PblContainer? Get(string path)
        {
            if (_open.TryGetValue(path, out PblContainer? container)) return container;
            PblContainer? opened = null;
            // A file that cannot be opened, or whose entry tree cannot be read, is remembered as null.
            try { opened = PblContainer.Open(path); _ = opened.SortedEntries; }
            catch (Exception ex) when (ex is PblException or IOException or UnauthorizedAccessException) { opened?.Dispose(); opened = null; }
            // Failures are cached as null too, so a bad file is tried only once per run rather
            // than at each lookup.
            _open[path] = opened;
            return opened;
        }

        public void Dispose()
        {
            foreach (PblContainer? container in _open.Values) container?.Dispose();
            _open.Clear();
        }
    }

    private sealed class Tally
    {
        private readonly IProgress<FileSetCompareProgress>? _progress;
        private readonly FileSetCompareStage _stage;
        private readonly int _total;
        private readonly CancellationToken _cancellation;
        private int _done;
        /// <summary>
        /// Starts at -1 so the constructor's first Say always reports, even at zero percent.
        /// </summary>
        private int _said = -1;

        public Tally(IProgress<FileSetCompareProgress>? progress, FileSetCompareStage stage, int total, CancellationToken cancellation)
        {
            _progress = progress;
            _stage = stage;
            _total = total;
            _cancellation = cancellation;
            Say();
        }

        public void Step()
        {
            _cancellation.ThrowIfCancellationRequested();
            _done++;
            Say();
        }

        private void Say()
        {
            if (_progress is null) return;
            // With a total of zero the bar reads full at once instead of dividing by zero; 64-bit
            // multiply keeps done * 100 from overflowing. Example: 7 of 40 done gives 17.
            int percent = _total == 0 ? 100 : (int)(_done * 100L / _total);
            // Progress is reported only when the whole percentage moves, so a run of thousands of
            // steps raises at most about a hundred reports per stage.
            if (percent == _said) return;
            _said = percent;
            _progress.Report(new FileSetCompareProgress(_stage, _done, _total));
        }
    }

    private sealed class Side
    {
        private readonly Dictionary<string, List<CompareTarget>> _groups = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, CompareTarget> _addresses = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _keys = [];

        public IReadOnlyList<string> Keys => _keys;

        public bool Contains(string key) => _groups.ContainsKey(key);

        public void Add(string key, CompareTarget target)
        {
            if (!_groups.TryGetValue(key, out List<CompareTarget>? group)) { _groups[key] = group = []; _keys.Add(key); }
            group.Add(target);
            // Every target is also indexed by its full address, so a rename request may name one
            // entry among duplicates.
            _addresses[target.ToString()] = target;
        }

        public IReadOnlyList<CompareTarget> All(string key)
            => _groups.TryGetValue(key, out List<CompareTarget>? group) ? group : [];

        public IReadOnlyList<CompareTarget> Unclaimed(string key, HashSet<CompareTarget> claimed) =>
            All(key).Where(target => !claimed.Contains(target)).ToList();

        /// <summary>
        /// Resolve a pairing request against this side. The address form the user saw in a diff is accepted as well
        /// as the bare name, so copying a path out of a result is all it takes to answer that row.
        /// </summary>
        public CompareTarget? Locate(string raw, CompareGranularity granularity, HashSet<CompareTarget> claimed)
        {
            // An address match wins outright; if that target is claimed the request fails rather
            // than falling back to the bare name.
            if (_addresses.TryGetValue(raw, out CompareTarget? byAddress))
                return claimed.Contains(byAddress) ? null : byAddress;
            foreach (string key in new[] { raw, LibraryComparer.KeyFor(raw, granularity) })
            {
                IReadOnlyList<CompareTarget> unclaimed = Unclaimed(key, claimed);
                // A key that still matches several unclaimed targets is ambiguous and is not
                // resolved.
                if (unclaimed.Count == 1) return unclaimed[0];
            }
            return null;
        }
    }
}

/// <param name="Stage">What the run is doing, so a repainting surface does not have to infer it from the percentage.</param>
/// <param name="Done">Units finished so far. The percentage is this over <paramref name="Total"/>.</param>
/// <param name="Total">Units the run will do, estimated well enough for a progress bar.</param>
public sealed record FileSetCompareProgress(FileSetCompareStage Stage, int Done, int Total);

/// <summary>What a run is doing.</summary>
public enum FileSetCompareStage { Reading, Comparing }
