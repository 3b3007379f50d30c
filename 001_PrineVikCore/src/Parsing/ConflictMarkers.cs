using System.Globalization;
using System.Linq;
using PrineVik.Core.Model;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary>
/// Detection of Git/SVN merge-conflict markers in a PowerBuilder source file.
/// </summary>
/// <remarks>
/// A <c>.sr?</c> file left with <c>&lt;&lt;&lt;&lt;&lt;&lt;&lt;</c>, <c>=======</c> and
/// <c>&gt;&gt;&gt;&gt;&gt;&gt;&gt;</c> does not import.
/// </remarks>
public static class ConflictMarkers
{
    /// <summary>
    /// The conventional marker length, the form Git writes by default. A run of at least this many
    /// identical marker characters counts.
    /// </summary>
    private const int MarkerLength = 7;

    /// <summary>Lines to list individually before summarising the remainder as a count.</summary>
    private const int MaxListedLines = 10;

    /// <summary>
    /// Checks the lines of the source; see the overload for what is reported.
    /// </summary>
    public static ParseDiagnostic? Detect(SourceText source)
    {
        ArgumentNullException.ThrowIfNull(source);
        return Detect(source.Lines);
    }

    /// <summary>
    /// <see langword="null"/> when no marker is present. A <c>=======</c> run alone is not flagged:
    /// the separator is also a divider a developer may have typed on purpose, and without a clean open
    /// or close there is no evidence of a conflict to report.
    /// </summary>
    public static ParseDiagnostic? Detect(IReadOnlyList<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);

        // Line numbers are 1-based, in file order, and include '=======' lines once an open or
        // close is found.
        var found = new List<int>();
        var openOrClose = false;
        for (var index = 0; index < lines.Count; index++)
        {
            // Lines that open with no marker, including short or mixed runs, are skipped.
            if (MarkerCharacter(lines[index]) is not { } character)
            {
                continue;
            }

            found.Add(index + 1);
            // Only '<' or '>' markers prove a conflict; a file with only '=======' lines returns
            // null.
            if (character is '<' or '>')
            {
                openOrClose = true;
            }
        }

        // The diagnostic points at the first marker of any kind, which may be a '=======' line
        // that comes before the first open.
        return openOrClose
            ? new ParseDiagnostic(
                "parse.conflict-markers",
                $"Unresolved merge conflict markers at {Describe(found)}. A PowerBuilder source file carrying them will not import.",
                found[0])
            : null;
    }

    /// <summary>
    /// The marker a line opens with, or <see langword="null"/> when it opens with none.
    /// </summary>
    /// <remarks>
    /// The run must end the line or be followed by whitespace: <c>=======ABCDEFGH</c> and
    /// <c>&lt;&lt;&lt;&lt;&lt;&lt;&lt;extra</c> are not markers.
    /// </remarks>
    private static char? MarkerCharacter(string line)
    {
        ArgumentNullException.ThrowIfNull(line);
        // A line shorter than seven characters cannot hold a full run.
        if (line.Length < MarkerLength)
        {
            return null;
        }

        var character = line[0];
        if (character is not ('<' or '=' or '>'))
        {
            return null;
        }

        // Counting starts at 1 because line[0] is already known to be the marker character; runs
        // longer than seven, like Git's longer markers, also qualify.
        var index = 1;
        while (index < line.Length && line[index] == character)
        {
            index++;
        }

        // '<<<<<<< HEAD' qualifies because a space follows the run; '<<<<<<<HEAD' does not.
        return index >= MarkerLength && (index == line.Length || char.IsWhiteSpace(line[index]))
            ? character
            : null;
    }

    /// <summary>
    /// Where the markers are, listing at most <see cref="MaxListedLines"/> line numbers.
    /// </summary>
    private static string Describe(IReadOnlyList<int> lines)
    {
        string listed = string.Join(", ", lines.Take(MaxListedLines)
            .Select(l => l.ToString(CultureInfo.InvariantCulture)));
        // With 13 lines this gives 'lines 1, 2, ..., 10 and 3 more'; exactly 10 lists all with no
        // remainder.
        return lines.Count switch
        {
            1 => $"line {listed}",
            > MaxListedLines => $"lines {listed} and {lines.Count - MaxListedLines} more",
            _ => $"lines {listed}",
        };
    }
}
