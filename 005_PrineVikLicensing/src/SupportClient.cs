/*
 * Serializes a support report with a signed key and fingerprint into JSON, checks it locally
 * against the endpoint's limits, POSTs it through the supplied HttpMessageInvoker and turns the
 * HTTP answer into a SupportOutcome. SendReportAsync runs the steps in order: Body builds the
 * bytes, Refusal uses their length to decide whether a request is needed, and Answer reads the
 * status and JSON. Network failures and cancellation come back as Unavailable rather than as
 * exceptions. Body, Refusal and Answer are static and use neither the instance nor the network.
 */
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PrineVik.Licensing;

/// <summary>The outcome of <see cref="SupportClient.SendReportAsync"/>.</summary>
public sealed record SupportResult(SupportOutcome Outcome, string? Ticket = null);

/// <summary>
/// The supplier's support endpoint: sends a report together with the signed key and the fingerprint.
/// </summary>
/// <remarks>One request, one answer; the caller retries if it wants to.</remarks>
internal sealed class SupportClient(LicensingInstance instance, HttpMessageInvoker http)
{
    /// <summary>The largest answer that is parsed as JSON.</summary>
    private const int MaxAnswer = 16 * 1024;

    /// <summary>Where the reports are POSTed.</summary>
    public Uri Address => new($"https://{instance.SupportHost}/report");

    /// <summary>The request body: the signed key, the fingerprint, and the report.</summary>
    public static byte[] Body(string key, string fingerprint, SupportReport report)
    {
        // SendReportAsync calls Body before Refusal, so these checks also cover Refusal, which
        // reads key and fingerprint without null checks.
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(fingerprint);
        ArgumentNullException.ThrowIfNull(report);

        using var stream = new MemoryStream();
        // The writer sits in its own using block because disposing it flushes the buffered JSON
        // into the stream before ToArray reads it. Relaxed escaping leaves non-ASCII text
        // unescaped, and the fixed "\n" gives the same bytes on every OS.
        using (var body = new Utf8JsonWriter(stream, new JsonWriterOptions
        {
            Indented = true,
            NewLine = "\n",
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        }))
        {
            body.WriteStartObject();
            body.WriteString("key", key);
            body.WriteString("fingerprint", fingerprint);
            // Contact and subject are sent trimmed, but the description keeps its whitespace.
            body.WriteString("contact", report.Contact.Trim());
            body.WriteString("subject", report.Subject.Trim());
            body.WriteString("description", report.Description);
            body.WriteStartObject("product");
            body.WriteString("version", report.Product.Version);
            // A missing commit is written as an explicit null, so the key is present in every
            // body.
            if (report.Product.Commit is { } commit) body.WriteString("commit", commit);
            else body.WriteNull("commit");
            body.WriteString("channel", report.Product.Channel);
            body.WriteString("windows", report.Product.Windows);
            body.WriteString("licenceKind", report.Product.LicenceKind);
            body.WriteEndObject();
            body.WriteStartArray("diagnostics");
            foreach (var library in report.Diagnostics)
            {
                body.WriteStartObject();
                body.WriteString("library", library.Library);
                body.WritePropertyName("validate");
                // Validate and Check are embedded as JSON values rather than as strings, and a
                // missing Check becomes null.
                library.Validate.WriteTo(body);
                body.WritePropertyName("check");
                if (library.Check is JsonNode node) node.WriteTo(body);
                else body.WriteNullValue();
                body.WriteEndObject();
            }
            body.WriteEndArray();
            body.WriteEndObject();
        }

        return stream.ToArray();
    }

    /// <summary>The answer to a report the endpoint cannot use, with no request - the same limits.</summary>
    internal static SupportOutcome? Refusal(
        string key, string fingerprint, SupportReport report, int bodyLength)
    {
        // The key must be 1 to 256 printable ASCII characters with no spaces. The fingerprint must
        // be exactly 64 lowercase hex digits, so an uppercase "A" is refused. Either failure gives
        // NotActivated.
        var refused = key.Length is > 256 or 0
            || key.Any(static c => c is < '!' or > '~')
            || fingerprint.Length != 64
            || !fingerprint.All(static c => c is >= '0' and <= '9' or >= 'a' and <= 'f');
        if (refused) return SupportOutcome.NotActivated;
        // The 512 KiB limit applies to the serialized body: 524289 bytes gives TooLarge. A bad key
        // is reported first.
        if (bodyLength > 512 * 1024) return SupportOutcome.TooLarge;

        // The endpoint's own rules, so the request is not made to learn the outcome.
        var clean = TrialEmail.IsValid(report.Contact)
            && Support.IsValidSubject(report.Subject.Trim())
            && Support.IsValidDescription(report.Description)
            && report.Product.Version.Length > 0
            && (report.Product.Commit is null
                || report.Product.Commit.Length == 40 && report.Product.Commit.All(
                    static c => c is >= '0' and <= '9' or >= 'a' and <= 'f'))
            && report.Product.Channel is "stable" or "rc" or "beta"
            && report.Product.Windows.Length <= 200
            && report.Diagnostics.Count <= 3;
        // Null means the report passes and the request should be sent.
        return clean ? null : SupportOutcome.BadRequest;
    }

    /// <summary>POST a report to the support endpoint.</summary>
    public async Task<SupportResult> SendReportAsync(
        string key, string fingerprint, SupportReport report, CancellationToken cancel)
    {
        var body = Body(key, fingerprint, report);
        // The body is built before the check because Refusal needs its byte length.
        if (Refusal(key, fingerprint, report, body.Length) is { } refusal)
            return new SupportResult(refusal);

        using var request = new HttpRequestMessage(HttpMethod.Post, Address);
        request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        request.Content = new ByteArrayContent(body);
        request.Content.Headers.ContentType
            = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
        try
        {
            using var response = await http.SendAsync(request, cancel).ConfigureAwait(false);
            // The content is read whatever the status, so Answer can inspect error bodies.
            var content = await response.Content.ReadAsByteArrayAsync(cancel).ConfigureAwait(false);
            return Answer((int)response.StatusCode, content);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException
            or OperationCanceledException or IOException)
        {
            // A cancelled token also lands here, so the caller sees cancellation as Unavailable.
            return new SupportResult(SupportOutcome.Unavailable);
        }
    }

    /// <summary>The result of an HTTP answer - the parsing the tests cover.</summary>
    /// <remarks>
    /// Every other answer is <see cref="SupportOutcome.Unavailable"/>.
    /// </remarks>
    internal static SupportResult Answer(int status, byte[] content)
    {
        // A 413 maps to TooLarge without the body being read.
        if (status == (int)HttpStatusCode.RequestEntityTooLarge)
            return new SupportResult(SupportOutcome.TooLarge);

        JsonDocument? json = null;
        try
        {
            // Empty bodies, bodies over 16 KiB and malformed JSON all leave json null. Root then
            // defaults to an Undefined element, so the 400, 403 and 429 guards fail and those
            // answers become Unavailable, while a 201 is still Sent.
            if (content.Length > 0 && content.Length <= MaxAnswer)
                json = JsonDocument.Parse(content);
        }
        catch (JsonException)
        {
            json = null;
        }
        using (json)
        {
            var root = json?.RootElement ?? default;
            // A status maps to its outcome only when the body's "code" matches it. For example, a
            // 429 whose code is "BAD_REQUEST" gives Unavailable.
            return status switch
            {
                201 => new SupportResult(SupportOutcome.Sent, Ticket(root)),
                400 when root.ValueKind == JsonValueKind.Object
                    && ServiceJson.Text(root, "code") == "BAD_REQUEST" =>
                    new SupportResult(SupportOutcome.BadRequest),
                403 when root.ValueKind == JsonValueKind.Object
                    && ServiceJson.Text(root, "code") == "NOT_ACTIVATED" =>
                    new SupportResult(SupportOutcome.NotActivated),
                429 when root.ValueKind == JsonValueKind.Object
                    && ServiceJson.Text(root, "code") == "RATE_LIMITED" =>
                    new SupportResult(SupportOutcome.RateLimited),
                _ => new SupportResult(SupportOutcome.Unavailable),
            };
        }
    }

    /// <summary>The ticket reference a sent answer carries, when it is one the app can print.</summary>
    private static string? Ticket(JsonElement root)
    {
        // Both string and number tickets are accepted. A number keeps its raw JSON text, so 12345
        // becomes "12345".
        var ticket = ServiceJson.Member(root, "ticket") switch
        {
            { ValueKind: JsonValueKind.String } value => value.GetString(),
            { ValueKind: JsonValueKind.Number } value => value.GetRawText(),
            _ => null,
        };
        // A ticket is kept only if it has 1 to 32 ASCII letters, digits or hyphens. Otherwise Sent
        // carries a null ticket: "ab_1" is dropped, and so is the number 1.5 because of its dot.
        return ticket is { Length: > 0 and <= 32 } and var t
            && t.All(static c => char.IsAsciiLetterOrDigit(c) || c == '-') ? t : null;
    }
}
