/*
 * Defines every command of the tool as option, positional and command DTOs, and derives help text
 * and option-name sets from them. Each per-command factory takes the executable name, so usage
 * lines show it, and returns a CommandDto built from literals or from the shared GlobalOptions,
 * NoiseOptions and SummaryOptions lists. FlagOptionNames and AcceptedOptionNames walk a CliTool's
 * commands to build case-insensitive sets of option spellings with their dashes removed.
 * RenderText prints either one command's detail or an overview of the whole tool. The factories
 * read the shared lists only when called, which is after the type initializer has set every
 * property, so those lists can be declared below the methods that use them.
 */
using System.Text;
using PrineVik.Cli.Json;
using PrineVik.Core.Parsing;

namespace PrineVik.Cli.CommandLine;

/// <summary>
/// The full prinevik command set, expressed as DTOs so that the text help and the
/// agent-readable <c>--format json</c> catalogue are generated from one source.
/// </summary>
public static class CommandCatalog
{
    public static IReadOnlyList<OptionDto> GlobalOptions { get; } =
    [
        new("--format", "Output format. 'json' is the machine-readable contract.",
            TakesValue: true, Default: "text", Values: ["text", "json"]),
        new("--out", "Write the payload to a file instead of stdout.", TakesValue: true, Aliases: ["-o"], ValueName: "<path>"),
        new("--quiet", "Suppress successful human-readable text on stdout; JSON, raw payloads, errors and --out files are unchanged. Overrides --verbose."),
        new("--verbose", "Report progress on stderr."),
        new("--help", "Show help for the command.", Aliases: ["-h", "-?"]),
        new("@<file>", "Read further arguments from a command file."),
    ];

    /// <summary>
    /// The tool argument only feeds the usage line; for example Info("prinevik") gives the usage
    /// "prinevik info &lt;container&gt;".
    /// </summary>
    public static CommandDto Info(string tool) => new(
        "info",
        "Show container metadata: flavour, version, comment and entry counts.",
        tool + " info <container>",
        [new PositionalDto("container", Required: true)]);

    /// <summary>
    /// The optional "!&lt;glob&gt;" suffix in the usage is the container!entry addressing that the
    /// overview help explains with a wildcard example.
    /// </summary>
    public static CommandDto List(string tool) => new(
        "list",
        "Enumerate the entries of a container.",
        tool + " list <container>[!<glob>]",
        [new PositionalDto("container", Required: true)],
        [
            new OptionDto("--kind", "Only list entries of this kind.", TakesValue: true, Values: ["source", "compiled", "resource"]),
            new OptionDto("--comments", "Include entry comments (reads every entry's data chain)."),
        ]);

    /// <summary>
    /// Export and Extract declare the same positionals and the same three options; only name,
    /// summary and usage differ, so a change to one usually belongs in both.
    /// </summary>
    public static CommandDto Export(string tool) => new(
        "export",
        "Export source entries as importable .sr* files.",
        tool + " export <container>[!<glob>] [entry...]",
        [
            new PositionalDto("container", Required: true),
            new PositionalDto("entry", Required: false, Repeated: true),
        ],
        [
            new OptionDto("--out-dir", "Directory to write files into. Default: current directory.", TakesValue: true, Default: ".", Aliases: ["-d"], ValueName: "<dir>"),
            new OptionDto("--stdout", "Write a single entry's bytes to stdout instead of to a file."),
            new OptionDto("--overwrite", "Overwrite existing files."),
        ]);

    /// <summary>
    /// Same option set as Export, including the "-d" alias and the "." default for --out-dir.
    /// </summary>
    public static CommandDto Extract(string tool) => new(
        "extract",
        "Extract raw entry payloads, including compiled objects and resources.",
        tool + " extract <container>[!<glob>] [entry...]",
        [
            new PositionalDto("container", Required: true),
            new PositionalDto("entry", Required: false, Repeated: true),
        ],
        [
            new OptionDto("--out-dir", "Directory to write files into. Default: current directory.", TakesValue: true, Default: ".", Aliases: ["-d"], ValueName: "<dir>"),
            new OptionDto("--stdout", "Write a single entry's bytes to stdout instead of to a file."),
            new OptionDto("--overwrite", "Overwrite existing files."),
        ]);

    /// <summary>
    /// The single path positional is both required and repeated, so at least one path is expected
    /// and any number may follow.
    /// </summary>
    public static CommandDto Validate(string tool) => new(
        "validate",
        "Check libraries for damage: files, folders, workspaces, targets, Solutions or projects.",
        tool + " validate <path>...",
        [new PositionalDto("path", Required: true, Repeated: true)],
        [
            new OptionDto("--no-chains", "Skip walking every entry's data chain."),
            new OptionDto("--no-bitmap", "Skip cross-checking the free bitmap."),
            new OptionDto("--output", "Also write the result as a report to this file.", TakesValue: true, ValueName: "<path>"),
            new OptionDto("--report-format", "The report's rendition: markdown, html or csv. Default: from the file name.",
                TakesValue: true, Values: ["markdown", "html", "csv"], ValueName: "<fmt>"),
        ]);

    /// <summary>
    /// Defaults are stored as text ("3", "0.5"), so they read the same in help and JSON; converting
    /// them to numbers is left to whatever consumes the options.
    /// </summary>
    public static CommandDto Compare(string tool) => new(
        "compare",
        "Compare two objects section by section, not line by line.",
        tool + " compare <old> <new>",
        [
            new PositionalDto("old", Required: true),
            new PositionalDto("new", Required: true),
        ],
        [
            new OptionDto("--context", "Context rows around each change. Default 3.", TakesValue: true, Default: "3", Aliases: ["-c"], ValueName: "<n>"),
            new OptionDto("--unified", "Emit a standard unified diff instead of the structured result."),
            new OptionDto("--all", "Include unchanged nodes, not only the changed ones."),
            new OptionDto("--ignore-whitespace", "Ignore all whitespace when comparing lines.", Aliases: ["-w"]),
            new OptionDto("--ignore-case", "Ignore letter case when comparing lines."),
            new OptionDto("--resync-threshold", "How alike two lines must be to count as modified rather than replaced. Default 0.5.",
                TakesValue: true, Default: "0.5", ValueName: "<0..1>"),
            new OptionDto("--inline", "Engine that highlights what changed inside a line.",
                TakesValue: true, Default: "token", Values: ["token", "character", "none"]),
            new OptionDto("--no-sync-names", "Do not pair a function whose signature changed but whose name did not."),
            new OptionDto("--detect", "Identify a mangled filename by first extension, or by export header or content signature.",
                TakesValue: true, Values: ["F", "H"]),
            new OptionDto("--no-normalise-case", "Keep DataWindow attribute and value case as written."),
            new OptionDto("--ignore-xml-attribute-order", "Sort XML attributes before comparing."),
            new OptionDto("--ignore-xml-namespaces", "Drop XML namespace declarations and prefixes."),
            new OptionDto("--ignore-xml-comments", "Drop XML comments."),
        ]);

    /// <summary>
    /// The options are spliced so their order is --mode, --changed-only, --pair, then the six noise
    /// options. SummaryOptions[0] must be --mode and Skip(1) must yield --pair, because help prints
    /// options in list order.
    /// </summary>
    public static CommandDto CompareLib(string tool) => new(
        "compare-lib",
        "Compare two libraries, folders or files object by object — the compare summary.",
        tool + " compare-lib <old> <new>",
        [
            new PositionalDto("old", Required: true),
            new PositionalDto("new", Required: true),
        ],
        [
            SummaryOptions[0],
            new OptionDto("--changed-only", "List only new, modified, deleted and renamed-modified objects."),
            ..SummaryOptions.Skip(1), // --pair
            ..NoiseOptions,
        ]);

    /// <summary>
    /// --output appears in the usage line but is declared as an ordinary option; nothing in this
    /// declaration marks it as required.
    /// </summary>
    public static CommandDto Merge3(string tool) => new(
        "merge3",
        "Three-way merge: apply every auto-mergeable change, report what conflicts.",
        tool + " merge3 <file1> <base> <file2> --output <merged>",
        [
            new PositionalDto("file1", Required: true),
            new PositionalDto("base", Required: true),
            new PositionalDto("file2", Required: true),
        ],
        [
            new OptionDto("--output", "Where to write the merged result.", TakesValue: true, ValueName: "<path>"),
            new OptionDto("--force-partial", "Write even with conflicts, taking the base for each one."),
            new OptionDto("--no-sync-names", "Do not pair a routine whose signature changed but whose name did not."),
            new OptionDto("--ignore-whitespace", "Ignore all whitespace when comparing lines: a change only in whitespace is not merged.", Aliases: ["-w"]),
            new OptionDto("--ignore-case", "Ignore letter case when comparing lines: a change only in case is not merged."),
            new OptionDto("--detect", "Identify a mangled filename by first extension, or by export header or content signature.",
                TakesValue: true, Values: ["F", "H"]),
        ]);

    /// <summary>
    /// The kinds list drives both the usage alternatives and the allowed values of the kind
    /// positional; for example SummaryReportKinds gives the usage "&lt;tool&gt; report
    /// &lt;summary|summary-changes&gt; &lt;old&gt; &lt;new&gt;".
    /// </summary>
    public static CommandDto Report(string tool, IReadOnlyList<string> kinds)
    {
        // Checked first because Contains, Count and string.Join below all dereference kinds.
        ArgumentNullException.ThrowIfNull(kinds);
        var options = new List<OptionDto>
        {
            new("--output", "Write to a file. Without it, text formats go to stdout.", TakesValue: true, ValueName: "<path>"),
            new("--report-format",
                "The rendition a reader gets; markdown for the summary kinds only. Default: from the file name, else html (json under --format json).",
                TakesValue: true, Values: ReportFormats, ValueName: "<fmt>"),
        };
        // An exact, case-sensitive match on "script" decides whether --node is offered, so
        // SummaryReportKinds (which lacks it) produces a report command with no --node option.
        if (kinds.Contains("script"))
            options.Add(new OptionDto("--node", "Which item a 'script' report covers.", TakesValue: true, ValueName: "<key>"));
        // Resulting order: --output, --report-format, --node when present, --mode, --pair, then
        // the noise options.
        options.AddRange(SummaryOptions);
        options.AddRange(NoiseOptions);

        // The summary line is chosen by count alone: a list the same length as AllReportKinds is
        // taken as the full set. A subset such as SummaryReportKinds (2 of 5) gets the "summary
        // comparison" wording.
        var summary = kinds.Count == AllReportKinds.Count
            ? "Render a comparison as a report: PDF, HTML, CSV, JSON, RTF or Markdown."
            : "Render a summary comparison as a report: PDF, HTML, CSV, JSON, RTF or Markdown.";
        return new CommandDto(
            "report",
            summary,
            tool + " report <" + string.Join('|', kinds) + "> <old> <new>",
            [
                new PositionalDto("kind", Required: true, Values: kinds),
                new PositionalDto("old", Required: true),
                new PositionalDto("new", Required: true),
            ],
            options);
    }

    /// <summary>
    /// Declares no options, so its detail help shows only usage, summary and the global options.
    /// </summary>
    public static CommandDto Check(string tool) => new(
        "check",
        "Report sources left broken — conflict markers, unclosed blocks, unreadable formats — never their text.",
        tool + " check <path>...",
        [new PositionalDto("path", Required: true, Repeated: true)]);

    /// <summary>
    /// Repeats several of Compare's switches verbatim rather than drawing on NoiseOptions, so their
    /// wording must be kept in step by hand.
    /// </summary>
    public static CommandDto Parse(string tool) => new(
        "parse",
        "Show how prinevik parses an object: its hierarchy of sections and scripts.",
        tool + " parse <file|container!entry>",
        [new PositionalDto("file", Required: true)],
        [
            new OptionDto("--lines", "Include each node's text, not just its structure."),
            new OptionDto("--detect", "Identify a mangled filename by first extension, or by export header or content signature.",
                TakesValue: true, Values: ["F", "H"]),
            new OptionDto("--no-normalise-case", "Keep DataWindow attribute and value case as written."),
            new OptionDto("--no-key-features", "Omit the derived DataWindow Overview."),
            new OptionDto("--ignore-xml-attribute-order", "Sort XML attributes before comparing."),
            new OptionDto("--ignore-xml-namespaces", "Drop XML namespace declarations and prefixes."),
            new OptionDto("--ignore-xml-comments", "Drop XML comments."),
        ]);

    /// <summary>
    /// The file positional is optional because --line can stand in for it. The --lang values are
    /// copied from ParserRegistry.LanguageNames each time this runs, so the catalogue follows
    /// whatever languages the registry holds.
    /// </summary>
    public static CommandDto Tokens(string tool) => new(
        "tokens",
        "Tokenize a file or a single line — the lexer behind colouring and token diffs.",
        tool + " tokens <file> | " + tool + " tokens --line \"<text>\" --lang <language>",
        [new PositionalDto("file", Required: false)],
        [
            new OptionDto("--line", "Tokenize this text instead of a file.", TakesValue: true, ValueName: "<text>"),
            new OptionDto("--lang", "The language to tokenise as; required with --line.",
                TakesValue: true, Values: ParserRegistry.LanguageNames.ToArray(), ValueName: "<language>"),
            new OptionDto("--detect", "Identify a mangled filename by first extension, or by export header or content signature.",
                TakesValue: true, Values: ["F", "H"]),
        ]);

    /// <summary>
    /// Both positionals are optional: no action, "status", "activate &lt;key&gt;" or "deactivate",
    /// as the usage line shows.
    /// </summary>
    public static CommandDto License(string tool) => new(
        "license",
        "Show, activate or deactivate this machine's licence. Needs no licence itself.",
        tool + " license [status|activate <key>|deactivate]",
        [
            new PositionalDto("action", Required: false, Values: ["status", "activate", "deactivate"]),
            new PositionalDto("key", Required: false),
        ],
        [
            new OptionDto("--take-over", "Activate: move the licence here when it is active on another machine."),
            new OptionDto("--label", "Activate: a name of your choosing for this machine, shown instead of dates.",
                TakesValue: true, ValueName: "<text>"),
        ]);

    public static CommandDto Schema(string tool) => new(
        "schema",
        "List the published JSON schemas, or print one.",
        tool + " schema [name]",
        [new PositionalDto("name", Required: false)]);

    public static CommandDto Help(string tool) => new(
        "help",
        "Show usage. With --format json, emit the full command catalogue.",
        tool + " help [command]",
        [new PositionalDto("command", Required: false)]);

    /// <summary>
    /// The spelling of any flag this executable accepts, without its dashes.
    /// </summary>
    public static IReadOnlySet<string> FlagOptionNames(CliTool tool)
    {
        // Takes options that take no value, from the globals and every command of the tool, and
        // keeps only spellings that begin with a dash. For example, --ignore-whitespace with alias
        // -w contributes "ignore-whitespace" and "w". The set ignores case, so a flag declared by
        // several commands, such as --overwrite, is stored once.
        ArgumentNullException.ThrowIfNull(tool);
        var flags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        IEnumerable<OptionDto> options = GlobalOptions.Concat(tool.Commands.SelectMany(command => command.Options));
        foreach (OptionDto option in options)
        {
            if (!option.TakesValue)
                foreach (string spelling in option.Spellings.Where(spelling => spelling.StartsWith('-')))
                    flags.Add(spelling.TrimStart('-'));
        }
        // Added unconditionally, so "?" is present whatever the --help entry's spellings turn out
        // to be.
        flags.Add("?");
        return flags;
    }

    /// <summary>
    /// The spelling of every global option, without its dashes, together with
    /// every option the resolved command accepts; only the global ones when the
    /// command did not resolve.
    /// </summary>
    public static IReadOnlySet<string> AcceptedOptionNames(CliTool tool, string command)
    {
        ArgumentNullException.ThrowIfNull(tool);
        // Every spelling of every option counts here, whether or not it takes a value. TrimStart
        // strips all leading dashes, so "--out" becomes "out" and "-o" becomes "o".
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "format",
            "out",
            "o",
            "quiet",
            "verbose",
            "help",
            "h",
            "?",
        };
        // An unrecognised command name leaves only the hard-coded global names, so no
        // command-specific option is accepted.
        CommandDto? found = tool.Find(command);
        if (found is null)
            return names;

        foreach (OptionDto option in found.Options)
            foreach (string spelling in option.Spellings)
                names.Add(spelling.TrimStart('-'));
        return names;
    }

    /// <summary>
    /// Human-readable help for either the whole tool or a single command.
    /// </summary>
    public static string RenderText(CliTool tool, string? command = null)
    {
        ArgumentNullException.ThrowIfNull(tool);
        var sb = new StringBuilder();
        // Detail help is given only when a command name is supplied and resolves; an unknown name
        // falls through to the whole-tool overview instead of raising an error.
        if (command is not null && tool.Find(command) is { } found)
        {
            sb.Append("Usage: ").AppendLine(found.Usage);
            sb.AppendLine().AppendLine(found.Summary);
            if (found.Options.Count > 0)
            {
                sb.AppendLine().AppendLine("Options:");
                // PadRight(34) puts every description in one column; it never truncates, so a name
                // of 34 characters or more would push its description right.
                foreach (OptionDto o in found.Options)
                    sb.Append("  ").Append(o.Name.PadRight(34)).AppendLine(o.Description);
            }
            sb.AppendLine().AppendLine("Global options:");
            foreach (OptionDto o in GlobalOptions)
                sb.Append("  ").Append(o.Name.PadRight(34)).AppendLine(o.Description);
            return sb.ToString();
        }

        // Overview layout: title, generic usage, commands, global options, the entry-addressing
        // note, exit codes, then a pointer to per-command help and the JSON catalogue.
        sb.AppendLine(tool.Title);
        sb.AppendLine();
        sb.Append("Usage: ").Append(tool.Name).AppendLine(" <command> [arguments] [options]");
        sb.AppendLine();
        sb.AppendLine("Commands:");
        foreach (CommandDto c in tool.Commands)
            sb.Append("  ").Append(c.Name.PadRight(12)).AppendLine(c.Summary);
        sb.AppendLine();
        sb.AppendLine("Global options:");
        foreach (OptionDto o in GlobalOptions)
            sb.Append("  ").Append(o.Name.PadRight(34)).AppendLine(o.Description);
        sb.AppendLine();
        sb.AppendLine("Entries inside a library are addressed as <container>!<entry>, and the entry");
        sb.Append("part accepts * and ? wildcards, for example:  ").Append(tool.Name).AppendLine(" list ui.pbl!*.srw");

        sb.AppendLine();
        sb.AppendLine("Exit codes:");
        // Exit codes come from the tool passed in, not from the static ExitCodeDto properties
        // below, so only codes the tool lists are printed.
        foreach (ExitCodeDto code in tool.ExitCodes)
            sb.Append("  ").Append(code.Code).Append("  ").AppendLine(code.Meaning);

        sb.AppendLine();
        sb.Append("Run '").Append(tool.Name).AppendLine(" help <command>' for command detail, or add --format json for the");
        sb.AppendLine("machine-readable command catalogue.");
        return sb.ToString();
    }

    /// <summary>
    /// Report compares a list's count against this one's five entries to choose the wording of its
    /// summary, so adding a kind changes which lists count as full.
    /// </summary>
    public static IReadOnlyList<string> AllReportKinds { get; } =
        ["summary", "summary-changes", "full", "changes", "script"];

    /// <summary>
    /// Lacks "script", so a report command built from this list gets no --node option.
    /// </summary>
    public static IReadOnlyList<string> SummaryReportKinds { get; } = ["summary", "summary-changes"];

    /// <summary>
    /// Supplied as the allowed values of --report-format in Report; the order here is the order
    /// shown in help and JSON.
    /// </summary>
    public static IReadOnlyList<string> ReportFormats { get; } =
        ["pdf", "html", "csv", "json", "rtf", "markdown"];

    /// <summary>
    /// Shared by CompareLib and Report. Compare and Merge3 write the same switches out separately,
    /// so editing a description here does not change theirs.
    /// </summary>
    private static IReadOnlyList<OptionDto> NoiseOptions { get; } =
    [
        new("--ignore-whitespace", "Ignore all whitespace when comparing lines.", Aliases: ["-w"]),
        new("--ignore-case", "Ignore letter case when comparing lines."),
        new("--no-normalise-case", "Keep DataWindow attribute and value case as written."),
        new("--ignore-xml-attribute-order", "Sort XML attributes before comparing."),
        new("--ignore-xml-namespaces", "Drop XML namespace declarations and prefixes."),
        new("--ignore-xml-comments", "Drop XML comments."),
    ];

    /// <summary>
    /// CompareLib splices this list by position, taking index 0 and then Skip(1), so inserting an
    /// entry ahead of --mode or --pair changes which option lands before --changed-only.
    /// </summary>
    private static IReadOnlyList<OptionDto> SummaryOptions { get; } =
    [
        new("--mode", "How thoroughly each object is checked. Default parsed.",
            TakesValue: true, Default: "parsed", Values: ["parsed", "binary", "metadata"]),
        new("--pair", "Pair two differently named rows as a rename: by object name, or by address when two inputs share the name. Repeatable.",
            TakesValue: true, ValueName: "<old=new>"),
    ];

    /// <summary>
    /// Codes run from 0 to 5; the help text prints only those the tool's own ExitCodes list
    /// contains.
    /// </summary>
    public static ExitCodeDto Success { get; } = new(0, "Success; for compares, no differences; for check, nothing noticed");
    public static ExitCodeDto Differences { get; } = new(1, "Compares: differences found. Validate: warnings only. Check: findings");
    public static ExitCodeDto InvalidInput { get; } = new(2, "Invalid input, missing file or entry, or bad arguments");
    public static ExitCodeDto Conflicts { get; } = new(3, "Three-way merge left conflicts");
    public static ExitCodeDto Internal { get; } = new(4, "Internal error");
    public static ExitCodeDto LicenceRequired { get; } = new(5, "No valid licence");
}
