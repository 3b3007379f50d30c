namespace PrineVik.Core.SourceControl;

/// <summary>One extension's proposed value for a given tool, and what is already there.</summary>
public sealed record ToolEntry(ToolKind Kind, string Extension, string Proposed, string? Existing, ToolEntryState State)
{
    /// <summary>
    /// Only entries with nothing set or an outdated prinevik command are preselected; another tool's
    /// command must be chosen deliberately.
    /// </summary>
    public bool SelectedByDefault => State is ToolEntryState.Unset or ToolEntryState.Stale;
}

public sealed record RemovalResult(int Restored, int Kept);

/// <summary>What <see cref="TortoiseIntegration.Prepare"/> decided, handed to <see cref="TortoiseIntegration.Apply"/>.</summary>
public sealed record IntegrationPreparation(IntegrationRecord Record, IReadOnlyList<ToolEntry> Entries);
