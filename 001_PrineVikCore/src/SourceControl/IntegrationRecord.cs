using System.Text.Json.Serialization;

namespace PrineVik.Core.SourceControl;

/// <summary>One registry setting that an integration wrote, and what it held beforehand.</summary>
/// <param name="Kind">Which tool the setting belongs to.</param>
/// <param name="Extension">The source extension the setting binds.</param>
/// <param name="Previous">
/// The value the setting held before the integration wrote it, or <c>null</c> when the setting was
/// absent.
/// </param>
/// <param name="Written">
/// The value the integration placed in the setting, or <c>null</c> when the caller kept the existing
/// key.
/// </param>
/// <param name="PriorWritten">
/// The value this file itself last wrote into this setting, or <c>null</c> when this file did not write
/// it. Omitted from the serialized form when <c>null</c>.
/// </param>
public sealed record WrittenSetting(
    ToolKind Kind,
    string Extension,
    string? Previous,
    string? Written,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? PriorWritten = null);

/// <summary>One install of one client into the source-control file set.</summary>
/// <remarks>
/// Record-of-writes, not a structural diff: each <see cref="WrittenSetting"/> names a setting the
/// install wrote, together with what it held beforehand.
/// </remarks>
public sealed record IntegrationRecord(
    TortoiseClient Client,
    string ExecutablePath,
    DateTimeOffset WrittenAt,
    IReadOnlyList<WrittenSetting> Settings);

/// <summary>
/// The wrapper <c>%ProgramData%\PrineVik\integrations.json</c> is read and written through. The version
/// field lets the shape change without stranding an existing file.
/// </summary>
public sealed class IntegrationsFile
{
    /// <summary>The shape version.</summary>
    public int SchemaVersion { get; set; } = 1;

    /// <summary>Every install this machine has, across clients.</summary>
    public List<IntegrationRecord> Records { get; set; } = [];
}
