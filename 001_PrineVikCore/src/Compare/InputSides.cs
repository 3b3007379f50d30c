namespace PrineVik.Core.Compare;

/// <summary>
/// The reserved default labels for bounded operation inputs.
/// </summary>
public static class InputSides
{
    /// <summary>
    /// Default side labels; these are reserved and stand for the side names when no other label is
    /// given.
    /// </summary>
    public const string Old = "old";
    public const string New = "new";
    public const string File1 = "file1";
    public const string Base = "base";
    public const string File2 = "file2";
}
