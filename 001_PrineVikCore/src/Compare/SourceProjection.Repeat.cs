namespace PrineVik.Core.Compare;

/// <summary>
/// Exactly the source lines supplied to a comparison viewer, plus whether that full-line pair is
/// the comparison basis for selection identity.
/// </summary>
/// <remarks>
/// A broad selection may contain only a prefix of the visible comparison. Presentation must not
/// consume those hidden trailing lines or present a different authoritative endpoint. Identity,
/// where present, comes from the same compared source body and parser child partition as the
/// displayed comparison.
/// </remarks>
public sealed record SourceProjection(
    IReadOnlyList<string> Old,
    IReadOnlyList<string> New,
    bool NodeComparisonCorrelated);
