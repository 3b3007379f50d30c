/*
 * Turns comparison and verification results into report documents, each made of a title, a kind,
 * metadata and sections holding tables or diff blocks. The inputs are library comparisons,
 * file-set comparisons, library verification runs and parsed-document comparisons. Each public
 * entry point null-checks its input and passes the chosen rows to a private builder. Each builder
 * falls back to the default options and assembles count properties ahead of the caller's
 * properties, a main table and optional extra sections. Document reports flatten the node tree
 * into path and node pairs, then run a source projection and line diff per item to fill both the
 * summary counts and the per-item diff blocks. Numbers and timestamps are formatted with the
 * invariant culture, so output does not vary with machine locale.
 */
using System.Collections.Generic;
using System.Globalization;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Model;
using PrineVik.Core.Pbl;

namespace PrineVik.Core.Reporting;

/// <summary>
/// Pure mapping from comparison outputs to report documents. It does not use
/// the raw-data viewer, form grid, tree, color scheme, or any platform type.
/// </summary>
public static class ReportBuilder
{
    /// <summary>
    /// Shared by the library and file-set tables; EntryRow and SummaryRowOf emit their seven cells
    /// in this exact order, so changing a header here means changing both row builders.
    /// </summary>
    private static readonly string[] EntryColumns = ["Name", "Type", "Status", "Old size", "New size", "Old modified", "New modified"];
    /// <summary>
    /// Header order matches the six cells built by ItemRow; Document copies it into a fresh array
    /// for each report.
    /// </summary>
    private static readonly string[] ItemColumns = ["Item", "Kind", "Status", "Added", "Deleted", "Modified"];
    private static readonly string[] NoteColumns = ["Side", "Name", "Note"];
    /// <summary>
    /// Matches the five cells of LibraryRow, and FindingColumns below matches the inline finding
    /// rows, including the hex offset cell.
    /// </summary>
    private static readonly string[] LibraryColumns = ["State", "Library", "Errors", "Warnings", "First finding"];
    private static readonly string[] FindingColumns = ["Library", "Severity", "Code", "Entry", "Offset", "Message"];

    public static ReportDocument Comparison(LibraryComparison comparison, ReportOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        // Passes every entry, while ComparisonChanges passes only the materialised Changed()
        // entries; both go through the same Library builder.
        return Library(comparison, comparison.Entries, ReportKind.Comparison, "Comparison Report", options);
    }

    public static ReportDocument ComparisonChanges(LibraryComparison comparison, ReportOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        return Library(comparison, [.. comparison.Changed()], ReportKind.ComparisonChanges,
            "Comparison Changes Report", options);
    }

    private static ReportDocument Library(
        LibraryComparison comparison, IReadOnlyList<EntryComparison> entries,
        ReportKind kind, string title, ReportOptions? options)
    {
        options ??= ReportOptions.Default;
        // Counts come from the whole comparison, not from the entries passed in, so the changes
        // report still shows totals for every entry.
        ChangeCounts counts = comparison.Counts;
        // Property order is fixed: compare mode, the five counts, then the caller's extra
        // properties last.
        List<ReportProperty> properties =
        [
            new("Compare mode", comparison.Mode.ToString()),
            .. CountProperties(counts),
            .. options.Properties
        ];
        ReportTable table = new(EntryColumns, [.. entries.Select(EntryRow)]);
        ReportSection section = new("Entries", null, null, table, []);
        // Caller labels win; otherwise the comparison's old and new container names label the two
        // sides.
        ReportMetadata metadata = new(
            options.OldLabel ?? comparison.OldContainer,
            options.NewLabel ?? comparison.NewContainer,
            options.Generated, properties);
        return new ReportDocument(title, kind, metadata, [section]) { Footer = options.Footer };
    }

    public static ReportDocument Comparison(
        FileSetComparison comparison, ObjectCompareMode mode, ReportOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        // The mode is supplied by the caller and is used only for the "Compare mode" property; it
        // does not filter rows.
        return Summary(comparison, comparison.Rows, mode, ReportKind.Comparison,
            "Comparison Report", options);
    }

    public static ReportDocument ComparisonChanges(
        FileSetComparison comparison, ObjectCompareMode mode, ReportOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        return Summary(comparison, [.. comparison.Changed()], mode,
            ReportKind.ComparisonChanges, "Comparison Changes Report", options);
    }

    private static ReportDocument Summary(
        FileSetComparison comparison, IReadOnlyList<SummaryRow> rows, ObjectCompareMode mode,
        ReportKind kind, string title, ReportOptions? options)
    {
        options ??= ReportOptions.Default;
        ChangeCounts counts = comparison.Counts;
        List<ReportProperty> properties =
        [
            new("Compare mode", mode.ToString()),
            .. CountProperties(counts),
            .. options.Properties
        ];
        ReportTable table = new(EntryColumns, [.. rows.Select(SummaryRowOf)]);
        List<ReportSection> sections =
        [
            new("Entries", null, null, table, [])
        ];
        // The notes section appears only when there are notes; the side cell reads "Old" for
        // ComparisonSide.Old and "New" for any other value.
        if (comparison.Notes.Count > 0)
        {
            ReportTable noteTable = new(NoteColumns, [.. comparison.Notes.Select(n =>
                new ReportTableRow([
                    n.Side == ComparisonSide.Old ? "Old" : "New",
                    n.Name,
                    FileSetNoteText.Describe(n)], null))]);
            sections.Add(new ReportSection("Notes", null, null, noteTable, []));
        }
        // File-set reports have no container names to fall back on, so unlabelled sides show the
        // placeholders "(old)" and "(new)".
        ReportMetadata metadata = new(options.OldLabel ?? "(old)", options.NewLabel ?? "(new)",
            options.Generated, properties);
        return new ReportDocument(title, kind, metadata, sections) { Footer = options.Footer };
    }

    /// <summary>
    /// A size cell is left blank when that side is absent, so a new entry shows an empty old size
    /// rather than 0; null timestamps also become blank. The row carries its status, unlike
    /// verification rows.
    /// </summary>
    private static ReportTableRow SummaryRowOf(SummaryRow row) =>
        new([row.Name, row.TypeLabel, StatusLabel(row.Status),
            row.Old is null ? string.Empty : Number(row.OldSize),
            row.New is null ? string.Empty : Number(row.NewSize),
            Timestamp(row.OldModified), Timestamp(row.NewModified)], row.Status);

    /// <summary>
    /// Same layout as SummaryRowOf, but presence of a side is judged by OldName or NewName being
    /// null rather than by a side object.
    /// </summary>
    private static ReportTableRow EntryRow(EntryComparison entry) => new(
        new[]
        {
            entry.Name, entry.TypeLabel, StatusLabel(entry.Status),
            entry.OldName is null ? string.Empty : Number(entry.OldSize),
            entry.NewName is null ? string.Empty : Number(entry.NewSize),
            Timestamp(entry.OldModified), Timestamp(entry.NewModified)
        },
        entry.Status);

    public static ReportDocument LibraryVerification(
        LibraryVerificationRun run, ReportOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(run);
        options ??= ReportOptions.Default;
        LibraryVerificationCounts counts = run.Counts;
        // One "Input" property per input, with a singular or plural noun: a count of 1 gives "path
        // (1 library)" and 3 gives "path (3 libraries)".
        List<ReportProperty> properties = [.. run.Inputs.Select(i =>
            new ReportProperty("Input", $"{i.Path} ({Number(i.LibraryCount)} {(i.LibraryCount == 1 ? "library" : "libraries")})"))];
        properties.Add(new ReportProperty("Libraries", Number(counts.Total)));
        properties.Add(new ReportProperty("Valid", Number(counts.Valid)));
        properties.Add(new ReportProperty("With warnings", Number(counts.Warnings)));
        properties.Add(new ReportProperty("Damaged", Number(counts.Damaged)));
        properties.Add(new ReportProperty("Unreadable", Number(counts.Unreadable)));
        properties.Add(new ReportProperty("Missing", Number(counts.Missing)));
        // This figure comes from the run itself, not from the per-library counts above.
        properties.Add(new ReportProperty("Lists or folders not read", Number(run.Unverified)));
        properties.AddRange(options.Properties);
        ReportTable table = new(LibraryColumns, [.. run.Libraries.Select(LibraryRow)]);
        List<ReportSection> sections =
        [
            new("Libraries", null, null, table, [])
        ];
        // Findings from all libraries are flattened in library order, then finding order, each row
        // repeating its library path; an offset of 255 prints as "0xFF", and a missing offset or
        // entry prints blank.
        List<ReportTableRow> findings =
        [
            .. run.Libraries.SelectMany(library => library.Findings.Select(f => new ReportTableRow([
                library.Path, f.Severity.ToString(), f.Code, f.Entry ?? string.Empty,
                f.Offset is { } offset ? string.Create(CultureInfo.InvariantCulture, $"0x{offset:X}") : string.Empty,
                f.Message], null)))
        ];
        // The findings section is added only when at least one library reported a finding.
        if (findings.Count > 0)
        {
            sections.Add(new ReportSection("Findings", null, null,
                new ReportTable(FindingColumns, findings), []));
        }
        if (run.Notes.Count > 0)
        {
            // Verification notes have only path and note columns, unlike the three-column file-set
            // notes.
            string[] noteColumns = ["Path", "Note"];
            ReportTable noteTable = new(noteColumns, [.. run.Notes.Select(n =>
                new ReportTableRow([n.Path, LibraryVerificationText.Describe(n)], null))]);
            sections.Add(new ReportSection("Notes", null, null, noteTable, []));
        }
        // The report carries only the displayed report data — no run timing, so
        // no Started/Finished/Duration property.
        ReportMetadata metadata = new(null, null, options.Generated, properties);
        return new ReportDocument("Library Verification", ReportKind.LibraryVerification, metadata, sections)
        { Footer = options.Footer };
    }

    /// <summary>
    /// Error and warning cells are blank for Unreadable and Missing libraries instead of showing 0;
    /// rows carry no status.
    /// </summary>
    private static ReportTableRow LibraryRow(LibraryVerification library) => new(
        new[]
        {
            LibraryVerificationText.State(library.State),
            library.Path,
            library.State is LibraryState.Unreadable or LibraryState.Missing
                ? string.Empty : Number(library.ErrorCount),
            library.State is LibraryState.Unreadable or LibraryState.Missing
                ? string.Empty : Number(library.WarningCount),
            LibraryVerificationText.FirstFinding(library)
        }, null);

    public static ReportDocument FullFile(DocumentComparison comparison, ReportOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        return Document(comparison, [.. Items(comparison.Root)], ReportKind.FullFile,
            "Full File Report", options);
    }

    public static ReportDocument FileChanges(DocumentComparison comparison, ReportOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        // Only Unchanged is excluded, so renamed items stay in the list even when their content
        // matches.
        List<(string Path, NodeComparison Node)> items =
            [.. Items(comparison.Root).Where(i => i.Node.Status != ChangeStatus.Unchanged)];
        return Document(comparison, items, ReportKind.FileChanges, "File Changes Report", options);
    }

    public static ReportDocument CurrentScript(
        DocumentComparison comparison, string nodeKey, ReportOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        ArgumentNullException.ThrowIfNull(nodeKey);
        List<(string Path, NodeComparison Node)> items = [.. Items(comparison.Root)];
        // Looks up by key first and falls back to display name, both case-insensitive; the first
        // hit in walk order wins, and only items passing the Items filter can be found.
        int index = items.FindIndex(i => Matches(i.Node.Key, nodeKey));
        if (index < 0)
        {
            index = items.FindIndex(i => Matches(i.Node.Name, nodeKey));
        }
        if (index < 0)
        {
            // Neither key nor name matched, so the report cannot be built.
            throw new ReportException($"No script named '{nodeKey}' in this compare.");
        }
        // Options are defaulted only after the lookup succeeds; this report has no summary table
        // and sets no Footer.
        options ??= ReportOptions.Default;
        (string path, NodeComparison node) = items[index];
        return new ReportDocument(
            "Current Script Report", ReportKind.CurrentScript, Metadata(comparison, [(path, node)], options),
            [ItemSection(comparison, path, node)]);
    }

    public static ReportDocument CurrentScript(
        DocumentComparison comparison, NodeComparison node, ReportOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(comparison);
        ArgumentNullException.ThrowIfNull(node);
        List<(string Path, NodeComparison Node)> items = [.. Items(comparison.Root)];
        // Matches by object identity, so a node from another comparison object, or one filtered
        // out by Items, throws even if its name matches.
        int index = items.FindIndex(candidate => ReferenceEquals(candidate.Node, node));
        if (index < 0)
        {
            throw new ReportException($"'{node.Name}' is not a source item in this compare.");
        }
        options ??= ReportOptions.Default;
        (string path, NodeComparison found) = items[index];
        return new ReportDocument("Current Script Report", ReportKind.CurrentScript,
            Metadata(comparison, [(path, found)], options), [ItemSection(comparison, path, found)]);
    }

    // A user-typed script name is compared the way Windows names are: letter
    // case never distinguishes two names, so "d_load" finds "D_Load" and vice
    // versa. Accented characters are not folded together — Ö and O are distinct.
    private static bool Matches(string candidate, string wanted) =>
        string.Equals(candidate, wanted, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Builds a summary table first, then one diff section per item in the same order as the table
    /// rows.
    /// </summary>
    private static ReportDocument Document(
        DocumentComparison comparison, IReadOnlyList<(string Path, NodeComparison Node)> items,
        ReportKind kind, string title, ReportOptions? options)
    {
        options ??= ReportOptions.Default;
        string[] columns = [.. ItemColumns];
        ReportTable table = new(columns, [.. items.Select(i => ItemRow(comparison, i.Path, i.Node))]);
        // Unlike the library builders, this document sets no Footer from the options.
        List<ReportSection> sections = new()
        {
            new ReportSection("Summary", null, null, table, [])
        };
        sections.AddRange(items.Select(i => ItemSection(comparison, i.Path, i.Node)));
        return new ReportDocument(title, kind, Metadata(comparison, items, options), sections);
    }

    private static ReportMetadata Metadata(
        DocumentComparison comparison, IReadOnlyList<(string Path, NodeComparison Node)> items,
        ReportOptions options)
    {
        // Counts are recomputed from the items passed in, so FileChanges and CurrentScript totals
        // describe only the items in that report.
        ChangeCounts counts = ChangeCounts.Of(items.Select(i => i.Node.Status));
        // File type is read from the new side; each diagnostic string becomes its own "Diagnostic"
        // property, placed before the caller's properties.
        List<ReportProperty> properties =
        [
            new("File type", comparison.New.FileType.ToString()),
            .. CountProperties(counts),
            .. comparison.Diagnostics.Select(d => new ReportProperty("Diagnostic", d)),
            .. options.Properties
        ];
        // Without caller labels, each side is labelled by its parsed object name, or "(unnamed)"
        // when that is null.
        return new ReportMetadata(options.OldLabel ?? Label(comparison.Old),
            options.NewLabel ?? Label(comparison.New), options.Generated, properties);
    }

    private static ReportTableRow ItemRow(DocumentComparison comparison, string path, NodeComparison node)
    {
        // ItemRow runs its own projection and diff; Document later calls ItemSection, which diffs
        // the same node again.
        LineDiffResult diff = SourceDiff(comparison, node);
        return new ReportTableRow(
            [ItemLabel(comparison, path, node), KindLabel(comparison, node), StatusLabel(node.Status),
             Number(diff.Added), Number(diff.Deleted), Number(diff.Modified)], node.Status);
    }

    private static string ItemLabel(DocumentComparison comparison, string path, NodeComparison node)
    {
        // Outside DataWindow files the full slash-joined path is the label.
        if (comparison.New.FileType != PbFileType.DataWindow && comparison.Old.FileType != PbFileType.DataWindow)
        {
            return path;
        }
        // Present the object and its selected band.
        if (node.Kind != NodeKind.DataWindowObject)
        {
            // Other DataWindow nodes use their bare name, without the path.
            return node.Name;
        }
        // For path "Bands / detail / emp_id (column)", the name becomes "emp_id", "Bands" is found
        // at index 1, and the label is "Detail band · emp_id"; if "Bands" is absent or last, only
        // the name is used.
        string controlName = DataWindowObjectName(node.Name);
        // Relies on the " / " separator that Descend uses to join path segments.
        string[] parts = path.Split(" / ");
        int band = Array.FindIndex(parts,
            part => string.Equals(part, "Bands", StringComparison.OrdinalIgnoreCase));
        return band < 0 || band + 1 >= parts.Length ? controlName : Title(parts[band + 1]) + " band · " + controlName;
    }

    private static string KindLabel(DocumentComparison comparison, NodeComparison node)
    {
        // DataWindow controls take their kind from the type suffix in their name rather than from
        // NodeKind.
        if ((comparison.New.FileType == PbFileType.DataWindow
                || comparison.Old.FileType == PbFileType.DataWindow)
            && node.Kind == NodeKind.DataWindowObject)
        {
            return DataWindowObjectKind(node.Name);
        }
        // Any kind not listed falls back to "Source item"; TypeDefinition reads "DataWindow
        // properties" whenever either side is a DataWindow file.
        return node.Kind switch
        {
            NodeKind.Root => "Object",
            NodeKind.Group => "Group",
            NodeKind.ExportHeader => "Export header",
            NodeKind.ForwardDeclarations => "Forward declarations",
            NodeKind.Prototypes => "Prototypes",
            NodeKind.ExternalFunctions => "External Functions",
            NodeKind.GlobalVariables => "Global variables",
            NodeKind.SharedVariables => "Shared variables",
            NodeKind.InstanceVariables => "Instance variables",
            NodeKind.TypeDefinition when comparison.New.FileType == PbFileType.DataWindow
                || comparison.Old.FileType == PbFileType.DataWindow => "DataWindow properties",
            NodeKind.TypeDefinition => "Type definition",
            NodeKind.GlobalDeclaration => "Global declaration",
            NodeKind.Function => "Function",
            NodeKind.Subroutine => "Subroutine",
            NodeKind.Event => "Event",
            NodeKind.OnScript => "Object lifecycle script",
            NodeKind.Control => "Control",
            NodeKind.StructureMember => "Structure member",
            NodeKind.Band => "Band",
            NodeKind.Table => "Data source",
            NodeKind.TableColumn => "Database column",
            NodeKind.KeyFeatures => "DataWindow overview",
            NodeKind.Element => "Element",
            NodeKind.IniSection => "INI section",
            NodeKind.JsFunction => "JavaScript function",
            NodeKind.ProjectEntry => "Project entry",
            NodeKind.TextBlock => "Text block",
            NodeKind.Resource => "Resource",
            NodeKind.Setting => "Setting",
            NodeKind.Library => "Library",
            NodeKind.Target => "Target",
            NodeKind.ProjectReference => "Project",
            NodeKind.Application => "Application",
            _ => "Source item"
        };
    }

    private static string DataWindowObjectName(string name)
    {
        // Strips one trailing " (type)" suffix: "emp_id (column)" gives "emp_id"; a name without a
        // closing parenthesis, or one starting with " (", is returned unchanged.
        int separator = name.LastIndexOf(" (", StringComparison.Ordinal);
        return separator > 0 && name.EndsWith(')') ? name[..separator] : name;
    }

    private static string DataWindowObjectKind(string name)
    {
        int separator = name.LastIndexOf(" (", StringComparison.Ordinal);
        // Takes the text between the last " (" and the final ")": "emp_id (Column)" yields
        // "Column", which matches "column" and becomes "Column control".
        string type = separator > 0 && name.EndsWith(')') ? name[(separator + 2)..^1] : string.Empty;
        // The lookup is case-insensitive, but an unknown type keeps its own casing apart from its
        // first letter, so "widget" gives "Widget control"; no suffix at all gives "DataWindow
        // control".
        return type.ToLowerInvariant() switch
        {
            "text" => "Text control",
            "column" => "Column control",
            "compute" => "Computed field",
            "line" => "Line",
            "bitmap" => "Bitmap",
            "button" => "Button",
            "graph" => "Graph",
            "groupbox" => "Group box",
            "ole" => "OLE control",
            "report" => "Nested report",
            "tableblob" => "TableBlob control",
            "" => "DataWindow control",
            _ => Title(type) + " control"
        };
    }

    /// <summary>
    /// Upper-cases only the first character and leaves the rest as given; an empty string comes
    /// back unchanged.
    /// </summary>
    private static string Title(string value) =>
        value.Length == 0 ? value : char.ToUpperInvariant(value[0]) + value[1..];

    /// <summary>
    /// The section is titled by the item path, prefers the new signature over the old, and holds a
    /// single unnamed diff block with every diff row and no table.
    /// </summary>
    private static ReportSection ItemSection(DocumentComparison comparison, string path, NodeComparison node) =>
        new(path, node.NewSignature ?? node.OldSignature, node.Status, null,
            [new ReportDiffBlock(null, ScriptLines(comparison, node))]);

    private static IReadOnlyList<ReportDiffLine> ScriptLines(DocumentComparison comparison, NodeComparison node)
    {
        LineDiffResult diff = SourceDiff(comparison, node);
        // Lifecycle frames are part of the projected source, not the formatter.
        // Export every real source line, source spacing, and attached comment.
        return [.. diff.Rows.Select(ToLine)];
    }

    private static LineDiffResult SourceDiff(DocumentComparison comparison, NodeComparison node)
    {
        SourceProjection p = SourceProjector.Project(comparison, node);
        // Both sides are tokenized with the new document's tokenizer and diffed under the
        // comparison's diff options.
        return LineDiffEngine.Diff(p.OldLines, p.NewLines, comparison.New.Tokenizer, comparison.Options.Diff);
    }

    /// <summary>
    /// Copies each diff row field for field; the Excluded flag needs the object initializer.
    /// </summary>
    private static ReportDiffLine ToLine(DiffRow row) =>
        new(row.Kind, row.OldLine, row.NewLine, row.OldText, row.NewText, row.OldRanges, row.NewRanges)
        { Excluded = row.Excluded };

    private static IEnumerable<(string Path, NodeComparison Node)> Items(NodeComparison root)
    {
        foreach ((string path, NodeComparison node) in Walk(root))
        {
            // A node is kept when at least one side has content and its visibility flag is not
            // explicitly false. The new side's flag is read first and the old side's only when
            // there is no new side; a null flag keeps the node.
            if ((node.Old?.HasContent == true || node.New?.HasContent == true)
                && (node.New?.IncludeInNavigationAndCounts
                    ?? node.Old?.IncludeInNavigationAndCounts) != false)
            {
                yield return (path, node);
            }
        }
    }

    private static IEnumerable<(string Path, NodeComparison Node)> Walk(NodeComparison root)
    {
        // Pre-order depth-first traversal: the root is yielded under its own name, but its
        // children start with an empty prefix, so the root name never appears in descendant paths.
        yield return (root.Name, root);
        foreach (NodeComparison child in root.Children)
        {
            foreach ((string path, NodeComparison node) in Descend(child, string.Empty))
            {
                yield return (path, node);
            }
        }
    }

    private static IEnumerable<(string Path, NodeComparison Node)> Descend(NodeComparison node, string prefix)
    {
        // A top-level child's path is just its name; deeper nodes join ancestor names with " / ",
        // for example "Bands / detail".
        string path = prefix.Length == 0 ? node.Name : prefix + " / " + node.Name;
        yield return (path, node);
        foreach (NodeComparison child in node.Children)
        {
            foreach ((string childPath, NodeComparison childNode) in Descend(child, path))
            {
                yield return (childPath, childNode);
            }
        }
    }

    /// <summary>
    /// Always yields the five counts in this order, placed between the mode or file type property
    /// and the caller's properties.
    /// </summary>
    private static IEnumerable<ReportProperty> CountProperties(ChangeCounts counts) =>
    [
        new("Items", Number(counts.Total)),
        new("New", Number(counts.New)),
        new("Modified", Number(counts.Modified)),
        new("Deleted", Number(counts.Deleted)),
        new("Unchanged", Number(counts.Unchanged))
    ];

    private static string Label(ParsedDocument document) => document.ObjectName ?? "(unnamed)";
    /// <summary>
    /// Invariant formatting, so 1200 prints as "1200" with no group separator on any locale.
    /// </summary>
    private static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Uses a 24-hour clock in the value's own offset, with no offset shown; null prints as an
    /// empty cell.
    /// </summary>
    private static string Timestamp(DateTimeOffset? value) => value?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>The stable English wording of a status, matching the command surface.</summary>
    public static string StatusLabel(ChangeStatus status) => status switch
    {
        ChangeStatus.New => "New",
        ChangeStatus.Modified => "Modified",
        ChangeStatus.Deleted => "Deleted",
        ChangeStatus.RenamedUnchanged => "Renamed",
        ChangeStatus.RenamedModified => "Renamed and modified",
        _ => "Unchanged"
    };
}
