namespace PrineVik.Cli.Json;

/// <summary>
/// The licence state and the machine's record.
/// </summary>
public sealed record LicenceResult(
    int SchemaVersion,
    string State,
    string Reason,
    string Source,
    string? Instance,
    string? Holder,
    string? Kind,
    bool BetaChannel,
    string? ExpiresUtc,
    LicenceMachineDto Machine,
    string? MovedTo);

/// <summary>
/// The machine's own record: its label, when it was verified and until when
/// that verification holds.
/// </summary>
public sealed record LicenceMachineDto(
    string Label,
    string VerifiedUtc,
    string ValidUntilUtc);
