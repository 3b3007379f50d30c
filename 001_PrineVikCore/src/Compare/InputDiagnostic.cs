namespace PrineVik.Core.Compare;

/// <summary>A parse diagnostic of one input, tagged with the side it came from.</summary>
/// <param name="Side">"old" or "new" for a comparison; "file1", "base" or "file2" for a merge.</param>
public sealed record InputDiagnostic(string Side, string Code, string Message);
