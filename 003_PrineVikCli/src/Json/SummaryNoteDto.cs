/*
 * Immutable note record holding kind, side, nullable name, paths, detail and message.
 */
namespace PrineVik.Cli.Json;

public sealed record class SummaryNoteDto(
	string Kind,
	string Side,
	string? Name,
	IReadOnlyList<string> Paths,
	string Detail,
	string Message);
