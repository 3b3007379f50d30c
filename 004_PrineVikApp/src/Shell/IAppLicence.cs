using System.Threading.Tasks;
using PrineVik.Licensing;

namespace PrineVik.App.Shell;

/// <summary>
/// The licence operations the application uses: status, activation, trial, terms approval, update checks,
/// renewal and problem reports.
/// </summary>
internal interface IAppLicence
{
    /// <summary>
    /// Listen to Changed to learn when Status and the related flags may have moved.
    /// </summary>
    LicenceStatus Status { get; }
    /// <summary>
    /// Whether a CI licence was given, as reported by the implementation.
    /// </summary>
    bool CiLicenceGiven { get; }
    string ServiceHost { get; }
    /// <summary>
    /// Whether the local clock differs, as reported by the implementation.
    /// </summary>
    bool ClockDiffers { get; }
    event System.EventHandler Changed;

    /// <summary>Re-checks the licence, reporting whether the check reached the service.</summary>
    Task<(LicenceStatus Status, bool ReachedService)> CheckNowAsync();

    /// <summary>Activates a key, optionally taking over an existing activation.</summary>
    Task<ActivationResult> ActivateAsync(string key, string? label, bool takeOver, TermsApproval approval);

    /// <summary>Releases the licence's activation.</summary>
    Task<DeactivationOutcome> DeactivateAsync();

    /// <summary>The licence terms to be agreed to.</summary>
    Task<LicenceTerms?> TermsAsync();

    /// <summary>The last terms approval given.</summary>
    TermsApproval? Approval { get; }

    /// <summary>
    /// Starting a trial needs the terms being agreed to, the approval given for them, and the
    /// consent flag, all passed together with the email and details.
    /// </summary>
    Task<TrialResult> StartTrialAsync(string email, TrialDetails details, LicenceTerms terms,
        TermsApproval approval, bool consent);

    /// <summary>Agrees to terms awaiting approval.</summary>
    Task<ApprovalOutcome> ApproveTermsAsync(TermsApproval approval);

    /// <summary>The terms awaiting approval; null when none are awaiting.</summary>
    Task<LicenceTerms?> TermsAwaitingApprovalAsync();

    /// <summary>Whether an update check is due.</summary>
    bool UpdateCheckDue { get; }

    /// <summary>Runs the update check now.</summary>
    Task<UpdateCheck> CheckForUpdateAsync();

    /// <summary>Starts renewing the licence.</summary>
    void StartRenewing();

    /// <summary>The host problem reports are sent to.</summary>
    string SupportHost { get; }

    /// <summary>A preview of the report to be sent, with the key shown as given.</summary>
    string? ReportPreview(SupportReport report, string keyShownAs);

    /// <summary>Sends a problem report.</summary>
    Task<SupportResult> SendReportAsync(SupportReport report);
}
