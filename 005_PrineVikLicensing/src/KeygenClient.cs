using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace PrineVik.Licensing;

/// <summary>
/// The only code that speaks HTTP. Every reply is signature-checked; a reply the client cannot
/// vouch for is itself treated as unreachable, so there is no path where a relayed answer is
/// accepted simply because it arrived.
/// </summary>
internal sealed class KeygenClient
{
    /// <summary>
    /// Sent on every request as the Keygen-Version header, so replies keep the shape this client
    /// parses even if the service's default version moves on.
    /// </summary>
    private const string ApiVersion = "1.8";
    private const string MediaType = "application/vnd.api+json";

    private readonly LicensingInstance _instance;
    private readonly HttpMessageInvoker _http;
    private readonly ResponseVerifier _verifier;

    /// <summary>Why the most recent reply was refused, for diagnosis. Not shown to the user.</summary>
    public ResponseProblem LastProblem { get; private set; }

    public KeygenClient(LicensingInstance instance, HttpMessageInvoker http, TimeProvider clock)
    {
        _instance = instance;
        _http = http;
        _verifier = new ResponseVerifier(instance, clock);
    }

    /// <summary>Validate without registering a fingerprint — the path that never activates anything.</summary>
    public Task<Reply> ValidateKeyAsync(string key, string fingerprint, CancellationToken cancel)
        => SendAsync(
            HttpMethod.Post,
            "licenses/actions/validate-key",
            licenceKey: null,
            Json(w =>
            {
                // The key travels in the body here because validate-key is sent with no
                // Authorization header.
                w.WriteStartObject("meta");
                w.WriteString("key", key);
                w.WriteStartObject("scope");
                w.WriteString("fingerprint", fingerprint);
                w.WriteEndObject();
                w.WriteEndObject();
            }),
            cancel);

    /// <summary>Register this installation against the licence. A refusal comes back, it does not throw.</summary>
    public Task<Reply> CreateMachineAsync(string key, string licenceId, string fingerprint, string? label,
        CancellationToken cancel)
        => SendAsync(
            HttpMethod.Post,
            "machines",
            key,
            Json(w =>
            {
                w.WriteStartObject("data");
                w.WriteString("type", "machines");
                w.WriteStartObject("attributes");
                w.WriteString("fingerprint", fingerprint);
                // An absent label leaves the name attribute out entirely rather than writing a
                // JSON null.
                if (label is not null)
                    w.WriteString("name", label);
                w.WriteEndObject();
                w.WriteStartObject("relationships");
                w.WriteStartObject("license");
                w.WriteStartObject("data");
                w.WriteString("type", "licenses");
                w.WriteString("id", licenceId);
                w.WriteEndObject();
                w.WriteEndObject();
                w.WriteEndObject();
                w.WriteEndObject();
            }),
            cancel);

    /// <summary>
    /// Only one page is requested, so at most 100 machines come back; a licence with more seats is
    /// seen only in part.
    /// </summary>
    public Task<Reply> ListMachinesAsync(string key, string licenceId, CancellationToken cancel)
        => SendAsync(HttpMethod.Get, $"licenses/{Uri.EscapeDataString(licenceId)}/machines?limit=100", key, null, cancel);

    public Task<Reply> DeleteMachineAsync(string key, string machineId, CancellationToken cancel)
        => SendAsync(HttpMethod.Delete, $"machines/{Uri.EscapeDataString(machineId)}", key, null, cancel);

    /// <summary>
    /// Check this installation out for the validity window, asking for a signed certificate rather
    /// than refreshing plaintext. The certificate is requested base64-encoded and signed with
    /// ECDSA P-256; <c>include</c> brings back the licence and its entitlements in the same
    /// call so one signed reply establishes the whole grant.
    /// </summary>
    public Task<Reply> CheckOutAsync(string key, string machineId, CancellationToken cancel)
        => SendAsync(
            HttpMethod.Post,
            $"machines/{Uri.EscapeDataString(machineId)}/actions/check-out" +
                "?ttl=604800&include=license%2Clicense.entitlements&algorithm=base64%2Becdsa-p256",
            key,
            null,
            cancel);

    /// <summary>
    /// Confirm a release against the licence. The endpoint requires the licence key and reports an
    /// upgrade the key is entitled to — which is what "yours to update" means here.
    /// </summary>
    public Task<Reply> ReleaseAsync(string key, string release, CancellationToken cancel)
        => SendAsync(
            HttpMethod.Get,
            $"releases/{Uri.EscapeDataString(release)}?product={Uri.EscapeDataString(_instance.ProductId)}",
            key,
            null,
            cancel);

    /// <summary>
    /// Method, product and channel are all escaped, so a channel name with reserved characters
    /// cannot add or alter query parameters.
    /// </summary>
    public Task<Reply> UpgradeAsync(string key, string version, string channel, CancellationToken cancel)
        => SendAsync(
            HttpMethod.Get,
            $"releases/{Uri.EscapeDataString(version)}/upgrade" +
                $"?product={Uri.EscapeDataString(_instance.ProductId)}&channel={Uri.EscapeDataString(channel)}",
            key,
            null,
            cancel);

    private async Task<Reply> SendAsync(HttpMethod method, string relative, string? licenceKey,
        byte[]? body, CancellationToken cancel)
    {
        // Uri's relative resolution replaces the last path segment of the base, so ApiBase must
        // end in '/' for the relative path to be appended.
        using var request = new HttpRequestMessage(method, new Uri(_instance.ApiBase, relative));
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(MediaType));
        request.Headers.TryAddWithoutValidation("Keygen-Version", ApiVersion);
        // Asks the service to sign the reply; without this header there would be nothing for the
        // verifier to check and every reply would be refused.
        request.Headers.TryAddWithoutValidation("Keygen-Accept-Signature", "algorithm=\"ecdsa-p256\"");

        // The account's public-key authentication is optional and weaker than the licence key, so
        // it is deliberately not sent — a leaked public key must never be usable as a credential.
        if (licenceKey is not null)
            request.Headers.TryAddWithoutValidation("Authorization", $"License {licenceKey}");

        if (body is not null)
        {
            request.Content = new ByteArrayContent(body);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(MediaType);
        }

        byte[] received;
        try
        {
            using var response = await _http.SendAsync(request, cancel).ConfigureAwait(false);

            // The whole body is read before it is parsed so the signature is checked over exactly
            // the bytes that will be believed. Nothing is parsed ahead of verification.
            received = await response.Content.ReadAsByteArrayAsync(cancel).ConfigureAwait(false);

            // Method and path-with-query are handed to the verifier alongside the body, so a
            // correctly signed reply to a different request can be told apart.
            var reply = new ReceivedResponse(
                method.Method,
                request.RequestUri!.PathAndQuery,
                name => Header(response, name),
                received);

            var problem = _verifier.Verify(reply);
            // Assigned on every verified send, including None, so a refusal from an earlier call
            // does not linger after a good one.
            LastProblem = problem;
            if (problem != ResponseProblem.None)
                return Reply.Unreachable(problem);

            // An empty body, as a delete may return, yields a null document instead of a parse
            // failure.
            JsonDocument? document = received.Length == 0 ? null : JsonDocument.Parse(received);
            // Non-success statuses are returned, not thrown, so callers read a refusal from the
            // status and document.
            return Reply.Of((int)response.StatusCode, document);
        }
        catch (Exception ex) when (
            ex is HttpRequestException or TaskCanceledException or OperationCanceledException or JsonException or IOException)
        {
            // Transport trouble, cancellation and an unparseable body look the same to the caller:
            // we could not establish an answer.
            return Reply.Unreachable(ResponseProblem.None);
        }
    }

    /// <summary>
    /// Content headers are searched as well, since HttpClient keeps headers such as Content-Type
    /// and Digest on the content rather than on the response. Repeated headers are joined with ",
    /// ".
    /// </summary>
    private static string? Header(HttpResponseMessage response, string name)
    {
        if (response.Headers.TryGetValues(name, out var values) ||
            response.Content.Headers.TryGetValues(name, out values))
        {
            return string.Join(", ", values);
        }
        return null;
    }

    private static byte[] Json(Action<Utf8JsonWriter> write)
    {
        using var buffer = new MemoryStream();
        // The writer is disposed before ToArray so its buffered output is flushed; reading the
        // stream inside this block would miss the tail.
        using (var writer = new Utf8JsonWriter(buffer))
        {
            // Every body is wrapped in one outer object, so callers write only its members.
            writer.WriteStartObject();
            write(writer);
            writer.WriteEndObject();
        }
        return buffer.ToArray();
    }
}
