/*
 * Immutable record pairing a path with its kind string.
 */
namespace PrineVik.Cli.Json;

public sealed record class SummarySideDto(
	string Path,
	string Kind);
