/*
 * Immutable record of one named entry's status, type, and old and new names, sizes, times and
 * paths.
 */
namespace PrineVik.Cli.Json;

public sealed record class LibraryEntryDto(
	string Name,
	string? OldName,
	string? NewName,
	string Status,
	string Type,
	int OldSize,
	int NewSize,
	string? OldMtimeUtc,
	string? NewMtimeUtc,
	string? OldPath,
	string? NewPath);
