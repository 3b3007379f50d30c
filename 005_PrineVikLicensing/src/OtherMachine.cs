namespace PrineVik.Licensing;

/// <summary>
/// A device sharing the licence, as the server reported it.
/// </summary>
public sealed record OtherMachine(
    string Id,
    string? Label,
    DateTimeOffset Activated,
    DateTimeOffset? LastVerified);
