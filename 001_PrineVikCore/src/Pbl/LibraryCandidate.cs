namespace PrineVik.Core.Pbl;

/// <summary>
/// A library path considered for verification, and what listed it.
/// </summary>
public sealed record LibraryCandidate(string Path, string? ListedBy);
