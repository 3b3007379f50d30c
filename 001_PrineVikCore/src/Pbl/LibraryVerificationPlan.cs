namespace PrineVik.Core.Pbl;

/// <summary>
/// The plan of a library verification: the requested inputs, the
/// libraries they lead to, and the notes on what could not be reached.
/// </summary>
public sealed record LibraryVerificationPlan(
    IReadOnlyList<LibraryVerificationInput> Inputs,
    IReadOnlyList<LibraryCandidate> Libraries,
    IReadOnlyList<LibraryVerificationNote> Notes)
{
    /// <summary>
    /// The PBL lists of the plan; every plan is created with none.
    /// </summary>
    public IReadOnlyList<string> Lists { get; init; } = [];
}
