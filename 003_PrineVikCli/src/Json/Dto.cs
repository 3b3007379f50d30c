/*
 * Defines immutable records for the CLI's help document and schema list, serialized with
 * System.Text.Json. OptionDto builds its displayed Name at construction from the primary name, its
 * aliases and a value hint. CommandDto turns a missing options list into an empty one.
 */
namespace PrineVik.Cli.Json;

using System.Text.Json.Serialization;

/// <summary>A single flag, value option, or command alias.</summary>
public sealed record OptionDto
{
    public OptionDto(
        string Name,
        string Description,
        bool TakesValue = false,
        string? Default = null,
        IReadOnlyList<string>? Aliases = null,
        IReadOnlyList<string>? Values = null,
        string? ValueName = null)
    {
        // Checks the raw name before it is folded into the display string, since the Name property
        // ends up holding the joined spellings and hint rather than just the primary name.
        ArgumentException.ThrowIfNullOrEmpty(Name);
        this.Description = Description;
        this.TakesValue = TakesValue;
        this.Default = Default;
        this.Aliases = Aliases ?? [];
        this.Values = Values;
        Spellings = [Name, .. this.Aliases];
        // An explicit ValueName takes precedence over the Values list; with neither, no hint is
        // appended.
        var valueHint = ValueName ?? (Values is not null ? "<" + string.Join('|', Values) + ">" : null);
        // For example, name "--format", alias "-f" and values json, text give "--format, -f
        // <json|text>".
        this.Name = string.Join(", ", Spellings) + (valueHint is null ? string.Empty : " " + valueHint);
    }

    public string Name { get; }

    public string Description { get; }

    public bool TakesValue { get; }

    public string? Default { get; }

    public IReadOnlyList<string> Aliases { get; }

    public IReadOnlyList<string>? Values { get; }

    /// <summary>Every spelling — the primary name followed by its aliases.</summary>
    [JsonIgnore]
    public IReadOnlyList<string> Spellings { get; }
}

/// <summary>A positional argument.</summary>
public sealed record PositionalDto(
    string Name,
    bool Required,
    bool Repeated = false,
    IReadOnlyList<string>? Values = null);

/// <summary>One command, as an agent sees it.</summary>
public sealed record CommandDto(
    string Name,
    string Summary,
    string Usage,
    IReadOnlyList<PositionalDto> Positionals,
    IReadOnlyList<OptionDto>? Options = null)
{
    /// <summary>
    /// Replaces the generated property so a null list becomes empty, letting callers enumerate it
    /// without null checks.
    /// </summary>
    public IReadOnlyList<OptionDto> Options { get; init; } = Options ?? [];
}

public sealed record ExitCodeDto(int Code, string Meaning);

/// <summary>The <c>help</c> document.</summary>
public sealed record HelpResult(
    int SchemaVersion,
    string Tool,
    string Version,
    IReadOnlyList<CommandDto> Commands,
    IReadOnlyList<OptionDto> GlobalOptions,
    IReadOnlyList<ExitCodeDto> ExitCodes);

public sealed record SchemaListResult(int SchemaVersion, IReadOnlyList<string> Schemas);
