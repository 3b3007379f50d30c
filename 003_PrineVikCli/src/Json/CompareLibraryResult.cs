/*
 * One immutable record holds a library comparison: old and new sides, the mode, counts, entries
 * and notes.
 */
using System.Collections.Generic;
using PrineVik.Core.Diff;

namespace PrineVik.Cli.Json;

public sealed record CompareLibraryResult(
    int SchemaVersion,
    SummarySideDto Old,
    SummarySideDto New,
    string Mode,
    bool Identical,
    CountsDto Counts,
    int EntryCount,
    IReadOnlyList<LibraryEntryDto> Entries,
    IReadOnlyList<SummaryNoteDto> Notes);
