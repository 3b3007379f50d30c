namespace PrineVik.App.ViewModels;

/// <summary>What a diff summary renders: the whole file, or only its changes.</summary>
public enum SummaryReportKind
{
    /// <summary>The full-file summary.</summary>
    Full,
    /// <summary>Only the changes.</summary>
    ChangesOnly,
}
