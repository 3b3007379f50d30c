namespace PrineVik.Licensing;

/// <summary>
/// What a licence actually grants, in the terms the rest of PrineVik speaks.
/// </summary>
public sealed class LicenceDetails
{
    /// <summary>
    /// Internal so that only this assembly can build a grant; Contact is last and optional because
    /// it alone may be left out.
    /// </summary>
    internal LicenceDetails(
        string licenceId,
        string key,
        string holder,
        LicenceKind kind,
        bool betaChannel,
        DateTimeOffset? expiry,
        bool suspended,
        string status,
        string? machineId,
        string? machineLabel,
        DateTimeOffset issued,
        DateTimeOffset? validUntil,
        string? contact = null)
    {
        LicenceId = licenceId;
        Key = key;
        Holder = holder;
        Kind = kind;
        BetaChannel = betaChannel;
        Expiry = expiry;
        Suspended = suspended;
        Status = status;
        MachineId = machineId;
        MachineLabel = machineLabel;
        Issued = issued;
        ValidUntil = validUntil;
        Contact = contact;
    }

    /// <summary>The licence identifier, as distinct from the key the holder typed.</summary>
    public string LicenceId { get; }

    /// <summary>
    /// Internal so the typed key is not exposed to the rest of PrineVik through the public surface.
    /// </summary>
    internal string Key { get; }

    public string Holder { get; }

    public string? Contact { get; }

    public LicenceKind Kind { get; }

    /// <summary>True when the licence also admits the opt-in beta build.</summary>
    public bool BetaChannel { get; }

    /// <summary>Null for a perpetual grant; otherwise the absolute moment it stops being valid.</summary>
    public DateTimeOffset? Expiry { get; }

    /// <summary>
    /// Kept apart from Status so callers test a typed flag, not the service's string.
    /// </summary>
    public bool Suspended { get; }

    /// <summary>Keygen's status string, kept for diagnostics — callers branch on the typed results.</summary>
    public string Status { get; }

    /// <summary>
    /// MachineId and MachineLabel are nullable; callers must not assume an installation is
    /// registered.
    /// </summary>
    public string? MachineId { get; }

    public string? MachineLabel { get; }

    /// <summary>
    /// Unlike Expiry and ValidUntil this is never null; every grant has an issue moment.
    /// </summary>
    public DateTimeOffset Issued { get; }

    /// <summary>The outer boundary of the still-valid window. Beyond it the seat must come down.</summary>
    public DateTimeOffset? ValidUntil { get; }
}

/// <summary>The result of an activation attempt, decided by what was observed rather than by any flag.</summary>
/// <param name="Other">Set only for <see cref="ActivationOutcome.ActiveElsewhere"/> — the seat it could not take.</param>
/// <param name="Detail">Optional human-oriented expansion. Never used to drive logic.</param>
public sealed record ActivationResult(
    ActivationOutcome Outcome,
    LicenceStatus Status,
    OtherMachine? Other = null,
    string? Detail = null);

/// <summary>The outcome of an update check, as the client is allowed to act on it.</summary>
/// <param name="Version">The marketing version offered, when there is one.</param>
/// <param name="Download">Where to fetch it. Unverified — checksum and signature are checked afterwards.</param>
/// <param name="Current">The running version, as the comparison saw it.</param>
public sealed record UpdateCheck(
    UpdateOutcome Outcome,
    string? Version = null,
    Uri? Download = null,
    string? Current = null);
