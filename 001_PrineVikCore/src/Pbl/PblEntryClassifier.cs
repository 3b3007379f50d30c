namespace PrineVik.Core.Pbl;

/// <summary>
/// Classifies PBL entries by their name extension: source / compiled / resource,
/// plus contained-object type labels. Names without a recognised extension are
/// treated as resource.
/// </summary>
public static class PblEntryClassifier
{
    /// <summary>
    /// Case-insensitive so ".SRW" and ".srw" map alike; Classify checks this table before
    /// CompiledTypes.
    /// </summary>
    private static readonly Dictionary<string, string> SourceTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".sra"] = "Application",
        [".srd"] = "DataWindow",
        [".srf"] = "Function",
        [".srm"] = "Menu",
        [".srp"] = "Pipeline",
        [".srj"] = "Project",
        [".srq"] = "Query",
        [".srs"] = "Structure",
        [".sru"] = "UserObject",
        [".srw"] = "Window",
    };

    /// <summary>
    /// No extension here overlaps SourceTypes, so lookup order only matters if one is added to
    /// both.
    /// </summary>
    private static readonly Dictionary<string, string> CompiledTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".apl"] = "Application",
        [".dwo"] = "DataWindow",
        [".fun"] = "Function",
        [".men"] = "Menu",
        [".str"] = "Structure",
        [".udo"] = "UserObject",
        [".win"] = "Window",
        [".pra"] = "Proxy",
        [".bin"] = "Binary",
        [".xxy"] = "Internal",
    };

    /// <summary>The four-character extension suffix (e.g. ".sru"); null when too short.</summary>
    public static string? Extension(string name)
    {
        // Requires at least one character before the four-character suffix; a bare ".srw" has no
        // extension.
        if (string.IsNullOrEmpty(name) || name.Length < 5)
        {
            return null;
        }

        // Takes the last four characters without checking for a dot, so "abcdefgh" yields "efgh"
        // and falls to Resource.
        return name[^4..];
    }

    public static PblEntryKind Classify(string name)
    {
        string? ext = Extension(name);
        if (ext is null)
        {
            // Short or empty names are resources, never source or compiled.
            return PblEntryKind.Resource;
        }

        if (SourceTypes.ContainsKey(ext))
        {
            return PblEntryKind.Source;
        }

        if (CompiledTypes.ContainsKey(ext))
        {
            return PblEntryKind.Compiled;
        }

        // Any unrecognised four-character suffix is a resource.
        return PblEntryKind.Resource;
    }

    public static bool IsSource(string name) => Classify(name) == PblEntryKind.Source;

    /// <summary>Contained-object type from the extension ("Window", "DataWindow", ...); null when unknown.</summary>
    public static string? ObjectType(string name)
    {
        string? ext = Extension(name);
        if (ext is null)
        {
            return null;
        }

        // Source labels win for any extension present in both tables.
        return SourceTypes.TryGetValue(ext, out string? type) ? type
            : CompiledTypes.TryGetValue(ext, out type) ? type
            : null;
    }

    /// <summary>Short display label combining Kind and ObjectType, e.g. "source/window", "resource".</summary>
    public static string TypeLabel(string name)
    {
        PblEntryKind kind = Classify(name);
        string prefix = kind switch
        {
            PblEntryKind.Source => "source",
            PblEntryKind.Compiled => "compiled",
            _ => "resource",
        };
        string? type = ObjectType(name);
        // The label is lower-cased, e.g. "UserObject" becomes "userobject"; unknown extensions
        // give just the prefix.
        return type is not null ? $"{prefix}/{type.ToLowerInvariant()}" : prefix;
    }

    /// <summary>Entry name without the trailing 4-char extension.</summary>
    public static string BaseName(string name)
        => Extension(name) is not null ? name[..^4] : name;
}
