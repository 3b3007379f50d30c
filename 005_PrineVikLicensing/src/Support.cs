using System.Text.Json.Nodes;

namespace PrineVik.Licensing;

/// <summary>A problem report as it goes to support: who to answer, what happened, the product, and any library diagnostics.</summary>
/// <param name="Contact">The address support writes back to.</param>
/// <param name="Diagnostics">At most three libraries' diagnostics.</param>
public sealed record SupportReport(
    string Contact,
    string Subject,
    string Description,
    SupportProduct Product,
    IReadOnlyList<SupportDiagnostics> Diagnostics);

/// <summary>The facts about the running product a report carries.</summary>
/// <param name="Commit">The 40-digit commit the build came from, or null.</param>
/// <param name="Channel"><c>stable</c>, <c>rc</c> or <c>beta</c>.</param>
/// <param name="Windows">The Windows version, at most 200 characters.</param>
/// <param name="LicenceKind">The licence's kind, as <see cref="Support.KindName"/> names it.</param>
public sealed record SupportProduct(string Version, string? Commit, string Channel, string Windows, string LicenceKind);

/// <summary>One library's diagnostics: the validate result and, when there is one, the check result.</summary>
public sealed record SupportDiagnostics(string Library, JsonNode Validate, JsonNode? Check);

/// <summary>The rules a report keeps, shared by the form and the client.</summary>
public static class Support
{
    /// <summary>The longest subject, after trimming.</summary>
    public const int SubjectLength = 200;

    /// <summary>The longest description.</summary>
    public const int DescriptionLength = 20_000;

    /// <summary>A trimmed subject of 1 to <see cref="SubjectLength"/> characters with no control characters.</summary>
    public static bool IsValidSubject(string trimmed)
        => trimmed is { Length: > 0 and <= SubjectLength } && !trimmed.Any(char.IsControl);

    /// <summary>A description that is not blank and at most <see cref="DescriptionLength"/> characters; line breaks are allowed.</summary>
    public static bool IsValidDescription(string description)
        => !string.IsNullOrWhiteSpace(description) && description.Length <= DescriptionLength;

    /// <summary>The kind as a report names it, such as <c>subscription</c> or <c>ci</c>.</summary>
    public static string KindName(LicenceKind kind) => kind.ToString().ToLowerInvariant();
}
