/*
 * Immutable records describe a check run: scanned inputs with file counts, findings, notes and
 * totals.
 */
using System.Collections.Generic;

namespace PrineVik.Cli.Json;

public sealed record CheckInputDto(
    string Path,
    int FileCount);

/// <summary>
/// Line is nullable, so a finding may carry no line.
/// </summary>
public sealed record CheckFindingDto(
    string Path,
    string Code,
    string Message,
    int? Line);

public sealed record CheckResult(
    int SchemaVersion,
    IReadOnlyList<CheckInputDto> Inputs,
    int FileCount,
    bool Clean,
    int FindingCount,
    IReadOnlyList<CheckFindingDto> Findings,
    IReadOnlyList<SummaryNoteDto> Notes);
