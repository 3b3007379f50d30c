namespace PrineVik.App.ViewModels;

/// <summary>
/// Whether a comparison is two-way or three-way.
/// </summary>
public enum ComparisonKind
{
    /// <summary>
    /// A three-way comparison adds a base side, which commands such as KeepBase work on.
    /// </summary>
    TwoWay,
    ThreeWay,
}
