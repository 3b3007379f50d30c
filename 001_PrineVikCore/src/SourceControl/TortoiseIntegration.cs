namespace PrineVik.Core.SourceControl;

/// <summary>
/// Integrates prinevik with TortoiseGit and TortoiseSVN by writing the command into each
/// client's per-user tool registry values, and undoes that to the byte.
///
/// <para>
/// Machine-wide settings are never written: that would need elevation, and it would make a
/// per-user action an all-users one.
/// </para>
/// </summary>
public static class TortoiseIntegration
{
    /// <summary>Classifies every known extension against what the client currently holds.</summary>
    public static IReadOnlyList<ToolEntry> Plan(TortoiseClient client, string executablePath, IToolRegistry registry)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);
        ArgumentNullException.ThrowIfNull(registry);

        var entries = new List<ToolEntry>();

        foreach (var kind in new[] { ToolKind.Diff, ToolKind.Merge })
        {
            var extensions = kind == ToolKind.Diff ? TortoiseCommands.DiffExtensions : TortoiseCommands.MergeExtensions;
            foreach (var extension in extensions)
            {
                // The null-forgiving operator holds because merge extensions exclude libraries,
                // the only case For returns null.
                var proposed = TortoiseCommands.For(kind, executablePath, extension)!;
                var existing = registry.ReadUser(client.ToolsKey(kind), extension);
                entries.Add(new ToolEntry(kind, extension, proposed, existing, Classify(existing, proposed)));
            }
        }

        return entries;
    }

    /// <summary>
    /// Merges the chosen entries that need writing into the settings carried over from
    /// the previous record, and returns the record to save together with those entries.
    /// </summary>
    public static IntegrationPreparation Prepare(
        TortoiseClient client,
        string executablePath,
        IEnumerable<ToolEntry> chosen,
        IToolRegistry registry,
        IntegrationRecord? previous,
        DateTimeOffset now)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);
        ArgumentNullException.ThrowIfNull(chosen);
        ArgumentNullException.ThrowIfNull(registry);

        var consumers = new Dictionary<(ToolKind Kind, string Extension), WrittenSetting>();

        if (previous is not null)
        {
            foreach (var setting in previous.Settings)
            {
                var present = registry.ReadUser(client.ToolsKey(setting.Kind), setting.Extension);
                // If the live value still equals PriorWritten, the last run wrote it and crashed
                // before clearing PriorWritten, so it becomes Written. Otherwise Written stays and
                // PriorWritten is dropped, since the in-progress write never happened.
                consumers[(setting.Kind, setting.Extension)] = setting with
                {
                    Written = setting.PriorWritten is not null && present == setting.PriorWritten
                        ? setting.PriorWritten
                        : setting.Written,
                    PriorWritten = null,
                };
            }
        }

        // An extension whose value already equals its proposal needs no writing and is
        // not listed among what will be written: the record exists so that removal can
        // restore what the user had, and leaving it believed unchanged leaves it intact.
        var changed = chosen.Where(entry => entry.State != ToolEntryState.Current).ToArray();

        foreach (var entry in changed)
        {
            var current = registry.ReadUser(client.ToolsKey(entry.Kind), entry.Extension);
            var exists = consumers.TryGetValue((entry.Kind, entry.Extension), out var prior);

            // An existing record keeps its original Previous while the live value is still one of
            // ours, so repeated runs never replace the user's own value with one of prinevik's
            // commands; a value changed since then becomes the new Previous.
            var priorRecord = exists && current == prior!.Written ? prior.Previous : current;

            // A value can change under us between runs - another client, IT policy, or
            // the user by hand. Only a value still one of ours is treated as a leftover;
            // anything else belongs to someone else and must not be deleted on removal.
            var leftover = exists && (current == prior!.Written || current == prior.PriorWritten) ? current : null;
            consumers[(entry.Kind, entry.Extension)] = new WrittenSetting(
                entry.Kind, entry.Extension, priorRecord, entry.Proposed, leftover);
        }

        var record = new IntegrationRecord(
            client,
            executablePath,
            now,
            [..consumers.Values.OrderBy(Order)]);
        return new IntegrationPreparation(record, changed);
    }

    /// <summary>
    /// Saves the record before any write, then writes each entry in turn and saves the
    /// record again after each one, so the record always describes what is actually
    /// there — a failure partway leaves the written entries restorable.
    /// </summary>
    public static IntegrationRecord Apply(
        IntegrationPreparation preparation,
        IToolRegistry registry,
        IntegrationStore store)
    {
        ArgumentNullException.ThrowIfNull(preparation);
        ArgumentNullException.ThrowIfNull(registry);
        ArgumentNullException.ThrowIfNull(store);

        var working = preparation.Record;
        // Saving first means a crash after any registry write still finds a record covering it.
        store.Save(working);

        foreach (var entry in preparation.Entries)
        {
            registry.WriteUser(working.Client.ToolsKey(entry.Kind), entry.Extension, entry.Proposed);
            // Clearing PriorWritten marks this entry's write as done; the record is rebuilt
            // because it is immutable.
            working = working with
            {
                Settings = working.Settings.Select(setting => setting.Kind == entry.Kind
                    && setting.Extension == entry.Extension
                    ? setting with { PriorWritten = null }
                    : setting).ToArray(),
            };
            store.Save(working);
        }
        return working;
    }

    /// <summary>
    /// Restores the values recorded against the client.
    ///
    /// <para>
    /// A value is restored or deleted only while it is still exactly what prinevik wrote.
    /// One the user has changed since is "kept", whatever it now contains — deleting or
    /// overwriting it could discard something they wrote deliberately.
    /// </para>
    /// </summary>
    public static RemovalResult Remove(IntegrationRecord record, IToolRegistry registry)
    {
        ArgumentNullException.ThrowIfNull(record);
        ArgumentNullException.ThrowIfNull(registry);

        var restored = 0;
        var kept = 0;

        foreach (var setting in record.Settings)
        {
            var key = record.Client.ToolsKey(setting.Kind);
            var current = registry.ReadUser(key, setting.Extension);

            // The live value is still ours if it matches what we wrote or, after a crash,
            // what an unfixed run had already written over what we wrote last time.
            var ours = string.Equals(current, setting.Written, StringComparison.Ordinal)
                || (setting.PriorWritten is not null
                    && string.Equals(current, setting.PriorWritten, StringComparison.Ordinal));

            if (!ours)
            {
                kept++;
                continue;
            }

            // Null Previous means the value did not exist before, so it is deleted rather than
            // written empty.
            if (setting.Previous is null)
            {
                registry.DeleteUser(key, setting.Extension);
            }
            else
            {
                registry.WriteUser(key, setting.Extension, setting.Previous);
            }

            restored++;
        }

        return new RemovalResult(restored, kept);
    }

    private static ToolEntryState Classify(string? existing, string proposed)
    {
        // An empty string counts as unset, like a missing value.
        if (string.IsNullOrEmpty(existing))
        {
            return ToolEntryState.Unset;
        }

        if (string.Equals(existing, proposed, StringComparison.Ordinal))
        {
            return ToolEntryState.Current;
        }

        // A differing command naming prinevik.exe is an outdated one of ours; anything else belongs
        // to another tool.
        return TortoiseCommands.NamesPrineVik(existing) ? ToolEntryState.Stale : ToolEntryState.Other;
    }

    private static (int Kind, string Extension) Order(WrittenSetting setting) => ((int)setting.Kind, setting.Extension);
}
