/*
 * Holds lists of old and new file entries, a rename map, a schema version and a description, and
 * reports whether the selection is empty or is exactly one old and one new entry.
 */
namespace PrineVik.Core.Selection;

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

public sealed class FileSelection
{
    public int SchemaVersion { get; init; }
    public string? Description { get; init; }
    public IReadOnlyList<string> Old { get; init; } = new List<string>();
    public IReadOnlyList<string> New { get; init; } = new List<string>();
    public IReadOnlyDictionary<string, string> RenamedPairs { get; init; } =
        new Dictionary<string, string>();

    /// <summary>
    /// RenamedPairs is not checked here, so only the two lists decide emptiness.
    /// </summary>
    public bool IsEmpty => Old.Count == 0 && New.Count == 0;

    public bool IsSinglePair => Old.Count == 1 && New.Count == 1;
}
