namespace PrineVik.Licensing;

/// <summary>What <see cref="CertificateVerifier"/> concluded about one certificate.</summary>
/// <param name="Problem">Why it is refused; <see cref="LicenceProblem.None"/> when it is not.</param>
/// <param name="Details">What the certificate grants, once its signature held; null before that.</param>
public sealed record CertificateCheck(LicenceProblem Problem, LicenceDetails? Details = null)
{
    public bool IsValid => Problem == LicenceProblem.None;
}
