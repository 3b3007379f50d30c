/*
 * Implements the info, list, export and extract commands over a PowerBuilder library container.
 * Each command opens the container through OpenContainer in a using declaration, so it is disposed
 * on return or on a throw, and picks entries by resolving an EntryAddress. Info and List gather
 * their values into one result record, then either hand it to the JSON writer or print text lines.
 * Export and Extract share WriteEntries, which selects, deduplicates and validates every entry and
 * destination before rendering each one as source or raw payload. Bad input surfaces as
 * ArgumentParseException, CliInputException or EntryNotFoundException, the last two carrying a
 * code and a hint.
 */
using System.Globalization;
using System.Security.Cryptography;
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Core.Pbl;

namespace PrineVik.Cli.Commands;

/// <summary>
/// Read-only commands over an open container: container info, the library list,
/// export (decompiled source) and extract (raw object contents).
/// </summary>
public static class ContainerCommands
{
    public static int Info(ArgumentList args, CliOutput output)
    {
        // The path is used as given rather than parsed as an entry address, so Info always
        // describes the whole container.
        var path = RequireSinglePath(args, "info");
        using var container = OpenContainer(path);
        var entries = container.SortedEntries;

        // Both the JSON and the text output come from this one record, so the two formats report
        // the same values.
        var result = new InfoResult(
            SchemaVersion: 1,
            Container: path,
            Flavour: container.Flavour.ToString().ToLowerInvariant(),
            FormatVersion: container.Header.Version,
            CreatedUtc: FormatUtc(container.Header.Created),
            Comment: container.Header.Comment,
            Embedded: container.IsEmbedded,
            ContainerStart: container.ContainerStart,
            FileSize: container.FileLength,
            EntryCount: entries.Count,
            Counts: new ContainerCounts(
                Source: entries.Count(e => e.Kind == PblEntryKind.Source),
                Compiled: entries.Count(e => e.Kind == PblEntryKind.Compiled),
                Resource: entries.Count(e => e.Kind == PblEntryKind.Resource)));

        if (output.IsJson)
        {
            output.Json(result, CliJsonContext.Default.InfoResult);
            return CommandCatalog.Success.Code;
        }

        output.Line($"Container      {path}");
        // The version range comes only from the flavour: Unicode prints "PB 10+", and every other
        // flavour prints "PB 5-9".
        output.Line($"Flavour        {result.Flavour} ({(container.Flavour == PblFlavour.Unicode ? "PB 10+" : "PB 5-9")})");
        output.Line($"Format version {result.FormatVersion}");
        output.Line($"Created (UTC)  {result.CreatedUtc}");
        output.Line($"File size      {result.FileSize:N0} bytes");
        if (container.IsEmbedded)
            output.Line($"Embedded at    0x{container.ContainerStart:X}");
        // An empty comment is left out of the text output, but the JSON record still carries it.
        if (result.Comment.Length > 0)
            output.Line($"Comment        {result.Comment}");
        output.Line($"Entries        {entries.Count} ({result.Counts.Source} source, {result.Counts.Compiled} compiled, {result.Counts.Resource} resource)");
        return CommandCatalog.Success.Code;
    }

    public static int List(ArgumentList args, CliOutput output)
    {
        var address = RequireSingleAddress(args, "list");
        var kind    = args.GetValue("kind");
        var withComments = args.HasFlag("comments");

        using var container = OpenContainer(address.ContainerPath);
        // ResolveSelection throws only for an exact entry name that matches nothing. A glob or a
        // bare container can give an empty list here.
        var selection = ResolveSelection(address, container);

        if (kind is not null)
        {
            // The kind is matched case-insensitively. An unknown kind fails only after the
            // container has been opened.
            var wanted = kind.ToLowerInvariant() switch
            {
                "source"   => PblEntryKind.Source,
                "compiled" => PblEntryKind.Compiled,
                "resource" => PblEntryKind.Resource,
                _ => throw new ArgumentParseException($"Unknown entry kind '{kind}'. Expected source, compiled or resource."),
            };
            selection = selection.Where(e => e.Kind == wanted).ToList();
        }

        var rows = new List<EntryDto>();
        foreach (var entry in selection)
        {
            string? comment = null;
            // An entry is read only when --comments is given and its recorded comment length is
            // nonzero, so a plain listing never loads entry bodies.
            if (withComments && entry.CommentLengthBytes > 0)
            {
                var loaded = container.ReadEntry(entry);
                comment = loaded.Comment;
            }
            rows.Add(new EntryDto(
                Name: entry.Name,
                Type: entry.TypeLabel,
                Kind: entry.Kind.ToString().ToLowerInvariant(),
                Size: entry.PayloadLength,
                CommentLength: entry.CommentLengthBytes,
                MtimeUtc: FormatUtc(entry.Modified),
                Comment: comment));
        }

        // JSON always carries the rows array, even when it is empty. Only the text path prints the
        // "No entries matched." message.
        if (output.IsJson)
        {
            output.Json(new ListResult(1, address.ContainerPath,
                container.Flavour.ToString().ToLowerInvariant(), rows.Count, rows),
                CliJsonContext.Default.ListResult);
            return CommandCatalog.Success.Code;
        }

        if (rows.Count == 0)
        {
            output.Line("No entries matched.");
            return CommandCatalog.Success.Code;
        }

        // Each row below must have as many cells as there are headers here: five with comments and
        // four without.
        var headers = withComments
            ? new[] { "NAME", "TYPE", "SIZE", "MODIFIED (UTC)", "COMMENT" }
            : ["NAME", "TYPE", "SIZE", "MODIFIED (UTC)"];
        // Sizes use the invariant culture, so 1234 prints as "1,234" on any locale. A null comment
        // becomes an empty cell.
        var tableRows = rows.Select(e => (IReadOnlyList<string>)(withComments
            ? new[] { e.Name, e.Type, e.Size.ToString("N0", CultureInfo.InvariantCulture), e.MtimeUtc, e.Comment ?? string.Empty }
            : new[] { e.Name, e.Type, e.Size.ToString("N0", CultureInfo.InvariantCulture), e.MtimeUtc })).ToList();

        output.Table(headers, tableRows);
        output.Line("");
        output.Line($"{rows.Count} entries.");
        return CommandCatalog.Success.Code;
    }

    public static int Export(ArgumentList args, CliOutput output) => WriteEntries(args, output, sourceExport: true);

    /// <summary>
    /// Extract writes the raw payload of every selected entry, whatever its kind.
    /// </summary>
    public static int Extract(ArgumentList args, CliOutput output) => WriteEntries(args, output, sourceExport: false);

    /// <summary>
    /// Writes every entry the addresses select into one flat directory, named
    /// after the entry, or a single entry to standard output.
    /// </summary>
    private static int WriteEntries(ArgumentList args, CliOutput output, bool sourceExport)
    {
        var verb = sourceExport ? "export" : "extract";
        // Index 0 is skipped. The first remaining value is the primary address, and any later
        // values are entry patterns.
        var positional = args.Positional.Skip(1).ToList();
        if (positional.Count == 0)
            throw new ArgumentParseException($"'{verb}' needs a container, e.g. {CliTool.Current.Name} {verb} ui.pbl");

        var primary = EntryAddress.Parse(positional[0]);
        // With no --out-dir or -d, files go to the current directory.
        var destination = args.GetValue("out-dir", "d") ?? ".";
        var toStdout    = args.HasFlag("stdout");
        var overwrite   = args.HasFlag("overwrite");

        // Raw object bytes cannot be mixed with JSON or with a --out target, so these conflicts
        // are refused before the container is opened.
        if (toStdout && output.IsJson)
            throw new ArgumentParseException("--stdout writes the object itself, not JSON; leave out --format json.");
        if (toStdout && args.GetValue("out", "o") is not null)
            throw new ArgumentParseException("--stdout writes the object to standard output; it cannot be used with --out.");

        using var container = OpenContainer(primary.ContainerPath);

        // A library named alone stands for all its entries only when no entry names follow it.
        var selected = primary.IsContainerEntry || positional.Count == 1 ? ResolveSelection(primary, container).ToList() : [];
        foreach (var extra in positional.Skip(1))
        {
            // Each extra pattern is resolved inside the primary's container, not read as an
            // address of its own.
            var address = new EntryAddress(primary.ContainerPath, extra);
            selected.AddRange(ResolveSelection(address, container));
        }

        // One entry can be reached by two patterns.
        selected = selected.DistinctBy(e => e.EntryOffset).OrderBy(e => e.Name, PblNameComparer.Instance).ToList();

        if (sourceExport)
        {
            // During an export, non-source entries are dropped and only reported as progress, so
            // they never cause a failure.
            var nonSource = selected.Where(e => e.Kind != PblEntryKind.Source).ToList();
            selected = selected.Where(e => e.Kind == PblEntryKind.Source).ToList();
            foreach (var skipped in nonSource)
                CliOutput.Progress($"skipping {skipped.Name}: not a source entry", output.Verbose);
        }

        // An empty selection still succeeds: nothing is written and the destination directory is
        // not created.
        if (selected.Count == 0)
        {
            if (output.IsJson)
                output.Json(new ExportResult(1, primary.ContainerPath, destination, 0, []),
                    CliJsonContext.Default.ExportResult);
            else
                output.Line("No entries matched.");
            return CommandCatalog.Success.Code;
        }

        if (toStdout)
        {
            // The count is checked after source filtering. A pattern matching one source entry
            // plus compiled entries still works with export --stdout.
            if (selected.Count != 1)
                throw new ArgumentParseException("--stdout requires exactly one entry to be selected.");

            EnsureComplete(container, selected[0]);
            var raw = Render(container, selected[0], sourceExport);
            // Bytes go straight to the standard output stream, bypassing CliOutput, so no text
            // encoding or formatting is applied.
            using var stdout = Console.OpenStandardOutput();
            stdout.Write(raw);
            stdout.Flush();
            return CommandCatalog.Success.Code;
        }

        // Validate every destination up front, so a refusal or a collision half
        // way through does not leave some files written and some not.
        var plan = new List<(PblEntry Entry, string Path)>();
        // The comparison ignores case, so two entries whose destination paths differ only by case
        // are refused as a collision.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in selected)
        {
            var path = Core.Hosting.OutputGuard.EntryDestination(destination, entry.Name);
            Core.Hosting.OutputGuard.EnsureDestination(path, [primary.ContainerPath]);

            if (!seen.Add(path))
                throw new IOException($"Library entries collide at output filename '{path}'.");

            // An existing file is refused unless --overwrite is given. Because this check runs
            // during planning, nothing has been written when it fires.
            if (File.Exists(path) && !overwrite)
                throw new CliInputException("FILE_EXISTS",
                    $"'{path}' already exists.", "Pass --overwrite to replace it.");

            // Completeness is also checked during planning, so one damaged entry stops the run
            // before any file exists.
            EnsureComplete(container, entry);
            plan.Add((entry, path));
        }

        // The directory is created only after every planned destination has passed its checks.
        Directory.CreateDirectory(destination);

        var written     = new List<WrittenFileDto>();
        foreach (var (entry, path) in plan)
        {
            var raw = Render(container, entry, sourceExport);
            File.WriteAllBytes(path, raw);
            CliOutput.Progress($"wrote {path} ({raw.Length} bytes)", output.Verbose);
            // The hash covers exactly the bytes written and is reported as 64 lower-case hex
            // characters.
            written.Add(new WrittenFileDto(entry.Name, path, raw.Length, Sha256(raw)));
        }

        if (output.IsJson)
        {
            output.Json(new ExportResult(1, primary.ContainerPath,
                destination, written.Count, written), CliJsonContext.Default.ExportResult);
        }
        else
        {
            foreach (var file in written)
                output.Line($"{file.Path}  ({file.Bytes:N0} bytes)");
            output.Line("");
            // A relative destination is resolved against the current directory for this message.
            output.Line($"{written.Count} files written to {Path.GetFullPath(destination)}.");
        }

        return CommandCatalog.Success.Code;
    }

    /// <summary>
    /// Reports an entry the container finds incomplete as an I/O error, before
    /// anything is written.
    /// </summary>
    private static void EnsureComplete(PblContainer container, PblEntry entry)
    {
        try
        {
            container.EnsureComplete(entry);
        }
        catch (PblException ex)
        {
            // The library's own message is kept as the error text, under the IO_ERROR code.
            throw new CliInputException("IO_ERROR",
                ex.Message, "Select the other entries by name, or repair the library in PowerBuilder.");
        }
    }

    /// <summary>Raw payload for an Extract, source for an Export.</summary>
    private static byte[] Render(PblContainer container, PblEntry entry, bool sourceExport) =>
        sourceExport ? PbExport.ExportSource(container, entry) : container.ReadPayload(entry);

    /// <summary>
    /// Resolves an address against an open container, treating "no match" as an
    /// error for an exact address but not for a glob.
    /// </summary>
    private static IReadOnlyList<PblEntry> ResolveSelection(EntryAddress address, PblContainer container)
    {
        var selection = address.Resolve(container);
        // Only an exact entry name that matches nothing is an error. A glob, or a bare container
        // with no entries, returns an empty list.
        if (address.IsContainerEntry && !address.IsGlob && selection.Count == 0)
            throw new EntryNotFoundException(address.EntryPattern!, address.ContainerPath);
        return selection;
    }

    /// <summary>Opens a container, translating the format error.</summary>
    private static PblContainer OpenContainer(string path)
    {
        // The folder refusal and the file check both run before any open attempt, so those cases
        // report their own messages rather than a format error.
        InputGuard.RefuseSolutionLibraryFolder(path, "NOT_A_CONTAINER");
        InputGuard.RequireFile(path, container: true);
        try
        {
            // Only PblException is translated into NOT_A_CONTAINER. Any other exception propagates
            // unchanged.
            return PblContainer.Open(path);
        }
        catch (PblException ex)
        {
            throw new CliInputException("NOT_A_CONTAINER",
                $"{path}: not a PowerBuilder library ({ex.Message}).",
                "Expected a .pbl, .pbd, or an .exe/.dll with an appended library.");
        }
    }

    private static string RequireSinglePath(ArgumentList args, string command)
    {
        // The container is the second positional value, after the command. Any further positional
        // values are ignored by this method.
        if (args.Positional.Count < 2)
            throw new ArgumentParseException($"'{command}' needs a container, e.g. {CliTool.Current.Name} {command} ui.pbl");
        return args.Positional[1];
    }

    private static EntryAddress RequireSingleAddress(ArgumentList args, string command) =>
        EntryAddress.Parse(RequireSinglePath(args, command));

    /// <summary>
    /// The value is converted to UTC and printed to whole seconds with a trailing Z. Fractional
    /// seconds are dropped.
    /// </summary>
    private static string FormatUtc(DateTimeOffset value) =>
        value.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

    private static string Sha256(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));
}

/// <summary>A condition this CLI reports with a specific code.</summary>
public sealed class CliInputException : Exception
{
    /// <summary>
    /// Code is a fixed identifier for the condition, and Hint is optional advice; neither is part
    /// of the message text.
    /// </summary>
    public CliInputException(string code, string message, string? hint = null) : base(message)
    {
        Code     = code;
        Hint     = hint;
    }

    public string Code { get; }

    public string? Hint { get; }
}

/// <summary>A named entry is not present in the container.</summary>
public sealed class EntryNotFoundException : Exception
{
    public EntryNotFoundException(string entry, string container)
        : base($"Entry '{entry}' not found in {container}.")
    {
    }

    /// <summary>
    /// This class derives from Exception directly, not from CliInputException, so it supplies its
    /// own fixed Code and Hint.
    /// </summary>
    public string Code => "ENTRY_NOT_FOUND";

    public string Hint => $"Run '{CliTool.Current.Name} list' on the container to see the entry names.";
}
