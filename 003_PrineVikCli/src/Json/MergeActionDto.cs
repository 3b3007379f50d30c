/*
 * One immutable record describes a merge action using plain strings.
 */
using PrineVik.Core.Merge;

namespace PrineVik.Cli.Json;

public sealed record MergeActionDto(
    string Key,
    string Name,
    string NodeKind,
    string Kind,
    string Source,
    string Description);
