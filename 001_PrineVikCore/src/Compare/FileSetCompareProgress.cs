namespace PrineVik.Core.Compare;

/// <summary>A progress report from <see cref="FileSetComparer"/>.</summary>
/// <param name="Stage">The phase being reported.</param>
/// <param name="Done">Completed work units.</param>
/// <param name="Total">Total work units.</param>
public sealed record FileSetCompareProgress(
    FileSetCompareStage Stage, int Done, int Total);
