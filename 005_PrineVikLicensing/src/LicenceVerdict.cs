namespace PrineVik.Licensing;

/// <summary>
/// What was concluded about a licence, persisted so it can be replayed while the device is offline.
/// </summary>
public sealed record LicenceVerdict(LicenceState State, string LicenceId, string? MovedTo, DateTimeOffset Overrules);
