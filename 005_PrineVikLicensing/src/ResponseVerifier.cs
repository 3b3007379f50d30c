using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace PrineVik.Licensing;

/// <summary>One reply as received, with the request it answers.</summary>
/// <param name="Method">The request's method, such as <c>POST</c>.</param>
/// <param name="PathAndQuery">The request's path and query, as sent.</param>
/// <param name="Header">The reply's header of that name, or null when it has none.</param>
/// <param name="Body">The whole body, exactly as read.</param>
internal sealed record ReceivedResponse(string Method, string PathAndQuery, Func<string, string?> Header, byte[] Body);

/// <summary>Tests whether a Keygen reply was signed by this instance's key, for this request.</summary>
/// <remarks>
/// <para>
/// A signed reply carries <c>Date</c>, <c>Digest: sha-256=…</c> (base64 of the SHA-256 of the
/// body) and <c>Keygen-Signature: keyid="…", algorithm="ecdsa-p256", signature="…",
/// headers="(request-target) host date digest"</c>. The signature is ECDSA P-256 with SHA-256,
/// base64 of a DER sequence, over the UTF-8 bytes of the lines
/// </para>
/// <code>
/// (request-target): post /v1/accounts/…/licenses/actions/validate-key
/// host: api.…
/// date: Wed, 09 Jun 2021 16:08:15 GMT
/// digest: sha-256=…
/// </code>
/// <para>joined by <c>\n</c>.</para>
/// </remarks>
internal sealed partial class ResponseVerifier
{
    private const string Algorithm = "ecdsa-p256";

    private readonly LicensingInstance _instance;
    private readonly TimeProvider _clock;
    // Replies are signed as certificates are, with the same key.
    private readonly CertificateVerifier _signatures;

    public ResponseVerifier(LicensingInstance instance, TimeProvider clock)
    {
        _signatures = new CertificateVerifier(instance, clock);
        _instance = instance;
        _clock = clock;
    }

    /// <summary><see cref="ResponseProblem.None"/> when the reply is signed by this instance's key and is current; otherwise why not.</summary>
    public ResponseProblem Verify(ReceivedResponse response)
    {
        ArgumentNullException.ThrowIfNull(response);

        if (response.Header("Keygen-Signature") is not { } header
            || response.Header("Date") is not { } date)
            return ResponseProblem.Unsigned;

        var parameters = Parameters().Matches(header)
            .GroupBy(m => m.Groups["name"].Value, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().Groups["value"].Value, StringComparer.OrdinalIgnoreCase);
        if (!parameters.TryGetValue("signature", out var signature)) return ResponseProblem.Unsigned;
        if (!parameters.TryGetValue("algorithm", out var algorithm) || !string.Equals(algorithm, Algorithm, StringComparison.Ordinal))
            return ResponseProblem.UnexpectedAlgorithm;
        if (!parameters.TryGetValue("keyid", out var keyId) || !string.Equals(keyId, _instance.AccountId, StringComparison.Ordinal))
            return ResponseProblem.OtherAccount;

        // The digest is checked against the bytes that will be parsed, then signed as it was sent.
        var digest = "sha-256=" + Convert.ToBase64String(SHA256.HashData(response.Body));
        if (!string.Equals(response.Header("Digest"), digest, StringComparison.Ordinal)) return ResponseProblem.DigestMismatch;

        var signed = $"(request-target): {response.Method.ToLowerInvariant()} {response.PathAndQuery}\n" +
                     $"host: {_instance.ApiBase.Authority}\n" +
                     $"date: {date}\n" +
                     $"digest: {digest}";
        if (!_signatures.SignatureVerifies(signed, signature)) return ResponseProblem.BadSignature;

        // Only a signed date is compared with this machine's clock.
        if (!DateTimeOffset.TryParseExact(date, "r", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var sent)
            || (_clock.GetUtcNow() - sent).Duration() > CertificateVerifier.ClockTolerance)
            return ResponseProblem.Stale;

        return ResponseProblem.None;
    }

    /// <summary>The <c>name="value"</c> pairs of a signature header.</summary>
    [GeneratedRegex("(?<name>[A-Za-z]+)=\"(?<value>[^\"]*)\"")]
    private static partial Regex Parameters();
}
