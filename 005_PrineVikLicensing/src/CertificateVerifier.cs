using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PrineVik.Licensing;

/// <summary>Tests whether a certificate Keygen returns is genuine and meant for this instance.</summary>
/// <remarks>
/// <para>
/// A certificate is a base64 envelope holding an encoded payload, a <c>signature</c> and an
/// algorithm. The signature is ECDSA over the UTF-8 bytes of the prefix (<c>machine/</c> or
/// <c>license/</c>) followed by the encoded payload as text.
/// </para>
/// <para>
/// Once the signature holds, the payload's «data», «included» and «meta» are read, and the
/// certificate is refused when:
/// </para>
/// <list type="bullet">
///   <item><description>the account or the product is not the one this instance was built for;</description></item>
///   <item><description>it was issued after this computer's «now», beyond <see cref="ClockTolerance"/>;</description></item>
///   <item><description>for a machine file, it names another machine's «fingerprint»;</description></item>
///   <item><description>the licence is suspended, banned or expired, or the certificate is past its validity.</description></item>
/// </list>
/// </remarks>
public sealed partial class CertificateVerifier
{
    /// <summary>The only algorithm pair issued certificates are signed under.</summary>
    internal const string Algorithm = "base64+ecdsa-p256";

    /// <summary>Clock drift beyond which a certificate is refused for being dated after this machine's «now».</summary>
    internal static readonly TimeSpan ClockTolerance = TimeSpan.FromMinutes(5);

    /// <summary>How long a machine file is taken to stay good after it was issued.</summary>
    internal static readonly TimeSpan MachineFileLifetime = TimeSpan.FromDays(7);

    private readonly LicensingInstance _instance;
    private readonly TimeProvider _clock;

    public CertificateVerifier(LicensingInstance instance, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(instance);
        ArgumentNullException.ThrowIfNull(clock);
        _instance = instance;
        _clock = clock;
    }

    /// <summary>Checks an activated machine's certificate. <paramref name="fingerprint"/> is this computer's, freshly read by <see cref="MachineFingerprint.ForCurrentMachine"/>.</summary>
    public CertificateCheck VerifyMachineFile(string certificate, string fingerprint)
    {
        ArgumentNullException.ThrowIfNull(certificate);
        ArgumentException.ThrowIfNullOrEmpty(fingerprint);
        return Verify(certificate, prefix: "machine/", fingerprint);
    }

    /// <summary>Checks a floating licence's certificate, which names no machine and is signed over under <c>license/</c>.</summary>
    public CertificateCheck VerifyLicenceFile(string certificate)
    {
        ArgumentNullException.ThrowIfNull(certificate);
        return Verify(certificate, prefix: "license/", null);
    }

    private CertificateCheck Verify(string certificate, string prefix, string? fingerprint)
    {
        // Unwrap gives null for bad base64, non-JSON, a non-object root or a missing or non-string
        // enc, sig or alg, so every such certificate is simply Malformed.
        if (Unwrap(certificate) is not { } envelope) return new(LicenceProblem.Malformed);
        // The algorithm name must match exactly, by ordinal comparison, before any key is used, so
        // a certificate claiming another scheme never reaches verification.
        if (!string.Equals(envelope.Algorithm, Algorithm, StringComparison.Ordinal)) return new(LicenceProblem.UnexpectedAlgorithm);

        // Verify the signature before reading the payload it covers.
        if (!SignatureVerifies(prefix + envelope.Encoded, envelope.Signature)) return new(LicenceProblem.BadSignature);

        Payload? payload;
        try
        {
            // A fingerprint is passed only for machine files, so its presence decides whether data
            // must be a machine with an included licence or a licence itself.
            payload = Read(envelope.Encoded, machineFile: fingerprint is not null);
        }
        catch (Exception ex) when (ex is JsonException or FormatException or KeyNotFoundException or InvalidOperationException)
        {
            // A signed payload that cannot be read is treated as malformed.
            payload = null;
        }

        // Read also returns null when the type, relationships, key or id it needs are missing, so
        // structural gaps land here as Malformed.
        if (payload is null) return new(LicenceProblem.Malformed);
        var now = _clock.GetUtcNow();
        // fingerprint_ is what the certificate names; fingerprint is what the caller read from
        // this computer.
        var (account, product, fingerprint_, details) = payload;
        // Every refusal after this point still carries the decoded details, so a caller can show
        // whose licence was refused and why.
        CertificateCheck Refuse(LicenceProblem problem) => new(problem, details);

        if (!string.Equals(account, _instance.AccountId, StringComparison.Ordinal)) return Refuse(LicenceProblem.OtherAccount);
        if (!string.Equals(product, _instance.ProductId, StringComparison.Ordinal)) return Refuse(LicenceProblem.OtherProduct);
        // With a five-minute tolerance and now at 12:00, an issue time of 12:04 passes and 12:06
        // is refused.
        if (details.Issued > now + ClockTolerance) return Refuse(LicenceProblem.IssuedInFuture);
        if (fingerprint is not null && !string.Equals(fingerprint_, fingerprint, StringComparison.Ordinal)) return Refuse(LicenceProblem.OtherMachine);
        // Suspension is tested before expiry, so a licence that is both suspended and expired
        // reports LicenceSuspended.
        if (details.Suspended || details.Status is "SUSPENDED" or "BANNED") return Refuse(LicenceProblem.LicenceSuspended);
        // A missing expiry is null, and a lifted comparison with null is false, so a licence
        // without an expiry never fails this test; the same holds for ValidUntil below.
        if (details.Status is "EXPIRED" || details.Expiry <= now) return Refuse(LicenceProblem.LicenceExpired);
        if (details.ValidUntil <= now) return Refuse(LicenceProblem.CertificateExpired);

        return new(LicenceProblem.None, details);
    }

    /// <remarks>
    /// ECDSA P-256 with SHA-256 over the UTF-8 bytes of <paramref name="signed"/>; the signature is
    /// base64 of a DER sequence.
    /// </remarks>
    internal bool SignatureVerifies(string signed, string signature)
    {
        byte[] raw;
        try { raw = Convert.FromBase64String(signature); }
        catch (FormatException) { return false; }

        // A fresh verification key is made for each call and disposed when the call returns.
        using var key = _instance.CreateVerificationKey();
        return key.VerifyData(Encoding.UTF8.GetBytes(signed), raw, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
    }

    private static Envelope? Unwrap(string certificate)
    {
        // Strip the armour and any line wrapping before decoding, whatever the line length.
        var text = Armour().Replace(certificate, string.Empty);
        // Whitespace is removed after the armour, so base64 split across lines of any length
        // decodes as one string.
        var encoded = string.Concat(text.Where(c => !char.IsWhiteSpace(c)));

        try
        {
            using var envelope = JsonDocument.Parse(Convert.FromBase64String(encoded));
            var root = envelope.RootElement;
            return root.ValueKind is JsonValueKind.Object
                && root.TryGetProperty("enc", out var e) && e.ValueKind is JsonValueKind.String
                && root.TryGetProperty("sig", out var s) && s.ValueKind is JsonValueKind.String
                && root.TryGetProperty("alg", out var a) && a.ValueKind is JsonValueKind.String
                ? new(e.GetString()!, s.GetString()!, a.GetString()!)
                : null;
        }
        catch (Exception ex) when (ex is FormatException or JsonException) { return null; }
    }

    private static Payload? Read(string encoded, bool machineFile)
    {
        using var document = JsonDocument.Parse(Convert.FromBase64String(encoded));
        var root = document.RootElement;
        var data = root.GetProperty("data");
        var meta = root.GetProperty("meta");
        var included = root.TryGetProperty("included", out var array) && array.ValueKind is JsonValueKind.Array
            ? array.EnumerateArray().ToList()
            : [];

        string? machineId = null, machineName = null, fingerprint = null;
        JsonElement subject;
        if (machineFile)
        {
            if (Text(data, "type") != "machines") return null;
            if (RelatedId(data, "license") is not { } licence) return null;
            // The machine's licence must appear in included with the same id; a machine file
            // without it is refused, not trusted on the machine alone.
            var index = included.FindIndex(e => Text(e, "type") == "licenses" && Text(e, "id") == licence);
            if (index < 0) return null;
            subject = included[index];
            machineId = Text(data, "id");
            var attributes = data.GetProperty("attributes");
            // An empty machine name is treated the same as no name.
            machineName = Text(attributes, "name") is { Length: > 0 } name ? name : null;
            fingerprint = Text(attributes, "fingerprint");
        }
        else
        {
            if (Text(data, "type") != "licenses") return null;
            subject = data;
        }

        if (RelatedId(data, "account") is not { } account || RelatedId(data, "product") is not { } product) return null;
        // For a machine file, the licence must name the same account and product as the machine;
        // for a licence file subject is data, so this always agrees.
        if (RelatedId(subject, "account") != account || RelatedId(subject, "product") != product) return null;

        var attrs = subject.GetProperty("attributes");
        // A licence without a key or an id is unreadable and is refused as malformed.
        if (Text(attrs, "key") is not { } key || Text(subject, "id") is not { } id) return null;

        // Codes compare by ordinal, so case matters, and a code listed twice counts once.
        var entitlements = new HashSet<string>(StringComparer.Ordinal);
        foreach (var element in included)
        {
            if (Text(element, "type") != "entitlements") continue;
            if (element.TryGetProperty("attributes", out var entitlement) && Text(entitlement, "code") is { } code) entitlements.Add(code);
        }

        var details = new LicenceDetails(
            licenceId: id,
            key: key,
            holder: Text(attrs, "name") ?? string.Empty,
            kind: KindOf(entitlements),
            betaChannel: entitlements.Contains("BETA"),
            expiry: Time(attrs, "expiry"),
            suspended: attrs.TryGetProperty("suspended", out var s) && s.ValueKind is JsonValueKind.True,
            status: Text(attrs, "status") ?? string.Empty,
            machineId: machineId,
            machineName,
            issued: Time(meta, "issued") ?? throw new FormatException("A certificate names no issue date."),
            validUntil: ValidUntil(meta, machineFile),
            contact: Contact(attrs));

        return new(account, product, fingerprint, details);
    }

    /// <summary>
    /// When this certificate stops being worth its signature: for a machine file a week after it
    /// was issued, or at the certificate's own <c>expiry</c> if that comes sooner.
    /// </summary>
    private static DateTimeOffset? ValidUntil(JsonElement meta, bool machineFile)
    {
        var expiry = Time(meta, "expiry");
        if (!machineFile) return expiry;

        // Issued on day 0 at 10:00, the file is good until day 7 at 10:00; a certificate expiry on
        // day 3 would win because it comes sooner.
        var cachedFor = (Time(meta, "issued") ?? DateTimeOffset.MinValue) + MachineFileLifetime;
        return expiry is { } until && until < cachedFor ? until : cachedFor;
    }

    /// <summary>
    /// The contact email held in the licence's <c>metadata</c>, or <c>null</c> when it names none
    /// or none that is valid.
    /// </summary>
    private static string? Contact(JsonElement attributes)
        => attributes.TryGetProperty("metadata", out var metadata)
           && Text(metadata, "contact") is { Length: > 0 and <= 254 } contact
           && TrialEmail.IsValid(contact)
            ? contact.Trim()
            : null;

    /// <summary>The licence family named by the entitlement codes, in order of precedence.</summary>
    private static LicenceKind KindOf(HashSet<string> codes)
        => codes.Contains("KIND_SUBSCRIPTION") ? LicenceKind.Subscription
            : codes.Contains("KIND_TRIAL") ? LicenceKind.Trial
            : codes.Contains("KIND_CI") ? LicenceKind.Ci
            : codes.Contains("KIND_INTERNAL") ? LicenceKind.Internal
            : codes.Contains("KIND_BETA") ? LicenceKind.Beta
            : LicenceKind.Unknown;

    /// <summary>The armour lines a certificate may be wrapped in.</summary>
    [GeneratedRegex("-----(BEGIN|END) [A-Z ]+-----")]
    private static partial Regex Armour();

    private sealed record Envelope(string Encoded, string Signature, string Algorithm);

    private sealed record Payload(string Account, string Product, string? Fingerprint, LicenceDetails Details);

    /// <remarks>Never throws: a field that is missing or the wrong type is the same as the certificate naming nothing.</remarks>
    private static string? Text(JsonElement element, string name)
        => element.ValueKind is JsonValueKind.Object
           && element.TryGetProperty(name, out var value)
           && value.ValueKind is JsonValueKind.String
            ? value.GetString()
            : null;

    private static string? RelatedId(JsonElement element, string relationship)
        => element.TryGetProperty("relationships", out var links)
           && links.TryGetProperty(relationship, out var link)
           && link.TryGetProperty("data", out var data)
            ? Text(data, "id")
            : null;

    /// <summary>
    /// Text that is not a recognisable date throws FormatException, which Verify catches and
    /// reports as Malformed.
    /// </summary>
    private static DateTimeOffset? Time(JsonElement element, string name)
        => Text(element, name) is { } text
            // A date without an offset is taken as UTC.
            ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal)
            : null;
}
