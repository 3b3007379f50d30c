namespace PrineVik.Core.Hosting;

/// <summary>
/// The startup conversation a launch shape opens with.
/// </summary>
/// <remarks>
/// The mode names the kind of comparison, never where the starting sides came from: a shape that
/// reads an argument file and one that reads the command line ask the <em>same</em>
/// <see cref="TwoWay"/> question, because the user cannot tell them apart. A front end keys its
/// startup off exactly this, so two arrival routes must not be able to promise it two different
/// things.
/// </remarks>
public enum StartupMode
{
    /// <summary>No <c>-Mode</c> was given; the arguments decide.</summary>
    None,

    /// <summary>Host startup that opens the comparison studio.</summary>
    Studio,

    /// <summary>Files were supplied for the selection sheet without running a comparison.</summary>
    LoadFile,

    /// <summary>A live two-way comparison opens immediately.</summary>
    TwoWay,

    /// <summary>A live three-way comparison opens immediately.</summary>
    ThreeWay,
}

/// <summary>A recognised class of invalid source-control startup input.</summary>
public enum StartupProblem
{
    /// <summary>
    /// Ambiguous or absent startup input is reported as one of these problems.
    /// </summary>
    CommandFileUnreadable,
    UnknownValue,
    MissingValue,
    MissingBase,
    MissingFiles,
    MissingSelection,

    /// <summary>A startup side named a folder in a three-way comparison.</summary>
    /// <remarks>
    /// Three-way work compares exactly one base, file 1 and file 2 entry document each. A folder
    /// supplies none of those, and substituting a folder comparison would silently change the
    /// shape the operator asked for.
    /// </remarks>
    FolderInThreeWay,
}

/// <summary>One invalid start-up argument.</summary>
/// <param name="Argument">The switch as typed, such as <c>-Mode</c> or <c>@file</c>.</param>
/// <param name="Value">The offending value or path, when there is one.</param>
public sealed record StartupError(StartupProblem Problem, string Argument, string? Value);
