namespace PrineVik.Core.Merge;

/// <summary>One chosen change block of File1 or File2 for a key: the side and the block's index.</summary>
public readonly record struct BlockChoice(MergeSide Side, int Index);
