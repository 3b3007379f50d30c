using PrineVik.Core.Model;
using PrineVik.Core.Parsing;
using PrineVik.Core.Pbl;
using PrineVik.Core.Text;

namespace PrineVik.Core.Compare;

/// <summary>
/// Compares two PBL containers. The matching unit is the unified source entry,
/// so <c>.srq</c> and <c>.bin</c> objects match by base name.
/// </summary>
public static class LibraryComparer
{
    /// <summary>
    /// Compares every entry of <paramref name="old"/> with its counterpart in
    /// <paramref name="new"/>. Explicit rename pairs are matched first; pairs
    /// whose halves are missing are reported as unresolved.
    /// </summary>
    public static LibraryComparison Compare(
        PblContainer old, PblContainer @new, LibraryCompareOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(old);
        ArgumentNullException.ThrowIfNull(@new);
        options ??= LibraryCompareOptions.Default;

        var oldEntries = Representatives(old, options.Granularity);
        var newEntries = Representatives(@new, options.Granularity);

        var results = new List<EntryComparison>();
        var unresolved = new List<RenamePairRequest>();
        var oldMatched = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var newMatched = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var (oldName, newName) in options.RenamedPairs)
        {
            var oldKey = KeyFor(oldName, options.Granularity);
            var newKey = KeyFor(newName, options.Granularity);
            // A key already claimed by an earlier rename pair counts as absent, so each entry
            // takes part in at most one rename and a duplicate pair is reported as unresolved.
            var oldPresent = oldEntries.TryGetValue(oldKey, out var o) && !oldMatched.Contains(oldKey);
            var newPresent = newEntries.TryGetValue(newKey, out var n) && !newMatched.Contains(newKey);
            if (!oldPresent || !newPresent)
            {
                // Surface stale substitutions rather than swallowing them, and
                // say which half missed.
                unresolved.Add(new RenamePairRequest(oldName, newName, oldPresent, newPresent));
                continue;
            }
            oldMatched.Add(oldKey);
            newMatched.Add(newKey);
            var changed = HasChanged(old, o!, @new, n!, options);
            results.Add(new EntryComparison(
                $"{o!.Name} → {n!.Name}", o.Name, n.Name,
                changed ? ChangeStatus.RenamedModified : ChangeStatus.RenamedUnchanged,
                n.TypeLabel, o.PayloadLength, n.PayloadLength,
                o.Modified, n.Modified));
        }

        // Old entries claimed by a rename pair are skipped. Everything else is paired with the
        // same key on the new side, or reported as deleted.
        foreach (var (key, o) in oldEntries)
        {
            if (oldMatched.Contains(key)) continue;

            // A key claimed on the new side by a rename pair cannot also match by name, so the old
            // entry is reported as deleted here.
            if (!newEntries.TryGetValue(key, out var n) || newMatched.Contains(key))
            {
                results.Add(new EntryComparison(o.Name, o.Name, null, ChangeStatus.Deleted,
                    o.TypeLabel, o.PayloadLength, 0, o.Modified, null));
                continue;
            }

            // Claiming the new key here keeps the final pass from reporting the same entry as new.
            newMatched.Add(key);
            var changed = HasChanged(old, o, @new, n, options);
            results.Add(new EntryComparison(n.Name, o.Name, n.Name,
                changed ? ChangeStatus.Modified : ChangeStatus.Unchanged,
                n.TypeLabel, o.PayloadLength, n.PayloadLength, o.Modified, n.Modified));
        }

        foreach (var (key, n) in newEntries)
        {
            if (newMatched.Contains(key)) continue;
            results.Add(new EntryComparison(n.Name, null, n.Name, ChangeStatus.New,
                n.TypeLabel, 0, n.PayloadLength, null, n.Modified));
        }

        // Results are built in three passes, renames then old-side matches then leftovers, so the
        // final order comes from this sort and not from the order they were added in.
        var ordered = results.OrderBy(e => e.Name, PblNameComparer.Instance).ToList();
        return new LibraryComparison(
            old.Path ?? "(old)",
            @new.Path ?? "(new)",
            options.Mode,
            ordered,
            ChangeCounts.Of(ordered.Select(e => e.Status)))
        {
            // Rename pairs that could not be applied are returned here. They never appear among
            // the results or in the counts.
            UnresolvedPairs = unresolved,
        };
    }

    /// <summary>
    /// The key used to match entries across two revisions: the entry name
    /// itself at <see cref="CompareGranularity.Entry"/> granularity and for
    /// resources, otherwise the entry's base name.
    /// </summary>
    internal static string KeyFor(string name, CompareGranularity granularity)
    {
        if (granularity == CompareGranularity.Entry)
            return name;
        return PblEntryClassifier.Classify(name) == PblEntryKind.Resource
            ? name
            : PblEntryClassifier.BaseName(name);
    }

    private static Dictionary<string, PblEntry> Representatives(PblContainer container, CompareGranularity granularity)
    {
        var map = new Dictionary<string, PblEntry>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in container.SortedEntries)
        {
            if (granularity == CompareGranularity.Entry || entry.Kind == PblEntryKind.Resource)
            {
                // At Entry granularity and for resources, the full name is the key. TryAdd keeps
                // the first entry in sorted order when two names differ only in case.
                map.TryAdd(entry.Name, entry);
                continue;
            }
            var key = PblEntryClassifier.BaseName(entry.Name);
            // At base-name granularity, the first entry for a base name wins, unless a later entry
            // is Source and the held one is not. Among non-source entries, sorted order decides.
            if (!map.TryGetValue(key, out var existing))
                map[key] = entry;
            else if (existing.Kind != PblEntryKind.Source && entry.Kind == PblEntryKind.Source)
                // Prefer the authored representation over a regenerable rendition.
                map[key] = entry;
        }
        return map;
    }

    internal static bool HasChanged(
        PblContainer oldContainer, PblEntry old, PblContainer newContainer, PblEntry @new, LibraryCompareOptions options)
    {
        // Metadata mode never reads a payload. An equal length and an equal timestamp count as
        // unchanged even when the bytes differ.
        if (options.Mode == ObjectCompareMode.Metadata)
            return old.PayloadLength != @new.PayloadLength || old.ModTimeUnix != @new.ModTimeUnix;

        // Anything other than a pair of source entries compares by raw payload.
        if (old.Kind != PblEntryKind.Source || @new.Kind != PblEntryKind.Source)
            return !oldContainer.ReadPayload(old).AsSpan().SequenceEqual(newContainer.ReadPayload(@new));

        // An object's full source is its authored entry plus the `.bin`
        // rendition that accompanies it. A change in either is a change in the
        // object.
        var oldBin = oldContainer.HoldsCompanions ? oldContainer.Find(PblEntryClassifier.BaseName(old.Name) + ".bin") : null;
        var newBin = newContainer.HoldsCompanions ? newContainer.Find(PblEntryClassifier.BaseName(@new.Name) + ".bin") : null;
        // A `.bin` companion on only one side counts as a change on its own, whatever the authored
        // text says.
        if ((oldBin is null) != (newBin is null)) return true;
        if (oldBin is not null && newBin is not null &&
            !oldContainer.ReadPayload(oldBin).AsSpan().SequenceEqual(newContainer.ReadPayload(newBin)))
            return true;

        var oldContent = oldContainer.ReadEntry(old);
        var newContent = newContainer.ReadEntry(@new);
        // Same name, encoding, comment and payload: nothing changed.
        if (string.Equals(old.Name, @new.Name, StringComparison.Ordinal) &&
            oldContainer.TextEncoding.CodePage == newContainer.TextEncoding.CodePage &&
            string.Equals(oldContent.Comment, newContent.Comment, StringComparison.Ordinal) &&
            oldContent.Payload.AsSpan().SequenceEqual(newContent.Payload))
            return false;

        // Export the new side under the old side's header, so a rename alone
        // does not make the renderings differ.
        var oldRendition = PbExport.ExportSource(oldContainer, old, oldContent);
        var newRendition = ExportForSummary(newContainer, @new, newContent, old.Name);
        // Byte-identical renderings are unchanged in every mode. Binary mode stops at the first
        // byte difference, while other modes go on to a parsed comparison.
        if (oldRendition.AsSpan().SequenceEqual(newRendition)) return false;
        if (options.Mode == ObjectCompareMode.Binary) return true;

        // Canonicalise both sides through the same parsers a document
        // comparison would use.
        var oldDoc = PrineVik.Core.Parsing.ParserRegistry.Parse(
            SourceText.FromBytes(oldRendition, oldContainer.TextEncoding),
            FileTypeDetector.FromFileName(old.Name),
            options.Parse);
        var newDoc = PrineVik.Core.Parsing.ParserRegistry.Parse(
            SourceText.FromBytes(newRendition, newContainer.TextEncoding),
            FileTypeDetector.FromFileName(@new.Name),
            options.Parse);
        // Only the Identical flag matters here, so differences that the compare options ignore do
        // not mark the entry as changed.
        return !DocumentComparer.Compare(oldDoc, newDoc, options.Compare).Identical;
    }

    /// <summary>
    /// Exports <paramref name="entry"/>'s source, replacing its own header with
    /// the one for <paramref name="headerName"/> when the two names differ.
    /// </summary>
    private static byte[] ExportForSummary(PblContainer container, PblEntry entry, PblEntryContent content, string headerName)
    {
        var rendered = PbExport.ExportSource(container, entry, content);
        if (entry.Name == headerName) return rendered;

        // Only the preamble length is needed on this side, because the rendering is assumed to
        // start with exactly that preamble for the entry's own name and the same encoding.
        var ownHeader = PrineVik.Core.Text.PbSourceFile.Preamble(entry.Name, string.Empty, container.TextEncoding).Length;
        var foreignHeader = PrineVik.Core.Text.PbSourceFile.Preamble(headerName, string.Empty, container.TextEncoding);
        // Worked example: a 20-byte own header, a 24-byte foreign header and a 100-byte rendering
        // give 24 + 100 - 20 = 104 bytes. The tail after the own header is copied unchanged.
        var spliced = new byte[foreignHeader.Length + rendered.Length - ownHeader];
        foreignHeader.CopyTo(spliced, 0);
        rendered.AsSpan(ownHeader).CopyTo(spliced.AsSpan(foreignHeader.Length));
        return spliced;
    }

    /// <summary>Side-by-side comparison of one entry pair, parsed with its own type.</summary>
    public static DocumentComparison CompareEntry(
        PblContainer oldContainer, PblEntry old, PblContainer newContainer, PblEntry @new, LibraryCompareOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(oldContainer);
        ArgumentNullException.ThrowIfNull(newContainer);
        options ??= LibraryCompareOptions.Default;
        var left = ParseEntry(oldContainer, old, options.Parse);
        var right = ParseEntry(newContainer, @new, options.Parse);
        return DocumentComparer.Compare(left, right, options.Compare);
    }

    private static ParsedDocument ParseEntry(PblContainer container, PblEntry entry, ParseOptions parseOptions)
    {
        // Detection is left at None, and the parser is chosen from the entry name alone.
        var mode = DetectMode.None;
        // Source entries are exported as full source text, while every other kind is parsed from
        // its raw payload.
        var payload = entry.Kind == PblEntryKind.Source
            ? (ReadOnlySpan<byte>)PbExport.ExportSource(container, entry)
            : container.ReadPayload(entry);
        return ParserRegistry.ParseBytes(payload, entry.Name, parseOptions, mode);
    }
}
