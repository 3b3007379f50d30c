namespace PrineVik.Core.Reporting;

/// <summary>
/// Thrown when a report cannot be generated.
/// </summary>
public sealed class ReportException : Exception
{
    /// <inheritdoc />
    public ReportException(string message)
        : base(message)
    {
    }

    /// <inheritdoc />
    public ReportException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
