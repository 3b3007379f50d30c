using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PrineVik.Licensing;

/// <summary>
/// The licence store: this device's credentials, the cached verdict, the terms approval and the date of the last update check.
/// </summary>
public sealed class LicenceStore
{
    private const string MachineFileName = "machine.lic";
    private const string VerdictFileName = "verdict.json";
    private const string UpdateCheckFileName = "update-check.txt";
    private const string ApprovalFileName = "terms-approval.json";

    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan ActivationLockPatience = TimeSpan.FromSeconds(2);

    /// <summary>
    /// The folder holding the store files.
    /// </summary>
    public string Folder { get; }

    /// <summary>Uses <paramref name="folder"/> as the store.</summary>
    public LicenceStore(string folder)
    {
        ArgumentException.ThrowIfNullOrEmpty(folder);
        this.Folder = folder;
    }

    /// <summary>The default store, under <c>%LOCALAPPDATA%\prinevik\licence</c>.</summary>
    public static LicenceStore ForThisUser()
    {
        // Falls back to the platform's local application data folder when LOCALAPPDATA is unset or not fully qualified.
        string? localAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
        // An empty or relative LOCALAPPDATA would put the store relative to the working directory,
        // so only a fully qualified value is used.
        string localRoot = localAppData != null && localAppData.Length > 0 && Path.IsPathFullyQualified(localAppData)
            ? localAppData
            : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return new LicenceStore(Path.Combine(localRoot, "prinevik", "licence"));
    }

    /// <summary>This device's own credential certificate, or <c>null</c> when there is not one.</summary>
    public string? ReadMachineFile(CancellationToken cancel = default) =>
        Read(MachineFileName, cancel);

    /// <summary>
    /// Writes this device's credential certificate as the store's own, overwriting any that was there.
    /// </summary>
    public void WriteMachineFile(string certificate, CancellationToken cancel = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(certificate);
        this.WithActivationLock(
            () => Write(MachineFileName, certificate, cancel),
            cancel);
    }

    /// <summary>This machine's verdict, or <c>null</c> when there is none or it cannot be read.</summary>
    /// <remarks>
    /// The verdict is a cache, so a damaged one is treated as no cached verdict rather than an error.
    /// </remarks>
    public LicenceVerdict? ReadVerdict(CancellationToken cancel = default)
    {
        string? text = Read(VerdictFileName, cancel);
        if (text == null)
        {
            return null;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(text);
            JsonElement root = document.RootElement;
            // Parsing is case-sensitive and against the names WriteVerdict emits; an unknown state
            // discards the cached verdict.
            if (!Enum.TryParse(root.GetProperty("state").GetString(), ignoreCase: false, out LicenceState state))
            {
                return null;
            }

            // A null licence id becomes empty rather than making the verdict unreadable.
            string id = root.GetProperty("licence").GetString() ?? string.Empty;
            string? movedTo = root.TryGetProperty("movedTo", out JsonElement moved) ? moved.GetString() : null;
            DateTimeOffset overrules = DateTimeOffset.Parse(
                root.GetProperty("overrules").GetString()!,
                CultureInfo.InvariantCulture);
            return new LicenceVerdict(state, id, movedTo, overrules);
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or FormatException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>Writes <paramref name="verdict"/> as this machine's verdict, replacing any that was there.</summary>
    public void WriteVerdict(LicenceVerdict verdict, CancellationToken cancel = default)
    {
        ArgumentNullException.ThrowIfNull(verdict);

        using MemoryStream buffer = new();
        // The writer is disposed before the buffer is read so its output is flushed into the
        // buffer.
        using (Utf8JsonWriter json = new(buffer))
        {
            json.WriteStartObject();
            json.WriteString("state", verdict.State.ToString());
            json.WriteString("licence", verdict.LicenceId);
            if (verdict.MovedTo != null)
            {
                json.WriteString("movedTo", verdict.MovedTo);
            }
            // The round-trip "O" format keeps the offset, so the value parses back to the same
            // instant.
            json.WriteString("overrules", verdict.Overrules.ToString("O", CultureInfo.InvariantCulture));
            json.WriteEndObject();
        }

        this.WithActivationLock(
            () => Write(VerdictFileName, Encoding.UTF8.GetString(buffer.ToArray()), cancel),
            cancel);
    }

    /// <summary>When this machine last checked for updates; absent before the first.</summary>
    public DateTimeOffset? LastUpdateCheck => this.ReadLastUpdateCheck();

    /// <summary>Reads <see cref="LastUpdateCheck"/> under cancellation.</summary>
    public DateTimeOffset? ReadLastUpdateCheck(CancellationToken cancel = default)
    {
        string? text = Read(UpdateCheckFileName, cancel);
        return text != null && DateTimeOffset.TryParse(
            text.Trim(),
            CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind,
            out DateTimeOffset value)
            ? value
            : null;
    }

    /// <summary>Records an update check at <paramref name="when"/>, overwriting the previous date.</summary>
    public void RecordUpdateCheck(DateTimeOffset when, CancellationToken cancel = default)
    {
        // The update-check date is written without the activation lock; concurrent writers are
        // ordered only by the atomic replace.
        Write(UpdateCheckFileName, when.ToString("O", CultureInfo.InvariantCulture), cancel);
    }

    /// <summary>
    /// The terms approval previously written, with the licence id it was recorded for when the file names one.
    /// </summary>
    /// <remarks>
    /// Null when there is none or it cannot be read. A file without the <c>recordedFor</c> field reads with a null binding.
    /// </remarks>
    internal (TermsApproval Approval, string? RecordedFor)? ReadApproval(CancellationToken cancel = default)
    {
        string? text = Read(ApprovalFileName, cancel);
        if (text == null)
        {
            return null;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(text);
            JsonElement root = document.RootElement;
            TermsApproval approval = new(
                root.GetProperty("termsVersion").GetString() ?? throw new FormatException(),
                DateTimeOffset.Parse(root.GetProperty("acceptedAt").GetString()!, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                DateTimeOffset.Parse(root.GetProperty("approvedAt").GetString()!, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
            string? recordedFor = root.TryGetProperty("recordedFor", out JsonElement element) ? element.GetString() : null;
            // An empty terms version counts as no approval.
            return approval.TermsVersion.Length > 0 ? (approval, recordedFor) : null;
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or FormatException or InvalidOperationException or ArgumentNullException)
        {
            return null;
        }
    }

    /// <summary>Writes the terms approval; overwrites any previous one.</summary>
    /// <param name="approval">What was approved, and when.</param>
    /// <param name="licenceId">
    /// The licence the service recorded these terms for, or <c>null</c> when they are not recorded yet.
    /// </param>
    /// <param name="cancel">The request's cancellation.</param>
    internal void WriteApproval(TermsApproval approval, string? licenceId, CancellationToken cancel = default)
    {
        ArgumentNullException.ThrowIfNull(approval);

        using MemoryStream buffer = new();
        using (Utf8JsonWriter json = new(buffer))
        {
            json.WriteStartObject();
            json.WriteString("termsVersion", approval.TermsVersion);
            // Both dates are stored in UTC so the written text is independent of the writing
            // machine's offset.
            json.WriteString("acceptedAt", approval.AcceptedAt.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));
            json.WriteString("approvedAt", approval.ApprovedAt.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));
            if (licenceId != null)
            {
                json.WriteString("recordedFor", licenceId);
            }
            json.WriteEndObject();
        }

        // The approval is written without the activation lock, so it is not ordered against
        // certificate changes.
        Write(ApprovalFileName, Encoding.UTF8.GetString(buffer.ToArray()), cancel);
    }

    /// <summary>Removes the machine certificate and the verdict. The update-check date and approval are kept: the approval is about
    /// the EULA, not the licence.</summary>
    public void Clear(CancellationToken cancel = default)
    {
        this.WithActivationLock(
            () =>
            {
                Delete(MachineFileName, cancel);
                Delete(VerdictFileName, cancel);
            },
            cancel);
    }

    /// <summary>Removes the saved verdict without touching the licence certificate or the update-check date.</summary>
    public void ClearVerdict(CancellationToken cancel = default)
    {
        this.WithActivationLock(() => Delete(VerdictFileName, cancel), cancel);
    }

    /// <summary>Removes the local licence credentials without touching the saved verdict or update-check date.</summary>
    public void DeleteMachineFile(CancellationToken cancel = default)
    {
        this.WithActivationLock(() => Delete(MachineFileName, cancel), cancel);
    }

    /// <summary>Applies one store update only while <paramref name="certificate"/> is still this store's.</summary>
    internal bool ApplyIfCurrent(string certificate, Action update, CancellationToken cancel = default)
    {
        bool applied = false;
        this.WithActivationLock(
            () =>
            {
                // Comparing the certificate under the same lock that guards writes means no other
                // process can replace it between the check and the update.
                if (!string.Equals(this.ReadMachineFile(cancel), certificate, StringComparison.Ordinal))
                {
                    return;
                }

                update();
                applied = true;
            },
            cancel);
        return applied;
    }

    /// <summary>
    /// Runs <paramref name="update"/> while holding the interprocess mutex named after this store's folder.
    /// </summary>
    internal void WithActivationLock(Action update, CancellationToken cancel = default)
    {
        // The lock name must be identical for every spelling of the same folder: a trailing
        // separator or relative path would otherwise give two processes different mutexes for one
        // store.
        string folder = Path.GetFullPath(this.Folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        if (OperatingSystem.IsWindows())
        {
            // Windows paths are case-insensitive, so case is folded there; on other platforms
            // differently cased folders are different stores.
            folder = folder.ToUpperInvariant();
        }

        // Hashing keeps the mutex name free of separators and bounded in length whatever the
        // folder path is.
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(folder)));
        // The Global prefix makes the mutex visible across sessions on Windows, so processes in
        // different logon sessions still serialise.
        string prefix = OperatingSystem.IsWindows() ? "Global\\" : string.Empty;
        using Mutex mutex = new(false, prefix + "prinevik-licence-" + hash);
        bool held = false;
        try
        {
            try
            {
                // When the token can be cancelled, the wait also wakes on cancellation; index 0
                // means the mutex was taken, and a timeout or cancel wakeup leaves held false.
                // Only Windows waits on a named mutex together with another handle; elsewhere the
                // wait is the patience alone.
                held = !cancel.IsCancellationRequested && (cancel.CanBeCanceled && OperatingSystem.IsWindows()
                    ? WaitHandle.WaitAny(new WaitHandle[] { mutex, cancel.WaitHandle }, ActivationLockPatience) == 0
                    : mutex.WaitOne(ActivationLockPatience));
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is still acquired by this thread, so it must be treated as
                // held and released in the finally, or the next waiter would block.
                held = true;
            }

            // Cancellation is checked after the wait so a cancelled request never runs the update,
            // even when the mutex was acquired; the finally still releases it.
            cancel.ThrowIfCancellationRequested();
            if (!held)
            {
                throw new IOException("The licence store is busy.");
            }

            update();
        }
        finally
        {
            if (held)
            {
                mutex.ReleaseMutex();
            }
        }
    }

    /// <summary>Reads one store file; <c>null</c> when it is absent. Retries while the file is transiently unreadable.</summary>
    private string? Read(string name, CancellationToken cancel)
    {
        string path = Path.Combine(this.Folder, name);
        long started = Environment.TickCount64;
        for (long attempt = 1; ; attempt++)
        {
            cancel.ThrowIfCancellationRequested();
            try
            {
                using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using StreamReader reader = new(stream, Encoding.UTF8);
                return reader.ReadToEnd();
            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }
            catch (Exception ex) when ((ex is IOException or UnauthorizedAccessException) && Waiting(started))
            {
                WaitForRetry(attempt, cancel);
            }
        }
    }

    private void Write(string name, string content, CancellationToken cancel)
    {
        cancel.ThrowIfCancellationRequested();
        Directory.CreateDirectory(this.Folder);
        string path = Path.Combine(this.Folder, name);
        // Write a temporary beside the destination, then replace the destination by that name, so a reader sees the old file
        // or the new one. If writing or replacing fails, the finally removes the temporary.
        string temp = Path.Combine(this.Folder, $"{name}.{Environment.ProcessId}.{Guid.NewGuid():N}.tmp");
        try
        {
            File.WriteAllText(temp, content, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
            long started = Environment.TickCount64;
            for (long attempt = 1; ; attempt++)
            {
                cancel.ThrowIfCancellationRequested();
                try
                {
                    // Replacing by rename means a reader sees either the old file or the new one,
                    // never a partial write; a file briefly held open elsewhere makes this fail,
                    // hence the retry.
                    File.Move(temp, path, overwrite: true);
                    return;
                }
                catch (Exception ex) when ((ex is IOException or UnauthorizedAccessException) && Waiting(started))
                {
                    WaitForRetry(attempt, cancel);
                }
            }
        }
        finally
        {
            // A temporary is left only when writing or moving failed, because a successful move
            // removes it by name.
            if (File.Exists(temp))
            {
                File.Delete(temp);
            }
        }
    }

    private void Delete(string name, CancellationToken cancel)
    {
        string path = Path.Combine(this.Folder, name);
        long started = Environment.TickCount64;
        for (long attempt = 1; ; attempt++)
        {
            cancel.ThrowIfCancellationRequested();
            try
            {
                // Deleting an absent file raises no error, so a missing file needs no handling;
                // only a missing folder does.
                File.Delete(path);
                return;
            }
            catch (DirectoryNotFoundException)
            {
                return;
            }
            catch (Exception ex) when ((ex is IOException or UnauthorizedAccessException) && Waiting(started))
            {
                WaitForRetry(attempt, cancel);
            }
        }
    }

    private static void WaitForRetry(long attempt, CancellationToken cancel)
    {
        // The delay grows by 20 ms per attempt up to 200 ms: 20, 40, 60 ... reaching the cap on
        // the tenth attempt.
        int delay = (int)Math.Min(20 * attempt, 200);
        if (cancel.CanBeCanceled)
        {
            // Waiting on the token's handle returns early when cancelled, and the check below then
            // throws.
            cancel.WaitHandle.WaitOne(delay);
        }
        else
        {
            Thread.Sleep(delay);
        }
        cancel.ThrowIfCancellationRequested();
    }

    /// <summary>True while the patience measured from <paramref name="started"/> has not run out.</summary>
    private static bool Waiting(long started) =>
        Environment.TickCount64 - started < Patience.TotalMilliseconds;
}
