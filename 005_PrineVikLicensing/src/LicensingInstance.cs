using System.Security.Cryptography;

namespace PrineVik.Licensing;

// STAND-IN. The real licensing service's hosts, account and product ids and verification key are
// not part of this source. The values below are placeholders: the hosts lie under the reserved
// .example domain, so no call ever reaches a service, and each public key belongs to a key pair
// whose private half was discarded when it was made, so nothing can be signed that it verifies.
// No certificate or reply passes these checks; every licence answered here is None, Invalid or
// the service unreachable.

/// <summary>One licensing service: where it is, whose account and product it serves, and the key its certificates and replies are signed with.</summary>
/// <remarks>
/// The instances are fixed singletons: <see cref="Sandbox"/> is recognised by reference.
/// <see cref="Current"/> is the production instance; nothing selects the sandbox.
/// </remarks>
public sealed class LicensingInstance
{
    private readonly byte[] _publicKey;

    private LicensingInstance(string name, string host, string supportHost, Uri apiBase, string accountId,
        string productId, string publicKey)
    {
        Name = name;
        Host = host;
        SupportHost = supportHost;
        ApiBase = apiBase;
        AccountId = accountId;
        ProductId = productId;
        _publicKey = Convert.FromBase64String(publicKey);
    }

    /// <summary>The production service, the one every shipped program uses.</summary>
    public static LicensingInstance Current { get; } = new(
        "production",
        "licensing.prinevik.example",
        "support.prinevik.example",
        new Uri("https://api.prinevik.example/v1/accounts/standin-account/"),
        "standin-account",
        "standin-product",
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEIysPOsauTJMUPv/f3GKApocObgHMcvHbTJ5mQy2V1c7c9aKpCutIzTXFUJuzMu/Wsa0O0aQwzntJcFbqktupgQ==");

    /// <summary>The sandbox service. Nothing selects it.</summary>
    public static LicensingInstance Sandbox { get; } = new(
        "sandbox",
        "licensing.sandbox.prinevik.example",
        "support.sandbox.prinevik.example",
        new Uri("https://api.sandbox.prinevik.example/v1/accounts/standin-sandbox-account/"),
        "standin-sandbox-account",
        "standin-sandbox-product",
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEEm1teKmdYdjhZbQXwGtM3yMp1l+jUNGcSm6usxiZyrHUtcPcLE5bc71KADuaG3SJRHBbQ+F9fHIeafbkhp2mYA==");

    /// <summary>The instance's name, as the CLI reports it.</summary>
    public string Name { get; }

    /// <summary>The host of the trial and terms calls.</summary>
    public string Host { get; }

    /// <summary>The host support reports go to, and the support portal.</summary>
    public string SupportHost { get; }

    /// <summary>The root of the Keygen API for this account; it ends in '/'.</summary>
    public Uri ApiBase { get; }

    public string AccountId { get; }

    public string ProductId { get; }

    /// <summary>The embedded P-256 public key, made fresh on each call; the caller disposes it.</summary>
    public ECDsa CreateVerificationKey()
    {
        var key = ECDsa.Create();
        key.ImportSubjectPublicKeyInfo(_publicKey, out _);
        return key;
    }
}
