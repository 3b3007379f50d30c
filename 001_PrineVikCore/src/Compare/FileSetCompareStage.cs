namespace PrineVik.Core.Compare;

/// <summary>
/// The compare phase a folder/library event describes.
/// </summary>
public enum FileSetCompareStage
{
    /// <summary>The tree is being listed and its files read and classified.</summary>
    Reading,
    /// <summary>The content diffs are being built from the snapshots that were read.</summary>
    Comparing,
}
