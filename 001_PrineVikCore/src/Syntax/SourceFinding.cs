namespace PrineVik.Core.Syntax;

/// <summary>
/// One source-evidence fact: an observation tied to the source location it was
/// observed at.
/// </summary>
/// <param name="Path">Path of the file within its scope.</param>
/// <param name="Code">Stable finding code.</param>
/// <param name="Message">Display detail.</param>
/// <param name="Line">The 1-based line the observation refers to, or null for a whole-file observation.</param>
public sealed record SourceFinding(string Path, string Code, string Message, int? Line);
