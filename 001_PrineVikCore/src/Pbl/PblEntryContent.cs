namespace PrineVik.Core.Pbl;

/// <summary>
/// Logical content of one library entry -- the comment and the object payload.
/// </summary>
public readonly record struct PblEntryContent(string Comment, byte[] Payload);
