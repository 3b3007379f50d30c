using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
namespace PrineVik.Licensing {

    /// <summary>One clause of the published terms: its number and title.</summary>
    public sealed record TermsClause(string Number, string Title)
    {
    }

    /// <summary>
    ///   What a person agreed on screen: which terms version, and when.
    /// </summary>
    public sealed record TermsApproval(string TermsVersion, DateTimeOffset AcceptedAt, DateTimeOffset ApprovedAt)
    {
    }

    /// <summary>
    ///   The outcome of a trial request, for the program to word, with the licence status and any<br />
    ///   detail the service gave.
    /// </summary>
    public sealed record TrialResult(TrialOutcome Outcome, LicenceStatus Status, string? Detail = null)
    {
    }

    /// <summary>
    ///   Where to take a person to buy, and the address mail from the program goes to.
    /// </summary>
    public static class Shop
    {
        /// <summary>The address mail from the program goes to.</summary>
        public const string InfoAddress = "info@prinevik.com";

        /// <summary>Where to send someone to buy and renew.</summary>
        public static Uri BuyPage { get; } = new Uri("https://prinevik.com/buy");
    }

    /// <summary>
    ///   The trial's HTTP calls to the licensing service: fetching the published terms, requesting<br />
    ///   a trial and recording an acceptance.
    /// </summary>
    internal sealed partial class TrialClient
    {
        private readonly LicensingInstance _instance;    private readonly HttpMessageInvoker _http;    private const int MaxAnswer = 65536;
        public TrialClient(LicensingInstance instance, HttpMessageInvoker http)
        {
            _instance = instance;
            _http = http;
        }        private Uri Address(string path) =>
            new Uri("https://" + _instance.Host + "/" + path);

        /// <summary>
        ///   The published terms, or <c>null</c> when none could be obtained.
        /// </summary>
        public async Task<LicenceTerms?> TermsAsync(CancellationToken cancel)
        {
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Address("terms"));
            (int code, JsonDocument? body) = await SendAsync
                (request, cancel).ConfigureAwait(false);
            // Disposing a null document here is allowed. Any status other than 200, or an empty
            // body, yields null rather than terms.
            using (body)
                return code == 200 && body != null ? ReadTerms(body.RootElement) : null;
        }

        /// <summary>
        ///   Request a trial for <paramref name="email" /> with the given details. Returns the issued<br />
        ///   key when the service created the trial, the service's refusal code on a client error, or<br />
        ///   neither when no usable answer came back.
        /// </summary>
        public async Task<(string? Key, string? Code)> StartAsync(string email, TrialDetails details,
                                                       string fingerprint, LicenceTerms terms,
                                                       TermsApproval approval, bool consent,
                                                       string? productVersion, CancellationToken cancel)
        {
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Address("trial"));
            using System.IO.MemoryStream buffer = new System.IO.MemoryStream();
            using System.Text.Json.Utf8JsonWriter w = new System.Text.Json.Utf8JsonWriter(buffer);            w.WriteStartObject();
            w.WriteString("email", email);
            w.WriteString("firstName", details.FirstName);
            w.WriteString("lastName", details.LastName);
            w.WriteString("company", details.Company);
            w.WriteString("country", details.Country);
            w.WriteString("fingerprint", fingerprint);
            w.WriteString("termsVersion", terms.TermsVersion);
            w.WriteString("acceptedAt", Moment(approval.AcceptedAt));
            w.WriteString("approvedAt", Moment(approval.ApprovedAt));
            // Consent is sent as given, so a refusal still reaches the service as false.
            w.WriteBoolean("consent", consent);
            w.WriteString("consentTextVersion", terms.ConsentTextVersion);
            // A null product version is written as a JSON null rather than left out.
            w.WriteString("productVersion", productVersion);
            w.WriteEndObject();
            // The writer must be flushed before ToArray, or the buffer may still be empty and an
            // empty body would be sent.
            w.Flush();
            request.Content = new ByteArrayContent(buffer.ToArray());
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");            (int code, JsonDocument? body) = await SendAsync
                (request, cancel).ConfigureAwait(false);
            using (body)
            {
                // A missing or non-object body gives neither value whatever the status, so a 201
                // without a JSON object never yields a key.
                if (body == null || body.RootElement.ValueKind != JsonValueKind.Object)
                    return (null, null);
                if (code == 201)
                {
                    string? key = ServiceJson.Text(body.RootElement, "key");
                    // The key is kept only when it is 1 to 256 characters. An empty or longer key
                    // counts as no usable answer, just as if none came back.
                    return key is { Length: > 0 and <= 256 } ? (key, null) : (null, null);
                }
                if (code is >= 400 and < 500)
                {
                    string? reason = ServiceJson.Text(body.RootElement, "code");
                    // A refusal code outside 1 to 64 characters is dropped. The caller then sees
                    // neither a key nor a code, the same as an unreachable service.
                    return reason is { Length: > 0 and <= 64 } ? (null, reason) : (null, null);
                }
            }
            // Any status other than 201 or 4xx, including 200, also gives neither value.
            return (null, null);
        }

        /// <summary>
        ///   Record that the holder of <paramref name="key" /> agreed to the terms version in<br />
        ///   <paramref name="approval" />.
        /// </summary>
        public async Task<ApprovalOutcome> RecordAcceptanceAsync(string key, string fingerprint,
                                                      TermsApproval approval, CancellationToken cancel)
        {
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Address("terms/acceptance"));
            using System.IO.MemoryStream buffer = new System.IO.MemoryStream();
            using System.Text.Json.Utf8JsonWriter w = new System.Text.Json.Utf8JsonWriter(buffer);            w.WriteStartObject();
            w.WriteString("key", key);
            w.WriteString("fingerprint", fingerprint);
            w.WriteString("termsVersion", approval.TermsVersion);
            w.WriteString("acceptedAt", Moment(approval.AcceptedAt));
            w.WriteString("approvedAt", Moment(approval.ApprovedAt));
            w.WriteEndObject();
            w.Flush();
            request.Content = new ByteArrayContent(buffer.ToArray());
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");            (int code, JsonDocument? body) = await SendAsync
                (request, cancel).ConfigureAwait(false);
            using (body)
            {
                if (code == 204)
                    return ApprovalOutcome.Recorded;
                // The body's shape is checked before the code is read, so a 400 or 403 with a
                // non-object or missing body falls through to Unreachable.
                if (code == 400 && (body is { RootElement.ValueKind: JsonValueKind.Object } &&
                        ServiceJson.Text(body.RootElement, "code") == "TERMS_OUTDATED"))
                    return ApprovalOutcome.TermsOutdated;
                if (code == 403 && (body is { RootElement.ValueKind: JsonValueKind.Object } &&
                        ServiceJson.Text(body.RootElement, "code") == "NOT_ACTIVATED"))
                    return ApprovalOutcome.NotActivated;
                // Every other status or code lands here, so Unreachable also covers definite
                // answers this method does not name.
                return ApprovalOutcome.Unreachable;
            }
        }        /// <summary>Whole-second UTC time.</summary>
        /// <summary>
        /// Formats in UTC with the fraction of a second dropped, so 14:30:15.789 at +02:00 is sent
        /// as "…T12:30:15Z". The invariant culture keeps the digits and separators the same on
        /// every machine locale.
        /// </summary>
        private static string Moment(DateTimeOffset moment) =>
            moment.UtcDateTime.ToString(@"yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        /// <summary>
        ///   The terms document the service returned, validated: every field present, text free of<br />
        ///   control characters, every link an absolute <c>https</c> address on the product's domain<br />
        ///   with no userinfo, and every version in the expected shape. <c>null</c> means nothing usable.
        /// </summary>
        internal static LicenceTerms? ReadTerms(JsonElement root)
        {
            // Every check below returns null at the first failure, so a caller gets either a fully
            // checked document or nothing, never part of one.
            if (root.ValueKind != JsonValueKind.Object)
                return null;
            string? version = Version(ServiceJson.Text(root, "termsVersion"));
            if (version is null) return null;
            // Both links go through Page. A host must be prinevik.com itself or end in
            // ".prinevik.com", so a host like "xprinevik.com" is refused.
            Uri? terms = Page(ServiceJson.Text(root, "termsUrl"));
            if (terms is null) return null;
            Uri? policy = Page(ServiceJson.Text(root, "privacyUrl"));
            if (policy is null) return null;
            // Plain also rejects whitespace-only text. A value of three spaces counts as missing.
            string? approval = Plain(ServiceJson.Text(root, "approvalText"), 600);
            if (approval is null) return null;
            // There must be between 1 and 30 clauses. An empty list or one over the limit rejects
            // the whole document.
            if (!root.TryGetProperty("clauses", out JsonElement numbers) || numbers.ValueKind != JsonValueKind.Array
                || numbers.GetArrayLength() is < 1 or > 30)
                return null;
            if (!root.TryGetProperty("trialDetails", out JsonElement details) || details.ValueKind != JsonValueKind.Object)
                return null;
            string? consentText = Version(ServiceJson.Text(details, "consentTextVersion"));
            if (consentText is null) return null;
            string? wording = Plain(ServiceJson.Text(details, "consentText"), 600);
            if (wording is null) return null;
            string? notice = Plain(ServiceJson.Text(details, "noticeText"), 600);
            if (notice is null) return null;
            // There must be between 1 and 300 countries.
            if (!details.TryGetProperty("countries", out JsonElement answers) || answers.ValueKind != JsonValueKind.Array
                || answers.GetArrayLength() is < 1 or > 300)
                return null;
            List<TrialCountry> catalogue = new List<TrialCountry>();
            foreach (JsonElement entry in answers.EnumerateArray())
            {
                string? code;
                string? name;
                // A country code must be exactly two ASCII upper-case letters, such as "DE". Lower
                // case or three letters reject the document.
                if (entry.ValueKind != JsonValueKind.Object
                    || (code = ServiceJson.Text(entry, "code")) is not { Length: 2 } || !code.All(char.IsAsciiLetterUpper)
                    || (name = Plain(ServiceJson.Text(entry, "name"), 100)) is null
                    || catalogue.Any(c => c.Code == code))
                    return null;
                catalogue.Add(new TrialCountry(code, name));
            }
            List<TermsClause> clauses = new List<TermsClause>();
            foreach (JsonElement element in numbers.EnumerateArray())
            {
                string? number;
                string? title;
                // Every clause needs a number of up to 40 characters and a title of up to 200,
                // with no control characters. One bad clause rejects the document.
                if (element.ValueKind != JsonValueKind.Object
                    || (number = Plain(ServiceJson.Text(element, "number"), 40)) is null
                    || (title = Plain(ServiceJson.Text(element, "title"), 200)) is null)
                    return null;
                clauses.Add(new TermsClause(number, title));
            }
            return new LicenceTerms(version, terms, policy, approval, clauses, wording, consentText,
                                     notice, catalogue);
        }

        /// <summary>Non-blank text within the length limit, free of control characters.</summary>
        private static string? Plain(string? text, int longest) =>
            text is { Length: > 0 } && text.Length <= longest && !text.Any(char.IsControl)
                && !string.IsNullOrWhiteSpace(text) ? text : null;

        /// <summary>
        /// A version is 1 to 40 characters of ASCII letters, digits, '-', '.' or '_'. For example,
        /// "2.1-b" passes, while "2.1 b" and an empty value fail.
        /// </summary>
        private static string? Version(string? text) =>
            text is { Length: > 0 and <= 40 }
                && text.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or '_') ? text : null;

        /// <summary>A link the program can open: absolute https on the prinevik.com domain, no userinfo.</summary>
        private static Uri? Page(string? text) =>
            Uri.TryCreate(text, UriKind.Absolute, out Uri? uri) && uri.Scheme == Uri.UriSchemeHttps
                && (uri.Host == "prinevik.com" || uri.Host.EndsWith(".prinevik.com", StringComparison.Ordinal))
                && string.IsNullOrEmpty(uri.UserInfo) ? uri : null;
    }

    /// <summary>
    ///   Offline checks a dialog can make on a trial address before the service is asked.
    /// </summary>
    public static class TrialEmail
    {
        /// <summary>The longest address accepted (RFC 5321 path).</summary>
        public const int MaxLength = 254;

        /// <summary>The address trimmed and lower-cased.</summary>
        public static string Normalise(string address)
        {
            // Normalise throws on null. IsValid tests for null first so that it returns false
            // instead.
            ArgumentNullException.ThrowIfNull(address);
            // Both the trimming and the lower-casing use the invariant culture, so the result does
            // not depend on the machine's locale.
            return address.Trim().ToLowerInvariant();
        }

        /// <summary>
        ///   One <c>@</c>, a sensible local part and a dotted domain of plain labels — LDH, or<br />
        ///   non-ASCII letters and digits. It only has to catch what could never work.
        /// </summary>
        public static bool IsValid(string? address)
        {
            if (address is null)
                return false;
            string text = Normalise(address);
            // The length is measured after trimming. Surrounding spaces do not count toward the
            // 254 limit, and a blank address becomes empty and fails.
            if (text.Length > MaxLength || text.Length == 0)
                return false;
            int at = text.IndexOf('@', StringComparison.Ordinal);
            // at <= 0 covers both a missing '@' and an empty local part. A second '@' fails. at >
            // 64 limits the local part to 64 characters.
            if (at <= 0 || at != text.LastIndexOf('@') || at > 64)
                return false;
            string local = text[..at];
            string domain = text[(at + 1)..];
            if (local.StartsWith('.') || local.EndsWith('.') || local.Contains("..", StringComparison.Ordinal))
                return false;
            // Quotes, brackets and other special characters are refused outright, so quoted local
            // parts are never accepted.
            if (local.Any(c => char.IsWhiteSpace(c) || char.IsControl(c)
                               || c is '"' or '(' or ')' or ',' or ':' or ';' or '<' or '>' or '[' or '\\' or ']'))
                return false;
            string[] labels = domain.Split('.');
            // The domain needs at least one dot, so "me@localhost" fails.
            if (labels.Length < 2)
                return false;
            foreach (string label in labels)
            {
                if (label.Length > 63 || label.Length == 0 || label.StartsWith('-') || label.EndsWith('-'))
                    return false;
                // ASCII is limited to lower-case letters, digits and '-', which works because the
                // text is already lower-cased. Characters above 127 pass only if they are letters
                // or digits.
                if (!label.All(c => c is >= 'a' and <= 'z' or >= '0' and <= '9' or '-' || c > 127 && char.IsLetterOrDigit(c)))
                    return false;
            }
            return labels[^1].Length >= 2 && !labels[^1].All(char.IsAsciiDigit);
        }
    }

    /// <summary>What activating a key did, for the program to word — never a raw value.</summary>
    public enum ActivationOutcome
    {
        /// <summary>This machine now holds the licence.</summary>
        Activated,
        /// <summary>The key is already used by another machine.</summary>
        ActiveElsewhere,
        /// <summary>No record of this key on the service.</summary>
        UnknownKey,
        /// <summary>The licence has been suspended.</summary>
        Suspended,
        /// <summary>The subscription has ended.</summary>
        Expired,
        /// <summary>The address already received its one trial; a paid key is wanted.</summary>
        TrialUsed,
        /// <summary>This machine offers no fingerprint; the key was not used.</summary>
        NoFingerprint,
        /// <summary>The service could not be reached.</summary>
        Unreachable,
        /// <summary>Some other definite answer.</summary>
        Refused
    }

    /// <summary>What recording a terms acceptance did.</summary>
    public enum ApprovalOutcome
    {
        Recorded,
        NothingToRecord,
        TermsOutdated,
        NotActivated,
        Unreachable
    }

    public enum DeactivationOutcome
    {
        Deactivated,
        NotActivated,
        Unreachable
    }

    public enum LicenceKind
    {
        Unknown,
        Subscription,
        Trial,
        Ci,
        Internal,
        Beta
    }

    public enum LicenceProblem
    {
        None,
        Malformed,
        UnexpectedAlgorithm,
        BadSignature,
        OtherAccount,
        OtherProduct,
        IssuedInFuture,
        OtherMachine,
        LicenceSuspended,
        LicenceExpired,
        CertificateExpired
    }

    public enum LicenceSource
    {
        None,
        Machine,
        CiLicence
    }

    public enum LicenceState
    {
        Valid,
        None,
        Invalid,
        Expired,
        Suspended,
        Moved,
        Unverified
    }

    public enum ResponseProblem
    {
        None,
        Unsigned,
        UnexpectedAlgorithm,
        OtherAccount,
        DigestMismatch,
        BadSignature,
        Stale
    }

    /// <summary>What an update check found.</summary>
    public enum UpdateOutcome
    {
        /// <summary>A download was offered for this build.</summary>
        Available,
        /// <summary>This build is current; nothing was offered.</summary>
        UpToDate,
        /// <summary>The licence is not current now, but its own downloads still stand.</summary>
        ReleasesOnly,
        /// <summary>Withheld; the machine or licence clock is not current.</summary>
        ClockDiffers,
        Unreachable,
        /// <summary>Withheld; software updates require a current licence.</summary>
        NotLicensed,
        /// <summary>The beta channel was asked for without a beta licence; nothing is offered there.</summary>
        BetaUnavailable
    }

    /// <summary>What the server said about a support upload.</summary>
    public enum SupportOutcome
    {
        Sent,
        BadRequest,
        NotActivated,
        TooLarge,
        RateLimited,
        Unavailable
    }

    /// <summary>What the service said about a trial request.</summary>
    public enum TrialOutcome
    {
        /// <summary>The service accepted the request and issued the key.</summary>
        Started,
        InvalidEmail,
        /// <summary>A detail or the consent were missing or out of date.</summary>
        InvalidDetails,
        /// <summary>The address already received a trial; no new key was issued.</summary>
        EmailUsed,
        /// <summary>This machine already received a trial; nothing was issued.</summary>
        MachineUsed,
        TermsOutdated,
        RateLimited,
        /// <summary>This machine offers no fingerprint.</summary>
        NoFingerprint,
        /// <summary>The service could not be reached.</summary>
        Unreachable,
        /// <summary>A definite answer that fits none of the above.</summary>
        Refused
    }
}
