namespace PrineVik.Core.Settings;

[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::PrineVik.Core.Settings.PrineVikSettings))]
[global::System.Text.Json.Serialization.JsonSourceGenerationOptions(UseStringEnumConverter = true, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Never, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
public sealed partial class SettingsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
}
