namespace PrineVik.Licensing;

/// <summary>
/// The outcome of reading the licence store.
/// </summary>
public sealed record LicenceStatus(
    LicenceState State,
    LicenceSource Source,
    LicenceProblem Problem,
    LicenceDetails? Details,
    string? MovedTo = null)
{
    /// <summary>True only when <see cref="State"/> is <see cref="LicenceState.Valid"/>.</summary>
    public bool IsValid => this.State == LicenceState.Valid;

    /// <summary>The most specific state a cause implies, when there is one.</summary>
    /// <remarks>
    /// <c>CertificateExpired</c> leaves the licence <see cref="LicenceState.Unverified"/>, <c>LicenceSuspended</c> and
    /// <c>LicenceExpired</c> map to their own states, and every other cause is <see cref="LicenceState.Invalid"/>.
    /// </remarks>
    internal static LicenceState StateOf(LicenceProblem problem) => problem switch
    {
        LicenceProblem.None => LicenceState.Valid,
        LicenceProblem.LicenceSuspended => LicenceState.Suspended,
        LicenceProblem.LicenceExpired => LicenceState.Expired,
        LicenceProblem.CertificateExpired => LicenceState.Unverified,
        _ => LicenceState.Invalid,
    };
}
