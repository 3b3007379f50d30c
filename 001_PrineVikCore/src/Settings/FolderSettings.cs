using System;
using System.Collections.Generic;

namespace PrineVik.Core.Settings;

/// <summary>The Folders tab of the preferences.</summary>
public sealed record FolderSettings
{
    private readonly IReadOnlyList<string> _favourites = Array.Empty<string>();

    /// <summary>
    /// Null means no folder has been chosen.
    /// </summary>
    public string? SelectionFolder { get; init; }

    public string? CommandFileFolder { get; init; }

    /// <summary>The favourite folders; never <c>null</c>.</summary>
    public IReadOnlyList<string> Favourites
    {
        get => _favourites;
        // A null list is stored as an empty array, so callers can enumerate without checking.
        init => _favourites = value ?? Array.Empty<string>();
    }
}
