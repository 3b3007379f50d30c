using PrineVik.Licensing;

namespace PrineVik.App.Shell;

/// <summary>
///     SANDBOX SEAM: licence status assumed for this run, set by automation before
///     a capture of the app's real surfaces. AUTOMATION ONLY. It applies only when
///     the service behind the licence is the sandbox instance, so a capture cannot
///     reach a real licence either way.
/// </summary>
internal sealed class AssumedLicence : IAppLicence
{
    internal const string Variable = "PRINEVIK_SANDBOX_ASSUME_LICENSED";

    /// <summary>
    /// Both conditions must hold: the sandbox instance compared by reference, and the variable
    /// exactly "1"; "true" or "01" do not count.
    /// </summary>
    internal static bool Applies =>
        ReferenceEquals(LicensingInstance.Current, LicensingInstance.Sandbox)
        && Environment.GetEnvironmentVariable(Variable) == "1";

    public bool CiLicenceGiven => false;

    public string ServiceHost => LicensingInstance.Current.Host;

    public bool ClockDiffers => false;

    /// <summary>
    /// Subscriptions are dropped, since the status below never changes.
    /// </summary>
    public event EventHandler? Changed { add { } remove { } }

    public bool UpdateCheckDue => false;

    /// <summary>
    /// Reports never reaching the service, so callers treat this as offline.
    /// </summary>
    public Task<(LicenceStatus Status, bool ReachedService)> CheckNowAsync() =>
        Task.FromResult((Status, false));

    /// <summary>
    /// Every action fails or declines without any network call, leaving the assumed status in
    /// place.
    /// </summary>
    public Task<ActivationResult> ActivateAsync(string key, string? label, bool takeOver,
            TermsApproval approval) =>
        Task.FromResult(new ActivationResult(ActivationOutcome.Unreachable, Status, null, null));

    /// <summary>
    /// Claims success while the status stays valid.
    /// </summary>
    public Task<DeactivationOutcome> DeactivateAsync() =>
        Task.FromResult(DeactivationOutcome.Deactivated);

    public Task<LicenceTerms?> TermsAsync() => Task.FromResult<LicenceTerms?>(null);

    public TermsApproval? Approval => null;

    public Task<TrialResult> StartTrialAsync(string email, TrialDetails details, LicenceTerms terms,
            TermsApproval approval, bool consent) =>
        Task.FromResult(new TrialResult(TrialOutcome.Unreachable, Status, null));

    public Task<ApprovalOutcome> ApproveTermsAsync(TermsApproval approval) =>
        Task.FromResult(ApprovalOutcome.Unreachable);

    public Task<LicenceTerms?> TermsAwaitingApprovalAsync() => Task.FromResult<LicenceTerms?>(null);

    public Task<UpdateCheck> CheckForUpdateAsync() =>
        Task.FromResult(new UpdateCheck(UpdateOutcome.Unreachable, null, null, null));

    public void StartRenewing() { }

    public string SupportHost => LicensingInstance.Current.SupportHost;

    public string? ReportPreview(SupportReport report, string keyShownAs) => null;

    public Task<SupportResult> SendReportAsync(SupportReport report) =>
        Task.FromResult(new SupportResult(SupportOutcome.Unavailable, null));

    /// <summary>
    /// Fixed for the whole run: valid on this machine with no problem and no details.
    /// </summary>
    public LicenceStatus Status { get; } = new(
        LicenceState.Valid, LicenceSource.Machine, LicenceProblem.None, null, null);
}
