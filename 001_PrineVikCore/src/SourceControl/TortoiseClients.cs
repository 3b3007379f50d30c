/*
 * Maps each Tortoise client to its display name and to the registry keys holding its settings and
 * its diff and merge commands; an undefined client value throws rather than falling back to a
 * default key.
 */
namespace PrineVik.Core.SourceControl;

/// <summary>The layout differences between the two Tortoise clients, stated once.</summary>
public static class TortoiseClients
{
    /// <summary>
    /// Lists TortoiseGit first, then TortoiseSVN.
    /// </summary>
    public static IReadOnlyList<TortoiseClient> All { get; } =
        [TortoiseClient.TortoiseGit, TortoiseClient.TortoiseSvn];

    public static string Name(this TortoiseClient client) => client switch
    {
        TortoiseClient.TortoiseGit => "TortoiseGit",
        TortoiseClient.TortoiseSvn => "TortoiseSVN",
        _ => throw new ArgumentOutOfRangeException(nameof(client), client, null),
    };

    /// <summary>The registry key holding the client's settings.</summary>
    public static string SettingsKey(this TortoiseClient client) => client switch
    {
        TortoiseClient.TortoiseGit => @"Software\TortoiseGit",
        TortoiseClient.TortoiseSvn => @"Software\TortoiseSVN",
        _ => throw new ArgumentOutOfRangeException(nameof(client), client, null),
    };

    /// <summary>
    /// Any kind other than Diff resolves to MergeTools; for example, TortoiseSvn with Diff gives
    /// Software\TortoiseSVN\DiffTools.
    /// </summary>
    public static string ToolsKey(this TortoiseClient client, ToolKind kind)
        => client.SettingsKey() + (kind == ToolKind.Diff ? @"\DiffTools" : @"\MergeTools");
}
