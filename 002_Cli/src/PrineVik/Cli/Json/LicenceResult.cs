/*
 * Immutable records carry a licence check result, with an optional nested machine record
 * serialized inside it.
 */
namespace PrineVik.Cli.Json;

public sealed record LicenceResult(
    int    SchemaVersion,
    string State,
    string? Reason,
    string Source,
    string Instance,
    string? Holder,
    string?  Kind,
    bool   BetaChannel,
    string? ExpiresUtc,
    LicenceMachineDto?  Machine,
    string? MovedTo);

/// <summary>
/// Timestamps are held as strings, not DateTime values.
/// </summary>
public sealed record LicenceMachineDto(
    string? Label,
    string  VerifiedUtc,
    string? ValidUntilUtc);
