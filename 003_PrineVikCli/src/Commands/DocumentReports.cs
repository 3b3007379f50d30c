using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Core.Compare;
using PrineVik.Core.Parsing;
using PrineVik.Core.Pbl;
using PrineVik.Core.Reporting;

namespace PrineVik.Cli.Commands;

/// <summary>
/// The report kinds that compare two objects, one per side.
/// </summary>
/// <remarks>
/// These take two addresses rather than a library.
/// </remarks>
public static class DocumentReports
{
    /// <summary>Where a side gave no entry, pointing the caller at the command that takes libraries.</summary>
    private static string ReportInstead => $"run '{CliTool.Current.Name} report summary' for a report over a library";

    /// <summary>
    /// Handles <c>full</c>, the two sides' scripts as they are, <c>script</c> together with
    /// the one object in it named by <c>--node</c>, and the file changes for any other kind.
    /// </summary>
    public static ReportDocument Build(ArgumentList args, string kind, ReportOptions options)
    {
        // Positionals 2 and 3 are the two sides; this method does not check that both are present.
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(options);

        // The two sides are taken while they are still addresses, so a library given for one of
        // them is named rather than failing later with a file that cannot be found.
        var left  = EntryAddress.Parse(InputGuard.RequireObject(args.Positional[2], ReportInstead));
        var right = EntryAddress.Parse(InputGuard.RequireObject(args.Positional[3], ReportInstead));

        // Both sides are resolved, and a library given as either side refused, before any
        // comparison starts.
        var comparison = FileSetComparer.CompareTargets(
            Target(left, kind), Target(right, kind),
            CompareArguments.ParserOptions(args), CompareArguments.CompareOptionsFrom(args));

        // The document names each side by its address, which is what an entry in another
        // library is called by.
        options = options with { OldLabel = left.ToString(), NewLabel = right.ToString() };

        // Any kind other than full or script falls through to the file-changes report.
        return kind switch
        {
            "full"   => ReportBuilder.FullFile(comparison, options),
            "script" => ReportBuilder.CurrentScript(comparison,
                            args.GetValue("node") ?? throw new ArgumentParseException("A script report needs --node <key>."),
                            options),

            _ => ReportBuilder.FileChanges(comparison, options),
        };
    }

    /// <summary>
    /// Names the one entry a document report reads from a container, or reads a file directly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A container has to be opened to say which entry its address selects.
    /// </para>
    /// <para>
    /// A pattern that selects more than one entry is refused.
    /// </para>
    /// </remarks>
    private static CompareTarget Target(EntryAddress address, string kind)
    {
        // The file must exist whether it is a container or a plain source file; it need not be a
        // container here.
        InputGuard.RequireFile(address.ContainerPath, container: false);

        // An address with no entry part is compared as a file directly, without opening a
        // container.
        if (!address.IsContainerEntry)
            return new CompareTarget(address.ContainerPath);

        PblContainer container;
        try
        {
            container = PblContainer.Open(address.ContainerPath);
        }
        catch (PblException ex)
        {
            throw new CliInputException("NOT_A_CONTAINER",
                $"{address.ContainerPath}: not a PowerBuilder library ({ex.Message}).", null);
        }

        // The container is disposed once the entry's name is known; the comparison reopens it
        // through the target's path.
        using (container)
        {
            var selected = address.Resolve(container);

            // This address names an object, so a miss is an error.
            if (selected.Count == 0)
                throw new EntryNotFoundException(address.EntryPattern!, address.ContainerPath);

            // More than one object has no document to show a side for.
            if (selected.Count > 1)
                throw new ArgumentParseException(
                    $"'{address}' selects {selected.Count} entries; a {kind} report takes one.");

            // The name as the container lists it, so the label is the object's own.
            return new CompareTarget(address.ContainerPath, selected[0].Name);
        }
    }
}
