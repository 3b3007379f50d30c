using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrineVik.Cli.CommandLine;

public sealed class ArgumentParseException : Exception
{
    public ArgumentParseException(string message)
        : base(message)
    {
    }
}

public sealed class ArgumentList
{
    private readonly List<string> _positional = [];
    private readonly Dictionary<string, List<string>> _options = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _consumed = new(StringComparer.OrdinalIgnoreCase);

    private ArgumentList()
    {
    }

    public IReadOnlyList<string> Positional => _positional;

    /// <summary>Every option name that appeared on the command line, de-duplicated without regard to case, in the order supplied.</summary>
    public IReadOnlyList<string> SuppliedOptionNames => [.. _options.Keys];

    /// <summary>
    /// Parses <paramref name="args"/>. An option whose name is in <paramref name="flagNames"/> takes no value;
    /// any other "-x" / "--x" token takes a value from the next token, or from an "=" within the token.
    /// "--" ends option parsing. A token of the form "@file" reads further arguments from that file.
    /// </summary>
    public static ArgumentList Parse(IEnumerable<string> args, IReadOnlySet<string> flagNames, Func<string, IEnumerable<string>>? expandFile = null)
    {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(flagNames);

        var result = new ArgumentList();
        var expanded = new List<(string Text, bool Quoted)>();
        // Command files are expanded up front, so the loop below sees one flat token list with
        // '--' and '@file' already resolved.
        Flatten(args, expanded, expandFile ?? ReadCommandFile, flagNames, 0);

        for (var i = 0; i < expanded.Count; i++)
        {
            var (arg, quoted) = expanded[i];
            // A quoted value is literal: '-x' under '--output' names a file, and nothing else.
            if (quoted || !IsOption(arg))
            {
                // A blank positional is refused, not passed on as an empty path.
                if (arg.Trim().Length == 0)
                {
                    throw new ArgumentParseException("An empty argument was given where a value was expected.");
                }

                result._positional.Add(arg);
                continue;
            }

            var withoutDashes = arg.TrimStart('-');
            var equals = withoutDashes.IndexOf('=', StringComparison.Ordinal);
            // A '=' in the token wins even for a flag, so '--no-chains=false' keeps its value for
            // HasFlag and ValidateFlagValues.
            if (equals >= 0)
            {
                result.Add(withoutDashes[..equals], withoutDashes[(equals + 1)..]);
            }
            else if (!flagNames.Contains(withoutDashes) && i + 1 < expanded.Count
                && !expanded[i + 1].Quoted && !IsOption(expanded[i + 1].Text))
            {
                result.Add(withoutDashes, expanded[++i].Text);
            }
            else
            {
                result.Add(withoutDashes, value: null);
            }
        }

        return result;
    }

    /// <summary>
    /// A token that starts an option, rather than a value: any '-x' or '--x' that is not a negative number. The
    /// number check is what lets '--changed-start -20' name -20 as the value instead of as an error.
    /// </summary>
    private static bool IsOption(string arg) => arg.Length > 1 && arg[0] == '-' && !IsNegativeNumber(arg);

    /// <summary>
    /// Only the second character is checked: '-5x' counts as a number, while '-.5' is an option.
    /// </summary>
    private static bool IsNegativeNumber(string arg) => arg.Length > 1 && char.IsDigit(arg[1]);

    private static void Flatten(
        IEnumerable<string> args,
        List<(string Text, bool Quoted)> output,
        Func<string, IEnumerable<string>> expandFile,
        IReadOnlySet<string> flagNames,
        int depth)
    {
        // Depth starts at 0 for the command line, so at most four levels of '@file' nesting are
        // allowed, and a file that includes itself stops here.
        if (depth > 4)
        {
            throw new ArgumentParseException("Command files are nested too deeply.");
        }

        var ended = false;
        var afterOption = false;
        foreach (var arg in args)
        {
            if (ended)
            {
                output.Add((arg, Quoted: true));
                continue;
            }

            if (arg == "--")
            {
                ended = true;
                continue;
            }

            // Right after an option that takes a value, '@name' is kept as that value and is not
            // expanded.
            if (!afterOption && arg.StartsWith('@') && arg.Length > 1)
            {
                Flatten(expandFile(InputGuard.RequireCommandFile(arg[1..])), output, expandFile, flagNames, depth + 1);
                // An expanded file ends its own context, so the next token is never read as that
                // file's pending option value.
                afterOption = false;
                continue;
            }

            output.Add((arg, Quoted: false));
            // An option waits for a value only when it has no '=' and is not a flag.
            afterOption = IsOption(arg) && !arg.Contains('=', StringComparison.Ordinal) && !flagNames.Contains(arg.TrimStart('-'));
        }
    }

    private static IEnumerable<string> ReadCommandFile(string path)
    {
        if (!File.Exists(path))
        {
            throw new ArgumentParseException("Command file not found: " + path);
        }

        foreach (var line in File.ReadAllLines(path))
        {
            var trimmed = line.Trim();
            // Blank lines and lines starting with '#' are skipped, so a command file can hold
            // comments.
            if (trimmed.Length == 0 || trimmed[0] == '#')
            {
                continue;
            }

            // A line splits at white space; a quoted path keeps its spaces.
            foreach (var token in Tokenize(trimmed))
            {
                yield return token;
            }
        }
    }

    internal static IEnumerable<string> Tokenize(string line)
    {
        var index = 0;
        while (index < line.Length)
        {
            while (index < line.Length && char.IsWhiteSpace(line[index]))
            {
                index++;
            }

            if (index >= line.Length)
            {
                yield break;
            }

            if (line[index] == '"')
            {
                // No escape exists inside quotes. The next '"' closes the token, and text right
                // after it starts a new token, so 'a"b' gives 'a"b' while '"a"b' gives 'a' then
                // 'b'.
                var end = line.IndexOf('"', index + 1);
                if (end < 0)
                {
                    // An unclosed quote takes the rest of the line.
                    yield return line[(index + 1)..];
                    yield break;
                }

                yield return line[(index + 1)..end];
                index = end + 1;
                continue;
            }

            var start = index;
            while (index < line.Length && !char.IsWhiteSpace(line[index]))
            {
                index++;
            }

            yield return line[start..index];
        }
    }

    private void Add(string name, string? value)
    {
        if (!_options.TryGetValue(name, out var values))
        {
            values = [];
            _options[name] = values;
        }

        // Repeats are kept in order. The single-value readers take the last one, and GetValues
        // returns them all.
        values.Add(value);
    }

    /// <summary>
    /// Every value supplied to a flag must be 'true' or 'false', in any case; a bare flag has no value and passes.
    /// </summary>
    public void ValidateFlagValues(IReadOnlySet<string> flagNames)
    {
        ArgumentNullException.ThrowIfNull(flagNames);

        foreach (var flag in flagNames)
        {
            if (!_options.TryGetValue(flag, out var values))
            {
                continue;
            }

            foreach (var value in values)
            {
                if (value is not null && !value.Equals("true", StringComparison.OrdinalIgnoreCase)
                    && !value.Equals("false", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentParseException($"Option '--{flag}' expects '=true' or '=false', got '{value}'.");
                }
            }
        }
    }

    /// <summary>True when the flag was supplied. A bare flag means true; '=false' means false.</summary>
    public bool HasFlag(params string[] names)
    {
        foreach (var name in names)
        {
            if (!_options.TryGetValue(name, out var values))
            {
                continue;
            }

            // Reading an option marks it consumed, whether or not its value is valid.
            _consumed.Add(name);
            var last = values[^1];
            // An unparsable value counts as true. ValidateFlagValues is what rejects it.
            if (last is not null && bool.TryParse(last, out var flag))
            {
                return flag;
            }

            return true;
        }

        return false;
    }

    /// <summary>The last supplied value of an option taken in the '=value' / 'value' position.</summary>
    public string? GetValue(params string[] names)
    {
        // Names are tried in order and the first one present wins, so aliases never merge their
        // values.
        foreach (var name in names)
        {
            if (!_options.TryGetValue(name, out var values))
            {
                continue;
            }

            _consumed.Add(name);
            var last = values[^1];
            if (last is null)
            {
                throw new ArgumentParseException($"Option '-{name}' requires a value.");
            }

            if (last.Trim().Length == 0)
            {
                throw new ArgumentParseException($"Option '--{name}' was given an empty value.");
            }

            return last;
        }

        return null;
    }

    /// <summary>Every supplied value of an option, for options that may occur more than once, for example '--exclude'.</summary>
    public IReadOnlyList<string> GetValues(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        if (!_options.TryGetValue(name, out var values))
        {
            return [];
        }

        _consumed.Add(name);
        var actual = new List<string>();
        foreach (var value in values)
        {
            if (value is null)
            {
                throw new ArgumentParseException($"Option '-{name}' requires a value.");
            }

            if (value.Trim().Length == 0)
            {
                throw new ArgumentParseException($"Option '--{name}' was given an empty value.");
            }

            actual.Add(value);
        }

        return actual;
    }
}
