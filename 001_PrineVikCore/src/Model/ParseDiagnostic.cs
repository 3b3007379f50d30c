namespace PrineVik.Core.Model;

/// <summary>A non-fatal issue found while parsing, with the source line where it is known.</summary>
public sealed record ParseDiagnostic(string Code, string Message, int? Line = null)
{
	/// <summary>
	/// The line is left out of the text, so two diagnostics that differ only by line print the
	/// same.
	/// </summary>
	public override string ToString() => Code + ": " + Message;
}
