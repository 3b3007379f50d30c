using System.Text.Json;

namespace PrineVik.Core.Reporting;

/// <summary>The JSON form a prinevik report is saved in.</summary>
/// <remarks>
/// <para>
/// JSON is here so a report can be reopened rather than re-rendered.
/// </para>
/// <para>
/// A report written by an older build, which has no version marker at all, is read as the
/// oldest defined layout. A document that names a version newer than this build, or carries a
/// kind this build no longer produces, is refused with its version named rather than surfaced to
/// the caller as a file that is not a report at all.
/// </para>
/// </remarks>
public static class ReportJson {
    /// <summary>The schema version this build writes.</summary>
    public const int SchemaVersion = 1;

    /// <summary>The oldest schema version this build can read.</summary>
    /// <remarks>
    /// A report written by a build that could not distinguish schema versions has no marker at
    /// all, and reads as this layout.
    /// </remarks>
    public const int VersionlessSchemaVersion = 0;

    /// <summary>
    /// The discriminator the withdrawn report kind was serialised under, kept to recognise it.
    /// </summary>
    /// <remarks>
    /// This kind is no longer produced, and its reports are refused as withdrawn rather than
    /// mistaken for files that are not reports at all. A withdrawn kind is told apart because it
    /// is recognisable; a kind this build has never seen is not.
    /// </remarks>
    public const string WithdrawnReportKind = "ComparisonCurrentFilter";

    /// <summary>The serialised form of <paramref name="report" />.</summary>
    public static string Serialize(ReportDocument report) {
        ArgumentNullException.ThrowIfNull(report);
        return JsonSerializer.Serialize(report, ReportJsonContext.Default.ReportDocument);
    }

    /// <summary>Parses a report written by <see cref="Serialize" />.</summary>
    /// <exception cref="JsonException">
    /// The document is not a prinevik report, names a schema version this build does not
    /// understand, or is internally inconsistent.
    /// </exception>
    public static ReportDocument Deserialize(string json) {
        ArgumentNullException.ThrowIfNull(json);

        var read = Read(json);
        if (read.Report is { } report) {
            return report;
        }

        // Malformed and any other fault share the generic message; only the cases that can say
        // something more specific get their own text.
        var message = read.Fault switch {
            ReportReadFault.NotAReport => "The document is not a prinevik report.",
            ReportReadFault.UnsupportedVersion => $"The report is written to schema version {read.Version}; this build reads {SchemaVersion}.",
            ReportReadFault.WithdrawnKind => "The report is a " + WithdrawnReportKind + ", a kind this build no longer produces.",
            _ => "The report document could not be read.",
        };
        throw new JsonException(message);
    }

    /// <summary>Parses a report without a dialog in the way.</summary>
    /// <remarks>
    /// A file that cannot be read is the ordinary case of opening the wrong document, so it is
    /// reported rather than raised, and <see cref="ReportReadResult" /> carries the version out
    /// with the fault so a refusal can name it.
    /// </remarks>
    public static ReportReadResult Read(string json) {
        // Null is a caller error and throws even here; every other bad input returns a fault.
        ArgumentNullException.ThrowIfNull(json);

        var version = VersionlessSchemaVersion;
        // The document is disposed when Read returns, so nothing taken from root may be kept past
        // this method.
        using var document = Parse(json);
        if (document is null) {
            // No version has been read yet, so the fault carries the versionless value.
            return ReportReadResult.Failed(ReportReadFault.Malformed);
        }

        var root = document.RootElement;
        if (root.ValueKind is not JsonValueKind.Object) {
            return ReportReadResult.Failed(ReportReadFault.NotAReport);
        }

        // A document written before the version was recorded deserialises as the oldest
        // readable layout, and anything else is checked before anything is trusted from it.
        if (root.TryGetProperty("schemaVersion", out var schemaVersion)) {
            // A marker that is not a whole number fitting in an int, such as a string, 1.5 or a
            // value past int range, is read as not a report rather than as an unsupported version,
            // since there is no version to name.
            if (schemaVersion.ValueKind is not JsonValueKind.Number || !schemaVersion.TryGetInt32(out version)) {
                return ReportReadResult.Failed(ReportReadFault.NotAReport);
            }
            // The range check runs only when a marker is present; a versionless document keeps
            // version 0 and is never refused as unsupported. A negative or too-new number is
            // refused here with that number carried out, so the message in Deserialize can name
            // it.
            if (version is < VersionlessSchemaVersion or > SchemaVersion) {
                return ReportReadResult.Failed(ReportReadFault.UnsupportedVersion, version);
            }
        }

        if (!Holds(root, "title", JsonValueKind.String)
            || !Holds(root, "kind", JsonValueKind.String)
            || !Holds(root, "metadata", JsonValueKind.Object)
            || !Holds(root, "sections", JsonValueKind.Array)) {
            // All four members must be present with the right kind before the kind name is
            // compared, so a bare object naming only the withdrawn kind is still not a report.
            return ReportReadResult.Failed(ReportReadFault.NotAReport, version);
        }

        // Kind is read as a string rather than bound straight onto the enum: an unknown name is
        // where a withdrawn kind and a kind from the future can be told apart, which binding
        // first would forbid.
        if (root.GetProperty("kind").GetString() is WithdrawnReportKind) {
            return ReportReadResult.Failed(ReportReadFault.WithdrawnKind, version);
        }

        ReportDocument? report;
        try {
            // The text is parsed a second time here because the source-generated context binds
            // from the string; a failure at this point means the shape looked right at the top but
            // a nested value does not bind, which is reported as malformed.
            report = JsonSerializer.Deserialize(json, ReportJsonContext.Default.ReportDocument);
        } catch (JsonException) {
            return ReportReadResult.Failed(ReportReadFault.Malformed, version);
        }

        // The structural checks above only prove the top-level members have the right JSON kinds;
        // IsReadable walks the bound model, because binding accepts nulls and undefined enum
        // numbers anywhere below.
        return report is null || !IsReadable(report)
            ? ReportReadResult.Failed(ReportReadFault.NotAReport, version)
            : new ReportReadResult(report, null, version);
    }

    /// <summary>The parsed document, or <see langword="null" /> when the text is not JSON.</summary>
    private static JsonDocument? Parse(string json) {
        try {
            return JsonDocument.Parse(json);
        } catch (JsonException) {
            return null;
        }
    }

    /// <summary>
    /// Refuses a document that names it a report and is not one.
    /// </summary>
    /// <remarks>
    /// Every member of the model deserialises without error, because every member has a way to be
    /// null or empty. Without this, a document could carry the prinevik title and kind while no
    /// files are named at all, and present itself as an empty report rather than damage. The
    /// shape is checked rather than the content, because an empty report is a report honestly
    /// produced.
    /// </remarks>
    private static bool IsReadable(ReportDocument document)
        => document.Title is not null
           && Enum.IsDefined(document.Kind)
           && document.Metadata is { Properties: not null } metadata
           // A library verification may name no pair of files; every other kind names both sides.
           && (document.Kind is ReportKind.LibraryVerification
                || metadata is { OldLabel: not null, NewLabel: not null })
           && metadata.Properties.All(p => p is { Name: not null, Value: not null })
           && document.Sections is { } sections
           && sections.All(IsReadable);

    private static bool IsReadable(ReportSection section)
        => section is { Heading: not null, Blocks: not null }
           && IsReadable(section.Status)
           && (section.Table is not { } table || IsReadable(table))
           && section.Blocks.All(b => b is { Lines: not null } && b.Lines.All(IsReadable));

    /// <summary>
    /// A missing status is allowed, but a number outside the enum is refused, because binding
    /// accepts any integer for an enum.
    /// </summary>
    private static bool IsReadable(PrineVik.Core.Compare.ChangeStatus? status)
        => status is null || Enum.IsDefined(status.Value);

    private static bool IsReadable(ReportTable table)
        => table.Columns is { } columns
           && columns.All(c => c is not null)
           && table.Rows is { } rows
           && rows.All(r => r is { Cells: not null } && r.Cells.Count == columns.Count
                            && r.Cells.All(c => c is not null)
                            && IsReadable(r.Status));

    private static bool IsReadable(ReportDiffLine line)
        => line is { OldText: not null, NewText: not null, OldRanges: not null, NewRanges: not null }
           && Enum.IsDefined(line.Kind);

    /// <summary>Whether <paramref name="name" /> holds a value of <paramref name="kind" />.</summary>
    private static bool Holds(JsonElement root, string name, JsonValueKind kind)
        => root.TryGetProperty(name, out var member) && member.ValueKind == kind;
}
