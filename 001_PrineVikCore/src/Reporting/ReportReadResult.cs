namespace PrineVik.Core.Reporting;

/// <summary>The outcome of reading a prinevik report document without a dialog in the way.</summary>
/// <remarks>
/// <para>
/// A report file is user data, and a file that is not a report is the ordinary case of opening
/// the wrong document, not a defect. <see cref="ReportJson.Read" /> therefore reports what it
/// found and raises nothing, and the caller decides what a fault means.
/// </para>
/// <para>
/// A recognised document of a shape this build cannot present at all remains
/// <see cref="ReportReadFault.NotAReport" />. A withdrawn kind is told apart because it can be
/// named as withdrawn, where a kind from the future cannot be told apart because there is no name
/// to give it.
/// </para>
/// </remarks>
public sealed record ReportReadResult(ReportDocument? Report, ReportReadFault? Fault, int Version) {
    /// <summary>
    /// A fault, which carries no report at all.
    /// </summary>
    public static ReportReadResult Failed(ReportReadFault fault, int version = ReportJson.VersionlessSchemaVersion)
        => new(null, fault, version);
}
