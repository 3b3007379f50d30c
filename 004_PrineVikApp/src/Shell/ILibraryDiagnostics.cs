using System.Threading;
using System.Threading.Tasks;

namespace PrineVik.App.Shell;

/// <summary>
/// Runs diagnostics on a library and reports the result as a <see cref="DiagnosticsRun"/>.
/// </summary>
internal interface ILibraryDiagnostics
{
    /// <summary>
    /// The token cancels the run; a cancelled run is expected to come back as
    /// DiagnosticsProblem.Canceled rather than as an exception.
    /// </summary>
    Task<DiagnosticsRun> RunAsync(string path, CancellationToken cancel);
}

/// <summary>Why a diagnostics run produced nothing to show.</summary>
internal enum DiagnosticsProblem
{
    /// <summary>
    /// None means the run produced something to show.
    /// </summary>
    None,
    /// <summary>The tool itself is missing.</summary>
    ToolMissing,
    /// <summary>
    /// TimedOut is kept apart from Canceled so that a run the user stopped is not reported as a
    /// time-out.
    /// </summary>
    TimedOut,
    Failed,
    /// <summary>The run was cancelled.</summary>
    Canceled,
}
