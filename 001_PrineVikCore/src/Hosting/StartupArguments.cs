using PrineVik.Core.Parsing;

namespace PrineVik.Core.Hosting;

/// <summary>
/// The command line PrineVik is started with, and what it makes of it.
///
/// A switch begins with a hyphen, or with a slash where the token cannot be a path:
/// <c>-Mode TwoWay</c>, <c>-File1 old.sru</c>. An argument that is not a switch is a file
/// name and is remembered, so two bare names compare one with the other and one bare name
/// loads a saved selection.
///
/// A switch it does not recognise is ignored rather than refusing to start at all, because
/// a client that starts this program may hand it arguments of its own. A switch it does
/// recognise and cannot use - an unknown <c>-Mode</c>, a missing value - is reported, and
/// nothing is opened.
///
/// A token beginning with an at-sign names a command file, whose arguments are read where
/// the token stands.
/// </summary>
public sealed record StartupArguments
{
    /// <summary>A nesting bound, so a command file which names itself cannot loop forever.</summary>
    private const int MaxCommandFileDepth = 5;

    /// <summary>
    /// With no -Mode given this stays at its default; two or one bare file names then choose TwoWay
    /// or LoadFile after the loop.
    /// </summary>
    public StartupMode Mode { get; init; }

    /// <summary>The file being compared, or the one being loaded. <c>-File1</c>.</summary>
    public string? File1 { get; init; }

    /// <summary>The other file.</summary>
    public string? File2 { get; init; }

    /// <summary>The common base, for a three-way compare. <c>-Base</c>.</summary>
    public string? Base { get; init; }

    /// <summary>Where the merged result is to be saved. <c>-Save</c>.</summary>
    public string? SaveAs { get; init; }

    /// <summary>The selection to load, for <see cref="StartupMode.LoadFile"/>.</summary>
    public string? SelectionFile { get; init; }

    /// <summary>
    /// <c>-SDI</c>: a single-document compare, rather than the whole studio.
    /// </summary>
    public bool Sdi { get; init; }

    /// <summary><c>-Detect F</c> or <c>-Detect H</c>.</summary>
    public DetectMode Detect { get; init; }

    public bool ShowHelp { get; init; }

    /// <summary>Anything written here is printed, and nothing is opened when it is non-empty.</summary>
    public IReadOnlyList<StartupError> Errors { get; init; } = [];

    /// <summary>
    /// The name of a workspace or a target that was given behind an at-sign and so was not
    /// read as a command file.
    ///
    /// It is remembered rather than reported in <see cref="Errors"/>, because the same file
    /// named as a plain argument must still open; a caller decides what to do about it.
    ///
    /// <c>null</c> when no such file was named.
    /// </summary>
    public string? RefusedCommandFile { get; init; }

    public static string HelpText => """
        prinevik — PowerBuilder compare and merge

        Usage:
          prinevik.exe [-Mode LoadFile|TwoWay|ThreeWay] [-File1 <path>] [-File2 <path>]
                      [-Base <path>] [-Save <path>] [-SDI] [-Detect F|H]
                      [--portable] [-Help]
          prinevik.exe <old> <new>
          prinevik.exe @<file>

        -Mode      LoadFile loads a saved file selection; TwoWay compares File1 with File2;
                   ThreeWay compares File1 and File2 against Base.
        -File1     First (old) file, or the first changed file in a three-way compare.
        -File2     Second (new) file, or the second changed file in a three-way compare.
                   In a two-way compare either may be a folder: the two are then summarised
                   object by object, as a File Selection holding them would be.
        -Base      Common base file for a three-way compare.
        -Save      Preset the filename the merged result is saved to.
        -SDI       Open a single compare window instead of the full studio.
        -Detect    F: take the object type from the first extension in the filename.
                   H: read the $PBExportHeader$ line inside the file, or how a
                   PowerBuilder 2025 Solution source, which has none, opens.
        @<file>    Read further arguments from a command file and use them at that point in
                   the command line. Write them as you would type them: separated by spaces,
                   over as many lines as you like, quoting any path that contains spaces.
                   Blank lines, and lines beginning with # or ;, are ignored. A command file
                   may name another. A relative name is looked for in the current folder
                   first, then in the command file folder set in Options.
        --portable Keep the settings next to the executable instead of in your profile.

        A switch prinevik does not recognise at all is ignored, so a source-control client may
        pass arguments of its own. A switch it does recognise and cannot use — an unknown
        -Mode or -Detect, a missing value, a command file that cannot be read — is reported
        and nothing is opened.

        For headless and scripted use, see the prinevik-cli command-line tool.
        """;

    /// <summary>
    /// Reads <paramref name="args"/>, with every command file they name read in its place.
    /// </summary>
    /// <remarks>
    /// <paramref name="commandFileFolder"/> is the folder PrineVik's own command file folder
    /// setting names, and is tried only for a relative name that is not found in the
    /// current folder.
    /// </remarks>
    public static StartupArguments Parse(IReadOnlyList<string> args, string? commandFileFolder = null)
    {
        ArgumentNullException.ThrowIfNull(args);

        // Recorded in expanded order, so -Mode TwoWay and -File1 given before the command
        // file precede what it reads, and what follows it overrides what it started.
        var result = new StartupArguments();
        var positional = new List<string>();

        // The arguments as they stand once every command file has been opened where the
        // command line names one. Expanding up front lets everything else below read one
        // ordinary list, however many files the arguments were spread over.
        var expanded = new List<string>();
        var refusedCommandFiles = new List<string>();
        var errors = new List<StartupError>();
        Expand(args, commandFileFolder, expanded, refusedCommandFiles, errors, depth: 0);
        if (refusedCommandFiles.Count > 0)
        {
            // Only the first refused name is kept, though every one was collected.
            result = result with { RefusedCommandFile = refusedCommandFiles[0] };
        }

        // The position of the last switch this does not recognise. The word right after one
        // is taken as its value rather than as a file name, unless it looks like a file to
        // open.
        int valueOfPrecedingSwitch = -1;

        for (var i = 0; i < expanded.Count; i++)
        {
            var arg = expanded[i];

            // The argument after this one, taken as its value: none when there is nothing
            // more, or when what follows is itself a switch.
            string? Next()
            {
                if (i + 1 >= expanded.Count)
                {
                    return null;
                }

                // A switch right after one that wants a value is left for the loop to read, so
                // "-File1 -SDI" reports a missing value rather than taking -SDI as the path.
                if (LooksLikeSwitch(expanded[i + 1]))
                {
                    return null;
                }

                // Advancing i here consumes the value, so the loop does not read it again as a
                // file name or a switch.
                return expanded[++i];
            }

            // A switch that asks for a value and is given none is reported.
            string? Value()
            {
                var value = Next();
                if (value is not null)
                {
                    return value;
                }

                errors.Add(new StartupError(StartupProblem.MissingValue, arg, null));
                return null;
            }

            if (arg.Length == 0)
            {
                continue;
            }

            if (!LooksLikeSwitch(arg))
            {
                // Only the word straight after an unrecognised switch is skipped, and only when it
                // does not look like something to open: "-X foo" drops foo, while "-X old.sru"
                // keeps old.sru as a file name.
                if (i == valueOfPrecedingSwitch + 1 && !SupportedInputs.LooksLikeInput(arg))
                {
                    // The value of a switch this does not recognise, and nothing to open.
                    continue;
                }

                positional.Add(arg);
                continue;
            }

            // The first character is cut off whichever it is, so "-Mode" and "/Mode" both compare
            // as "mode", whatever their case.
            switch (arg[1..].ToLowerInvariant())
            {
                // "--portable" reaches here as "-portable", and "/portable" as "portable".
                case "portable" or "-portable":
                    // Accepted here only so that it is not treated as an unrecognised switch,
                    // which would make the next word its value.
                    break; // Read by WantsPortableSettings before the settings are opened.

                case "help" or "?" or "h":
                    result = result with { ShowHelp = true };
                    break;

                case "sdi":
                    result = result with { Sdi = true };
                    break;

                case "mode":
                    if (Value() is { } mode)
                    {
                        if (ParseMode(mode) is { } parsed)
                        {
                            result = result with { Mode = parsed };
                        }
                        else
                        {
                            errors.Add(new StartupError(StartupProblem.UnknownValue, arg, mode));
                        }
                    }

                    break;

                case "file1":
                    if (Value() is { } file1)
                    {
                        result = result with { File1 = file1 };
                    }

                    break;

                case "file2":
                    if (Value() is { } file2)
                    {
                        result = result with { File2 = file2 };
                    }

                    break;

                case "base":
                    if (Value() is { } @base)
                    {
                        result = result with { Base = @base };
                    }

                    break;

                case "save":
                    if (Value() is { } save)
                    {
                        result = result with { SaveAs = save };
                    }

                    break;

                case "detect":
                    if (Value() is { } detect)
                    {
                        if (ParseDetect(detect) is { } detectMode)
                        {
                            result = result with { Detect = detectMode };
                        }
                        else
                        {
                            errors.Add(new StartupError(StartupProblem.UnknownValue, arg, detect));
                        }
                    }

                    break;

                default:
                    // Not PrineVik's. A client already started this way hands it whatever
                    // it wants, and refusing to open is worse than opening without it.
                    valueOfPrecedingSwitch = i;
                    break;
            }
        }

        // The two unswitched arguments of a compare are the files compared.
        // Only where no switch has already said which file is which.
        if (result.Mode == StartupMode.None && positional.Count >= 2 && result.File1 is null
            && result.File2 is null)
        {
            result = result with { Mode = StartupMode.TwoWay, File1 = positional[0], File2 = positional[1] };
        }
        else if (result.Mode == StartupMode.None && positional.Count == 1 && result.File1 is null
            && result.File2 is null)
        {
            result = result with { Mode = StartupMode.LoadFile, SelectionFile = positional[0] };
        }
        else if (result.Mode == StartupMode.LoadFile && result.SelectionFile is null
            && positional.Count > 0)
        {
            result = result with { SelectionFile = positional[0] };
        }

        // Whatever the chosen mode cannot do without, and was not given, is reported too.
        errors.AddRange(Incomplete(result));

        // Errors from expansion, from the loop and from Incomplete appear in that order, because
        // one list gathers them all.
        return result with { Errors = errors };
    }

    /// <summary>
    /// What is missing of what the mode given will not do without. Reported, and nothing
    /// opened, rather than a window opened that cannot be told what to compare or load.
    /// </summary>
    /// <remarks>
    /// Absent is reported, empty is not: only a value that was never given counts as
    /// missing.
    /// </remarks>
    private static IEnumerable<StartupError> Incomplete(StartupArguments result)
    {
        if (result.ShowHelp)
        {
            // A request for the help text needs nothing else of the arguments.
            yield break;
        }

        // Null means never given; an empty path still counts as given here.
        var bothSides = result.File1 is not null && result.File2 is not null;
        var oneSide = result.File1 is not null || result.File2 is not null;

        if (result.Mode == StartupMode.ThreeWay && result.Base is null)
        {
            yield return new StartupError(StartupProblem.MissingBase, "-Base", null);
        }

        if (result.Mode is StartupMode.TwoWay or StartupMode.ThreeWay && !bothSides)
        {
            yield return new StartupError(StartupProblem.MissingFiles, "-File1", null);
        }
        else if (result.Mode == StartupMode.Studio && oneSide && !bothSides)
        {
            yield return new StartupError(StartupProblem.MissingFiles, "-File1", null);
        }

        if (result.Mode == StartupMode.LoadFile && result.SelectionFile is null)
        {
            yield return new StartupError(StartupProblem.MissingSelection, "-Mode LoadFile", null);
        }

        if (result.Mode == StartupMode.ThreeWay)
        {
            foreach (var (name, path) in new[]
            {
                ("-File1", result.File1),
                ("-Base", result.Base),
                ("-File2", result.File2),
            })
            {
                // A three-way compare is of files: a folder on any side is reported.
                if (path is not null && Directory.Exists(path))
                {
                    yield return new StartupError(StartupProblem.FolderInThreeWay, name, path);
                }
            }
        }
    }

    /// <summary>
    /// Every argument with each command file it names replaced by what it says, at the
    /// point the name stood.
    /// </summary>
    private static void Expand(
        IReadOnlyList<string> args,
        string? commandFileFolder,
        List<string> output,
        List<string> refusedCommandFiles,
        List<StartupError> errors,
        int depth)
    {
        foreach (var arg in args)
        {
            // A lone "@" is passed on as an ordinary argument, not read as a command file.
            if (arg.Length > 1 && arg[0] == '@')
            {
                // Beyond the nesting bound a command file is skipped.
                if (depth >= MaxCommandFileDepth)
                {
                    continue;
                }

                // A workspace or a target behind an at-sign is not read as a command file.
                if (SupportedInputs.IsRefusedAsCommandFile(arg[1..]))
                {
                    // Kept rather than reported: a plain argument naming the same file opens,
                    // and a caller says what to do about a refusal it must answer.
                    refusedCommandFiles.Add(arg[1..]);
                    continue;
                }

                // Each nested file's tokens are expanded in turn, so a file it names is read in
                // place at depth + 1.
                Expand(ReadCommandFile(arg[1..], commandFileFolder, errors), commandFileFolder,
                    output, refusedCommandFiles, errors, depth + 1);
                continue;
            }

            output.Add(arg);
        }
    }

    /// <summary>
    /// The tokens in one: separated by whitespace, each of them an argument as it would
    /// have been typed, and spreading over as many lines as wanted.
    /// </summary>
    /// <remarks>
    /// A token may be quoted, and a path with spaces must be, or it is broken at them. A
    /// quote reaches no further than the end of its line. Blank lines, and lines beginning
    /// with # or ;, are skipped.
    /// </remarks>
    private static IReadOnlyList<string> ReadCommandFile(
        string path, string? commandFileFolder, List<StartupError> errors)
    {
        string[] lines;

        try
        {
            // A file that cannot be found is reported like one that cannot be read.
            var file = Resolve(path, commandFileFolder);
            if (file is null)
            {
                errors.Add(new StartupError(StartupProblem.CommandFileUnreadable, "@" + path, path));
                return [];
            }

            // Resolve runs inside the try because Path.GetFullPath can throw for a malformed name;
            // that is reported like an unreadable file.
            lines = File.ReadAllLines(file);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or ArgumentException or NotSupportedException or System.Security.SecurityException)
        {
            errors.Add(new StartupError(StartupProblem.CommandFileUnreadable, "@" + path, path));
            return [];
        }

        var arguments = new List<string>();
        foreach (var raw in lines)
        {
            var line = raw.TrimStart();
            // Only a line whose first non-blank character is # or ; is skipped; a # later in a
            // line is part of a token.
            if (line.Length == 0 || line[0] is '#' or ';')
            {
                continue;
            }

            Tokenize(line, arguments);
        }

        return arguments;
    }

    /// <summary>
    /// The one file an @ name names: where it stands, failing that in the configured command
    /// file folder for a relative name, and otherwise nowhere.
    /// </summary>
    private static string? Resolve(string path, string? commandFileFolder)
    {
        if (path.Length == 0)
        {
            return null;
        }

        // The current folder first, and the configured one only where the name gives no
        // root of its own.
        var inCurrent = Path.GetFullPath(path);
        if (File.Exists(inCurrent))
        {
            return inCurrent;
        }

        // A rooted name that is not found is not looked for in the configured folder.
        if (Path.IsPathRooted(path) || string.IsNullOrWhiteSpace(commandFileFolder))
        {
            return null;
        }

        var inSettingsFolder = Path.Combine(commandFileFolder, path);
        return File.Exists(inSettingsFolder) ? inSettingsFolder : null;
    }

    private static void Tokenize(string line, List<string> arguments)
    {
        var i = 0;
        while (i < line.Length)
        {
            while (i < line.Length && char.IsWhiteSpace(line[i]))
            {
                i++;
            }

            if (i >= line.Length)
            {
                break;
            }

            if (line[i] == '"')
            {
                // Quotes cannot be escaped; a token ends at the next quote, and "" gives an empty
                // argument, which Parse later skips.
                var close = line.IndexOf('"', i + 1);
                if (close < 0)
                {
                    // An opening quote without its close: the rest of the line is the one
                    // argument.
                    arguments.Add(line[(i + 1)..]);
                    break;
                }

                arguments.Add(line[(i + 1)..close]);
                // Text straight after a closing quote starts a new token: "a"b gives a and b.
                i = close + 1;
            }
            else
            {
                var start = i;
                while (i < line.Length && !char.IsWhiteSpace(line[i]))
                {
                    i++;
                }
                arguments.Add(line[start..i]);
            }
        }
    }

    /// <summary>
    /// A switch is a hyphen and a word, or a slash and a word.
    /// </summary>
    /// <remarks>
    /// A slash also begins a Unix style path, so a token beginning with one is a switch only
    /// where it holds no further slash or backslash and names nothing that exists.
    /// </remarks>
    private static bool LooksLikeSwitch(string token)
    {
        // A lone "-" or "/" is never a switch.
        if (token.Length < 2)
        {
            return false;
        }

        if (token[0] == '-')
        {
            return true;
        }

        // "/help" is a switch, while "/usr/x.sru" is a path because it has a second slash; "/tmp"
        // is a path too whenever it exists.
        return token[0] == '/'
            && token.IndexOfAny(['/', '\\'], 1) < 0
            && !Path.Exists(token);
    }

    private static StartupMode? ParseMode(string value) => value.ToLowerInvariant() switch
    {
        "loadfile" => StartupMode.LoadFile,
        "twoway" => StartupMode.TwoWay,
        "threeway" => StartupMode.ThreeWay,
        "studio" => StartupMode.Studio,
        _ => null,
    };

    /// <summary>
    /// Only the single letters are accepted, in either case; "First" or "Header" is an unknown
    /// value.
    /// </summary>
    private static DetectMode? ParseDetect(string value) => value.ToUpperInvariant() switch
    {
        "F" => DetectMode.FirstExtension,
        "H" => DetectMode.Header,
        _ => null,
    };

    /// <summary>
    /// Whether the arguments ask for the settings to be kept next to the executable rather
    /// than where they usually are, and so need reading before the settings are opened.
    ///
    /// Only the arguments as given are looked at, not what a command file holds: any
    /// argument of a hyphen or slash form that spells <c>portable</c> counts.
    /// </summary>
    public static bool WantsPortableSettings(IReadOnlyList<string> args)
    {
        ArgumentNullException.ThrowIfNull(args);

        foreach (var arg in args)
        {
            // "&&" binds before "or", so this reads arg.Length > 1 && (arg[0] is '-' or '/') &&
            // the name check; any number of leading hyphens or slashes counts, "---portable"
            // included.
            if (arg.Length > 1 && arg[0] is '-' or '/'
                && string.Equals(arg.TrimStart('-', '/'), "portable", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
