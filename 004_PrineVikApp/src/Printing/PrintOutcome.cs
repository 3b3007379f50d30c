namespace PrineVik.App.Printing;

/// <summary>What a print attempt did.</summary>
public enum PrintOutcome
{
    /// <summary>
    /// Only Printed means output went to a printer; the other values mean nothing was printed.
    /// </summary>
    Printed,
    Cancelled,
    NoPrinter,
    Failed,
}
