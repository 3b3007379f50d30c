namespace PrineVik.Core.Compare;

/// <summary>
/// The selected level of comparison requested for a pair or merge operation.
/// </summary>
public enum CompareGranularity
{
    /// <summary>Whole file, storage record, source document or library object.</summary>
    Object,

    /// <summary>One named entry inside a source document or library object.</summary>
    Entry,
}
