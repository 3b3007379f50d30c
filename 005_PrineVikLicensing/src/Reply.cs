using System.Text.Json;

namespace PrineVik.Licensing;

/// <summary>What one exchange learnt — the dispatcher's, and every <see cref="LicenceState"/> this package produces, comes from here.</summary>
/// <remarks>
/// <see cref="Believed"/> is <c>false</c> when the exchange tells PrineVik nothing worth acting on:
/// a connection that would not open, no reply in time, a transport failure, a body that is not
/// JSON, or a body whose shape is not that of a service reply. Only a reply the service
/// actually meant is believed; that is what keeps a cached licence from being taken away by a
/// proxy page or an outage. A body that is not (broadly) <see cref="JsonDocument"/>-shaped is
/// discarded rather than carried — nothing may hold the document open past the exchange that
/// produced it.
/// </remarks>
internal sealed class Reply : IDisposable
{
    private Reply(bool believed, int status, JsonDocument? body, ResponseProblem problem)
    {
        Believed = believed;
        Status = status;
        Body = body;
        Problem = problem;
    }

    public bool Believed { get; }

    public int Status { get; }

    public JsonDocument? Body { get; }

    /// <summary>Why the exchange was not believed — <see cref="ResponseProblem.None"/> when it was, or when no attempt was made at all.</summary>
    public ResponseProblem Problem { get; }

    /// <summary>The first <c>errors[].code</c> of a Keygen error reply — see <see href="https://keygen.sh/docs/api/errors/">Errors</see>.</summary>
    public string? ErrorCode
    {
        get
        {
            // With no body, the default element's kind is Undefined, so the property yields null
            // rather than throwing.
            var errors = Body is null ? default : ServiceJson.Member(Body.RootElement, "errors");
            // Only the first error is read; an empty errors array yields null.
            return errors.ValueKind is JsonValueKind.Array && errors.GetArrayLength() > 0
                ? ServiceJson.Text(errors[0], "code")
                : null;
        }
    }

    /// <summary>Nothing PrineVik believes came back.</summary>
    /// <remarks>
    /// <paramref name="problem"/> defaults to <see cref="ResponseProblem.None"/> for the contexts
    /// this carries alone — a reply already being checked, or a refresh that made no attempt.
    /// </remarks>
    public static Reply Unreachable(ResponseProblem problem = ResponseProblem.None) => new(false, 0, null, problem);

    /// <summary>A reply is taken as received and believed, unless its body does not have the shape of a service reply.</summary>
    /// <remarks>
    /// A body that is not broadly <see cref="JsonDocument"/>-shaped — a root that is not an object,
    /// an <c>errors</c> member that is not an array, an element that is not an object, or a
    /// <c>code</c>/<c>detail</c> member that is not a string — is disposed and not carried.
    /// </remarks>
    public static Reply Of(int status, JsonDocument? body)
    {
        // A null body is still believed, with its status kept, so a reply with no content can be
        // acted on.
        if (body is not null && !HasResponseShape(body.RootElement))
        {
            // The reply takes ownership of the body it is given, so a rejected body is disposed
            // here; the result has status 0 and Problem None.
            body.Dispose();
            return Unreachable();
        }

        return new(true, status, body, ResponseProblem.None);
    }

    /// <remarks>
    /// A well-formed reply root is an object; its <c>errors</c> member, where present, is an
    /// array whose elements are objects with <c>code</c>/<c>detail</c> as strings. A body that
    /// fails any of these is one readers of this class cannot safely consume — a root that is an
    /// array, an <c>errors</c> array containing a scalar, an <c>errors.code</c> that is a number.
    /// </remarks>
    private static bool HasResponseShape(JsonElement root)
    {
        if (root.ValueKind is not JsonValueKind.Object) return false;
        // A root without an errors member passes; only errors that are present are checked.
        if (!root.TryGetProperty("errors", out var errors)) return true;
        if (errors.ValueKind is not JsonValueKind.Array) return false;
        // All over an empty array is true, so "errors": [] is an accepted shape.
        return errors.EnumerateArray().All(error =>
        {
            if (error.ValueKind is not JsonValueKind.Object) return false;
            // code and detail may be absent, but if present they must be strings, so readers can
            // call GetString without it throwing.
            if (error.TryGetProperty("code", out var code) && code.ValueKind is not JsonValueKind.String) return false;
            if (error.TryGetProperty("detail", out var detail) && detail.ValueKind is not JsonValueKind.String) return false;
            return true;
        });
    }

    /// <summary>
    /// Releases the parsed body. Disposal is the boundary of each exchange: a reply read and then
    /// disposed cannot reach anything that lives on.
    /// </summary>
    public void Dispose() => Body?.Dispose();
}
