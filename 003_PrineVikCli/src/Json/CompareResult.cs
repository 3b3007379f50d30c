/*
 * Immutable record grouping one comparison's sides, options, counts, diagnostics and root node.
 */
namespace PrineVik.Cli.Json;

public sealed record class CompareResult(
	int SchemaVersion,
	SideDto Old,
	SideDto New,
	bool Identical,
	CompareOptionsDto Options,
	CountsDto Counts,
	IReadOnlyList<string> Diagnostics,
	IReadOnlyList<InputDiagnosticDto> InputDiagnostics,
	CompareNodeDto Root);
