using System.IO;
using System.Net.Http;
using System.Reflection;
using PrineVik.Licensing;

namespace PrineVik.App.Shell;

/// <summary>
///     This machine's licence, and the part of the app that keeps it fresh: a small
///     background timer re-validates the last certificate once a day and tells the
///     UI when something changed. Renewal and activation both run on the thread
///     pool — never on the UI thread, and every network call is bounded.
/// </summary>
internal sealed class MachineLicence : IAppLicence, IDisposable
{
    /// <summary>Re-validate when the last certificate is at least this old (SPEC-016 FR-008).</summary>
    private static readonly TimeSpan RenewalAge = TimeSpan.FromDays(1);

    /// <summary>How long background renewal may take before it's abandoned.</summary>
    private static readonly TimeSpan RenewalPatience = TimeSpan.FromSeconds(15);

    /// <summary>How long a user-driven action may take before it's abandoned.</summary>
    private static readonly TimeSpan ActionPatience = TimeSpan.FromSeconds(30);

    /// <summary>How often the background check looks at the certificate's age.</summary>
    private static readonly TimeSpan HowOftenToLook = TimeSpan.FromHours(1);

    /// <summary>
    /// Owns the HTTP client built in ForThisMachine; nothing here disposes it, so it lives as long
    /// as the process.
    /// </summary>
    private readonly LicenceService _service;
    private readonly string _version;
    private readonly string? _commit;
    private readonly string _channel;
    /// <summary>
    /// Swapped whole under Volatile so a thread-pool renewal and a UI read never see a torn or
    /// stale reference.
    /// </summary>
    private LicenceStatus _status;
    /// <summary>
    /// Captured once by StartRenewing; null means no UI context, and renewals then publish inline
    /// on the thread pool.
    /// </summary>
    private SynchronizationContext? _ui;
    private Timer? _timer;
    /// <summary>
    /// Null means never asked or unreadable, which makes UpdateCheckDue true.
    /// </summary>
    private DateTimeOffset? _lastUpdateCheck;

    private MachineLicence(LicenceService service, bool ciLicenceGiven, string version, string? commit, string channel)
    {
        _service = service;
        CiLicenceGiven = ciLicenceGiven;
        _version = version;
        _commit = commit;
        _channel = channel;
        // Every launch reads the machine, so this is BOUNDED (FR-005). A `using`, not
        // a member: the timer must not hold it.
        using CancellationTokenSource patience = new(TimeSpan.FromMilliseconds(200));
        // Shares the 200 ms budget with the next read, so a slow first call leaves less time for
        // the update-check read.
        _status = service.Status(patience.Token);
        try { _lastUpdateCheck = service.ReadLastUpdateCheck(patience.Token); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
        {
            // A file we cannot read is no answer, not a reason to stop working: the
            // question goes unasked this launch.
        }
    }

    /// <summary>This machine's licence.</summary>
    public static MachineLicence ForThisMachine()
    {
        // Either variable counts as given only when non-empty; an empty value is treated as
        // absent.
        bool ci = Environment.GetEnvironmentVariable("PRINEVIK_LICENSE") is { Length: > 0 }
                  || Environment.GetEnvironmentVariable("PRINEVIK_LICENSE_FILE") is { Length: > 0 };
        LicensingInstance active = LicensingInstance.Current;
        LicenceStore store = LicenceStore.ForThisUser();
        TimeProvider clock = TimeProvider.System;
        // No cookies and no redirects: each licensing request goes only to the host it names.
        var handler = new SocketsHttpHandler
        {
            UseCookies = false,
            AllowAutoRedirect = false
        };
        var http = new HttpClient(handler);
        // The lookup hides the two CI variables from the service, returning null for them; every
        // other key reads the real environment.
        var service = new LicenceService(active, store, clock, http, MachineFingerprint.ForCurrentMachine,
            key => key is "PRINEVIK_LICENSE" or "PRINEVIK_LICENSE_FILE"
                ? null
                : Environment.GetEnvironmentVariable(key));
        return new MachineLicence(service, ci, BuildVersion(), BuildCommit(), BuildChannel());
    }

    /// <summary>This build's version, three parts — "0.0.0" when the assembly carries none.</summary>
    internal static string BuildVersion() =>
        typeof(MachineLicence).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    /// <summary>The commit this build came from, or null when the build didn't stamp one.</summary>
    internal static string? BuildCommit() =>
        CommitOf(typeof(MachineLicence).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion);

    /// <summary>The full hash after '+' in an informational version, lower-cased; null for anything else.</summary>
    internal static string? CommitOf(string? informationalVersion)
    {
        // Null input gives -1, so both null and a version without '+' return null below.
        int plus = informationalVersion?.IndexOf('+', StringComparison.Ordinal) ?? -1;
        if (plus < 0) return null;
        // Everything after the first '+' is taken; "1.2.3+abc+def" yields "abc+def", which fails
        // the hex test.
        string commit = informationalVersion!.Substring(plus + 1);
        // Only a 40-character hex string passes; a short hash such as 7 characters returns null
        // rather than a partial commit.
        if (commit.Length != 40 || !commit.All(Uri.IsHexDigit)) return null;
        return commit.ToLowerInvariant();
    }

    /// <summary>The update channel this build came from — "beta" only when the build says so.</summary>
    internal static string BuildChannel() =>
        typeof(MachineLicence).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == "PrineVikUpdateChannel")?.Value == "beta"
            ? "beta"
            : "stable";

    /// <summary>Changed on the UI context whenever the status changes.</summary>
    public event EventHandler? Changed;

    /// <summary>The licence as this machine currently sees it.</summary>
    public LicenceStatus Status => Volatile.Read(ref _status);

    /// <summary>True when <c>PRINEVIK_LICENSE</c>/<c>PRINEVIK_LICENSE_FILE</c> was used (SPEC-016 FR-020).</summary>
    public bool CiLicenceGiven { get; }

    /// <summary>The host of the licensing service this machine talks to.</summary>
    public string ServiceHost => _service.Instance.Host;

    /// <summary>True when this machine's clock has run backwards since a licence here was issued (SPEC-016 FR-024).</summary>
    public bool ClockDiffers => _service.ClockDiffers;

    /// <summary>
    ///     True once a day has passed since the last check — "once a day, only if someone
    ///     is looking" (SPEC-018 FR-004).
    /// </summary>
    public bool UpdateCheckDue =>
        _lastUpdateCheck is not { } last || DateTimeOffset.UtcNow - last >= TimeSpan.FromDays(1);

    /// <summary>Checks against the service right now — the Refresh button's work; the result also arrives by the timer.</summary>
    public async Task<(LicenceStatus Status, bool ReachedService)> CheckNowAsync()
    {
        using CancellationTokenSource patience = new(ActionPatience);
        // Publish runs on the caller's context after the await, so Changed fires there when this
        // is called from the UI.
        LicenceStatus result = await Task.Run(() => _service.CheckNowAsync(patience.Token));
        Publish(result);
        // A null reached-service flag from the service is reported as not reached.
        return (result, _service.LastRenewalReachedService ?? false);
    }

    /// <summary>Activates <paramref name="key"/> on this machine; publishes a fresh snapshot on success.</summary>
    public async Task<ActivationResult> ActivateAsync(string key, string? label, bool takeOver, TermsApproval approval)
    {
        using CancellationTokenSource patience = new(ActionPatience);
        ActivationResult result = await Task.Run(() => _service.ActivateAsync(key, label, takeOver, approval, patience.Token));
        Publish(result.Status);
        return result;
    }

    /// <summary>Releases this machine's activation — the Deactivate button's work (SPEC-021).</summary>
    public async Task<DeactivationOutcome> DeactivateAsync()
    {
        // Both together: ONE wall-clock budget for release AND re-read.
        using CancellationTokenSource patience = new(ActionPatience);
        (DeactivationOutcome outcome, LicenceStatus status) = await Task.Run(async () =>
        {
            // ConfigureAwait(false) keeps the re-read on the thread pool; the re-read shares the
            // one 30 s budget, so a slow release shortens it.
            DeactivationOutcome outcome = await _service.DeactivateAsync(patience.Token).ConfigureAwait(false);
            // Status is read again after release so the published snapshot shows the machine as it
            // now is, whatever the outcome.
            return (outcome, _service.Status(patience.Token));
        });
        Publish(status);
        return outcome;
    }

    /// <summary>The current licence terms, for showing on asking (SPEC-021 FR-012).</summary>
    public async Task<LicenceTerms?> TermsAsync()
    {
        using CancellationTokenSource patience = new(RenewalPatience);
        // Uses the 15 s renewal budget, not the 30 s action one.
        return await Task.Run(() => _service.TermsAsync(patience.Token));
    }

    /// <summary>The licence terms THIS app was built under — the approval's other half.</summary>
    public TermsApproval? Approval => _service.Approval();

    /// <summary>Asks for a trial here — the form's work, on the thread pool and bounded.</summary>
    public async Task<TrialResult> StartTrialAsync(
        string email, TrialDetails details, LicenceTerms terms, TermsApproval approval, bool consent)
    {
        // A trial gets the activation budget twice.
        using CancellationTokenSource patience = new(ActionPatience * 2);
        // 60 s in all: twice ActionPatience.
        TrialResult result = await Task.Run(
            () => _service.StartTrialAsync(email, details, terms, approval, consent, _version, patience.Token));
        Publish(result.Status);
        return result;
    }

    /// <summary>Approves terms in advance — Settings' button, on the thread pool and bounded.</summary>
    public async Task<ApprovalOutcome> ApproveTermsAsync(TermsApproval approval)
    {
        using CancellationTokenSource patience = new(ActionPatience);
        return await Task.Run(() => _service.ApproveTermsAsync(approval, patience.Token));
    }

    /// <summary>Terms needing approval, for the button's label; never fails.</summary>
    public async Task<LicenceTerms?> TermsAwaitingApprovalAsync()
    {
        using CancellationTokenSource patience = new(RenewalPatience);
        return await Task.Run(() => _service.TermsAwaitingApprovalAsync(patience.Token));
    }

    /// <summary>The newest build — the window's once-a-day check, on the thread pool and bounded.</summary>
    public async Task<UpdateCheck> CheckForUpdateAsync()
    {
        // The RENEWAL budget, not the action's: this is the window's once-a-day question.
        using CancellationTokenSource patience = new(RenewalPatience);
        // If this throws or is cancelled, the timestamp below is not set and the check stays due.
        UpdateCheck result = await Task.Run(
            () => _service.CheckForUpdateAsync(_version, _commit, _channel, patience.Token));
        // "Once a day, only if someone is looking" (SPEC-018 FR-004): asked, so the day starts over.
        _lastUpdateCheck = DateTimeOffset.UtcNow;
        return result;
    }

    /// <summary>The host the support exchange posts to, for the consent panel (SPEC-018).</summary>
    public string SupportHost => _service.Instance.SupportHost;

    /// <summary>What the panel shows before confirmation: the report as a reader reads it.</summary>
    public string? ReportPreview(SupportReport report, string keyShownAs) =>
        _service.ReportPreview(report, keyShownAs);

    /// <summary>Sends an approved report — the dialog's button, on the thread pool and bounded.</summary>
    public async Task<SupportResult> SendReportAsync(SupportReport report)
    {
        using CancellationTokenSource patience = new(ActionPatience);
        return await Task.Run(() => _service.SendReportAsync(report, patience.Token));
    }

    /// <summary>
    ///     Starts periodic re-validation: the moment this is called (right after launch)
    ///     and then every <see cref="HowOftenToLook"/>. No-op when already started.
    /// </summary>
    public void StartRenewing()
    {
        // Guards a second call; StartRenewing is expected on one thread, since the check and
        // assignment are not atomic.
        if (_timer is not null) return;
        // Must be read on the calling thread, so StartRenewing belongs on the UI thread to get
        // events there.
        _ui = SynchronizationContext.Current;
        // Fire-and-forget: an exception from this task is not observed here.
        _ = RenewInBackgroundAsync(force: true);
        // First tick after one hour; the forced renewal above covers the launch itself.
        _timer = new Timer(_ =>
        {
            _ = RenewInBackgroundAsync(force: false);
        }, null, HowOftenToLook, HowOftenToLook);
    }

    /// <summary>
    ///     One background renewal. `force` is the first one after launch: it checks with
    ///     the service right away; later ones renew only when the certificate is due.
    /// </summary>
    private async Task RenewInBackgroundAsync(bool force)
    {
        using CancellationTokenSource patience = new(RenewalPatience);
        // Each run gets its own 15 s budget; ticks do not wait for each other, so runs can overlap
        // if one is slow.
        LicenceStatus fresh = await Task.Run(() => force
            ? _service.CheckNowAsync(patience.Token)
            : _service.RenewIfDueAsync(RenewalAge, patience.Token)).ConfigureAwait(false);
        // Back on the UI context before anything observable happens. No captured
        // context — the headless path — runs inline, where only the status is ever read.
        SynchronizationContext? ui = _ui;
        // Posting defers Publish, so two overlapping renewals are published in completion order,
        // last wins.
        if (ui is not null) ui.Post(_ => Publish(fresh), null);
        else Publish(fresh);
    }

    /// <summary>Stores `status` and tells subscribers when what the UI shows might have changed.</summary>
    private void Publish(LicenceStatus status)
    {
        // Read and write are separate steps, not one exchange; concurrent publishes may each
        // compare against the same previous value.
        LicenceStatus previous = Volatile.Read(ref _status);
        Volatile.Write(ref _status, status);
        // No change → no event: the timer fires every hour and almost always finds
        // nothing to say.
        if (previous.State == status.State && previous.MovedTo == status.MovedTo
            && previous.Details?.Issued == status.Details?.Issued) return;
        // Raised on whatever thread Publish runs on; on the UI context only when the caller or the
        // posted renewal put it there.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Stops the timer. In practice the app exits with it running.</summary>
    public void Dispose() => _timer?.Dispose();
}
