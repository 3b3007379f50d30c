/*
 * Tests the licence service without a network. Service builds a LicenceService from the current
 * instance, a store in a per-test temp folder, the system clock and an HTTP invoker whose handler
 * counts calls. It also passes a source that returns 64 'a' characters and an environment lookup
 * that answers only the licence variable, with ciLicence. Each test checks the state or outcome
 * and, through CountingHandler.Calls, whether any request was sent. The cases are an empty store,
 * a malformed CI licence, a machine file signed by another key, an activation reply signed by
 * another key, and a terms approval made without a licence.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using PrineVik.Licensing;

namespace PrineVik.Tests;

public sealed class LicensingTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("prinevik-licence-").FullName;
    private readonly CountingHandler _http = new();

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private LicenceService Service(string? ciLicence = null) => new(
        LicensingInstance.Current, new LicenceStore(_folder), TimeProvider.System, new HttpMessageInvoker(_http),
        () => new string('a', 64), name => name == LicenceService.LicenceVariable ? ciLicence : null);

    [Fact]
    public async Task Empty_store_is_none_with_no_network_call()
    {
        var service = Service();

        // Both the network check and the local status give None on an empty store, and
        // deactivation has nothing to undo.
        Assert.Equal(LicenceState.None, (await service.CheckNowAsync()).State);
        Assert.Equal(LicenceState.None, service.Status().State);
        // With a cancellable token, as the CLI gives it.
        using var patience = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        Assert.Equal(DeactivationOutcome.NotActivated, await service.DeactivateAsync(patience.Token));
        Assert.Equal(0, _http.Calls);
    }

    [Fact]
    public void CI_licence_that_is_not_a_certificate_is_invalid_and_malformed()
    {
        // A CI licence from the environment that is not a certificate gives Invalid, attributed to
        // the CI source, with the problem Malformed.
        var status = Service(ciLicence: "not a certificate").Status();

        Assert.Equal((LicenceState.Invalid, LicenceSource.CiLicence, LicenceProblem.Malformed),
            (status.State, status.Source, status.Problem));
    }

    [Fact]
    public async Task Machine_file_signed_by_another_key_is_refused_and_cleared_without_a_call()
    {
        // A fresh P-256 key that the service does not hold, so its signatures fail verification.
        using var other = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var encoded = Convert.ToBase64String("{}"u8.ToArray());
        // The signature covers "machine/" plus the encoded payload; the machine file is base64 of
        // JSON with enc, sig and alg fields.
        var signature = Convert.ToBase64String(Sign(other, "machine/" + encoded));
        var store = new LicenceStore(_folder);
        store.WriteMachineFile(Convert.ToBase64String(Encoding.UTF8.GetBytes(
            $$"""{"enc":"{{encoded}}","sig":"{{signature}}","alg":"base64+ecdsa-p256"}""")));
        var service = Service();

        // The bad signature is found locally: the state is Invalid with BadSignature, and the
        // store is emptied, so deactivation finds nothing active; no request is sent.
        var status = await service.CheckNowAsync();
        Assert.Equal((LicenceState.Invalid, LicenceProblem.BadSignature), (status.State, status.Problem));
        Assert.Equal(DeactivationOutcome.NotActivated, await service.DeactivateAsync());
        Assert.Null(store.ReadMachineFile());
        Assert.Equal(0, _http.Calls);
    }

    [Fact]
    public async Task Activation_reply_signed_by_another_key_is_not_believed()
    {
        using var other = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The answer carries a body plus Date and Digest headers, and a signature header over
        // request-target, host, date and digest made with the other key.
        _http.Answer = request =>
        {
            var body = """{"meta":{"valid":false,"code":"NOT_FOUND"},"data":null}"""u8.ToArray();
            var date = DateTimeOffset.UtcNow.ToString("r");
            // Digest is sha-256= followed by the base64 SHA-256 hash of the body.
            var digest = "sha-256=" + Convert.ToBase64String(SHA256.HashData(body));
            var signed = $"(request-target): {request.Method.Method.ToLowerInvariant()} {request.RequestUri!.PathAndQuery}\n" +
                         $"host: {request.RequestUri.Authority}\ndate: {date}\ndigest: {digest}";
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(body) };
            response.Headers.TryAddWithoutValidation("Date", date);
            response.Headers.TryAddWithoutValidation("Digest", digest);
            response.Headers.TryAddWithoutValidation("Keygen-Signature",
                $"keyid=\"{LicensingInstance.Current.AccountId}\", algorithm=\"ecdsa-p256\", " +
                $"signature=\"{Convert.ToBase64String(Sign(other, signed))}\", headers=\"(request-target) host date digest\"");
            return response;
        };

        // The reply's signature fails, so it is not believed; activation reports Unreachable after
        // exactly one request.
        var result = await Service().ActivateAsync("SOMEKEY", label: null, takeOver: false);

        Assert.Equal(ActivationOutcome.Unreachable, result.Outcome);
        Assert.Equal(1, _http.Calls);
    }

    [Fact]
    public async Task Terms_approval_is_kept_on_the_machine_and_not_sent_without_a_licence()
    {
        // Without a licence, nothing is sent, but a second service reads the same approval back
        // from the store.
        var approval = new TermsApproval("2.1",
            new DateTimeOffset(2025, 3, 1, 10, 0, 0, TimeSpan.FromHours(2)),
            new DateTimeOffset(2025, 3, 1, 9, 5, 0, TimeSpan.Zero));

        Assert.Equal(ApprovalOutcome.NotActivated, await Service().ApproveTermsAsync(approval));
        Assert.Equal(approval, Service().Approval());
        Assert.Equal(0, _http.Calls);
    }

    /// <summary>
    /// Produces an ECDSA signature over the SHA-256 hash of the UTF-8 text, DER-encoded.
    /// </summary>
    private static byte[] Sign(ECDsa key, string text) =>
        key.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);

    /// <summary>Counts requests; with no <see cref="Answer"/> every request fails as if offline.</summary>
    private sealed class CountingHandler : HttpMessageHandler
    {
        public int Calls;
        public Func<HttpRequestMessage, HttpResponseMessage>? Answer;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancel)
        {
            // Interlocked keeps the count exact if requests arrive concurrently.
            Interlocked.Increment(ref Calls);
            // With no Answer, every request fails with HttpRequestException, as when offline.
            return Answer is null
                ? Task.FromException<HttpResponseMessage>(new HttpRequestException("No network in tests."))
                : Task.FromResult(Answer(request));
        }
    }
}
