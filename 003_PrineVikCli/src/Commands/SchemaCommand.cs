using System.Reflection;
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;

namespace PrineVik.Cli.Commands;

/// <summary>
/// Prints the JSON-Schema for a command's --format json result.
///
/// The schemas are embedded resources. They cannot be generated from the DTOs,
/// because a schema must be a statement agreed with consumers which the code
/// then implements, not a description the code implies.
/// </summary>
public static class SchemaCommand
{
    private const string ResourceRoot = "PrineVik.Cli.Schemas.";

    /// <summary>
    /// Schemas in the catalogue, before the per-tool restriction.
    /// </summary>
    public static IReadOnlyList<string> Embedded { get; } = GetEmbedded();

    /// <summary>
    /// The schemas this tool publishes.
    /// </summary>
    public static IReadOnlyList<string> Available =>
        Embedded.Where(name => CliTool.Current.Schemas.Contains(name)).ToList();

    private static IReadOnlyList<string> GetEmbedded()
    {
        const string prefix = ResourceRoot + "v1.";
        const string suffix = ".json";

        // Resource names look like "PrineVik.Cli.Schemas.v1.<name>.json"; only the <name> part is
        // kept, sorted ordinally so listings are stable. Only v1 resources are picked up.
        var names = Assembly.GetExecutingAssembly()
            .GetManifestResourceNames()
            .Where(name => name.StartsWith(prefix, StringComparison.Ordinal) &&
                name.EndsWith(suffix, StringComparison.Ordinal))
            .Select(name => name[prefix.Length..^suffix.Length])
            .Order(StringComparer.Ordinal)
            .ToList();

        return names;
    }

    public static int Run(ArgumentList args, CliOutput output)
    {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(output);

        // With no command named, lists the published schemas instead of printing one.
        if (args.Positional.Count < 2)
        {
            return List(output);
        }

        var command = args.Positional[1];
        var schema = For(command);

        if (schema is null)
        {
            throw new CliInputException(
                "UNKNOWN_SCHEMA",
                $"No output schema is published for '{command}'.",
                "Schemas exist for: " + string.Join(", ", Available));
        }

        // Raw, never JSON-wrapped: the schema is the payload.
        output.Raw(schema.ReplaceLineEndings("\n"));

        // Ensures output ends in exactly one trailing newline added when the resource lacks one.
        if (!schema.EndsWith('\n'))
        {
            output.Raw("\n");
        }

        return 0;
    }

    private static int List(CliOutput output)
    {
        if (output.IsJson)
        {
            output.Json(new SchemaListResult(1, Available), CliJsonContext.Default.SchemaListResult);
        }
        else
        {
            foreach (var schema in Available)
            {
                output.Line(schema);
            }
        }

        return 0;
    }

    /// <summary>
    /// The schema for a command, or null when no embedded one exists by that
    /// name or the current tool does not publish it.
    /// </summary>
    public static string? For(string command)
    {
        ArgumentNullException.ThrowIfNull(command);

        // Matching ignores case, but the resource is loaded by the catalogue's own spelling.
        var name = Available.FirstOrDefault(
            candidate => string.Equals(candidate, command, StringComparison.OrdinalIgnoreCase));

        if (name is null)
        {
            return null;
        }

        using var stream = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream(ResourceRoot + "v1." + name + ".json");

        // A name can be listed yet have no stream; treated the same as an unknown schema.
        if (stream is null)
        {
            return null;
        }

        using var reader = new StreamReader(stream);

        return reader.ReadToEnd();
    }
}
