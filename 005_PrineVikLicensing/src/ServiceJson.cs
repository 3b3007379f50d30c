using System.Text.Json;

namespace PrineVik.Licensing;

/// <summary>Reads members of a service reply without throwing, whatever its shape.</summary>
/// <remarks>A <c>default</c> element, or one that is not an object, has no members.</remarks>
internal static class ServiceJson
{
    /// <summary>The member's value when it is a JSON string; otherwise null.</summary>
    public static string? Text(JsonElement element, string name)
        => Member(element, name) is { ValueKind: JsonValueKind.String } value ? value.GetString() : null;

    /// <summary>The member, or a <c>default</c> element when it is missing or <paramref name="element"/> is not an object.</summary>
    public static JsonElement Member(JsonElement element, string name)
        => element.ValueKind is JsonValueKind.Object && element.TryGetProperty(name, out var value) ? value : default;

    /// <summary>True when the member is absent, null or a string: anything <see cref="Text"/> reads without losing a value.</summary>
    public static bool OptionalText(JsonElement element, string name)
        => Member(element, name).ValueKind is JsonValueKind.Undefined or JsonValueKind.Null or JsonValueKind.String;
}
