namespace PrineVik.Core.SourceControl;

using System.Text.Json;
using PrineVik.Core.Settings;

/// <summary>Reads and writes integration records in the profile folder.</summary>
public sealed class IntegrationStore
{
    public const string FileName = "integrations.json";

    private readonly string _path;

    /// <param name="path">Overrides the location, for tests.</param>
    public IntegrationStore(string? path = null)
    {
        _path = path ?? ProfileFolder.File(FileName);
    }

    public string Path => _path;

    public IntegrationRecord? Find(TortoiseClient client)
    {
        // Only the first matching record is returned; Save removes every record for the client
        // before adding, so there is at most one.
        return Load().Records.Find(record => record.Client == client);
    }

    /// <summary>Replaces the record for its client, transactionally on disk.</summary>
    public void Save(IntegrationRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);

        var file = Load(forUpdate: true);
        // Removing before adding keeps at most one record per client, even if the file held
        // duplicates.
        file.Records.RemoveAll(existing => existing.Client == record.Client);
        file.Records.Add(record);
        Write(file);
    }

    /// <summary>Drops the record while leaving the registry untouched.</summary>
    public void Forget(TortoiseClient client)
    {
        var file = Load(forUpdate: true);
        // Nothing is rewritten when no record matched, so forgetting an unknown client leaves the
        // file untouched.
        if (file.Records.RemoveAll(existing => existing.Client == client) > 0)
        {
            Write(file);
        }
    }

    /// <param name="forUpdate">
    /// Set before a rewrite: a file that cannot be read then throws, so the rewrite never drops
    /// the records it could not read.
    /// </param>
    private IntegrationsFile Load(bool forUpdate = false)
    {
        try
        {
            if (!File.Exists(_path))
            {
                return new IntegrationsFile();
            }

            var text = File.ReadAllText(_path);
            return JsonSerializer.Deserialize(text, IntegrationsJsonContext.Default.IntegrationsFile)
                ?? new IntegrationsFile();
        }
        catch (Exception exception) when (exception is JsonException
            || (!forUpdate && exception is IOException or UnauthorizedAccessException))
        {
            // A damaged file reads as empty rather than blocking the user: the
            // registry remains the truth, and the next write replaces the file.
            return new IntegrationsFile();
        }
    }

    private void Write(IntegrationsFile file)
    {
        var target = System.IO.Path.GetFullPath(_path);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target)!);

        // A unique temporary name beside the target keeps the later replace or move on one volume,
        // and CreateNew refuses to reuse an existing file.
        var temp = target + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using (var stream = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                JsonSerializer.Serialize(stream, file, IntegrationsJsonContext.Default.IntegrationsFile);
                // Flushing to disk before the swap means the target is never replaced by a file
                // whose contents are still only in cache.
                stream.Flush(flushToDisk: true);
            }

            if (File.Exists(target))
            {
                // Replace swaps an existing file in one step; Move is used only when there is
                // nothing to replace, since Replace requires the target to exist.
                File.Replace(temp, target, destinationBackupFileName: null);
            }
            else
            {
                File.Move(temp, target);
            }
        }
        finally
        {
            // Reached after a failed write or swap; a successful swap has already consumed the
            // temporary file, so nothing is deleted then.
            if (File.Exists(temp))
            {
                File.Delete(temp);
            }
        }
    }
}
