using PrineVik.Licensing;

namespace PrineVik.App.Shell;

/// <summary>
///     What one diagnostics run found — the sections the support window opens with, or
///     a problem (SPEC-018 FR-034).
/// </summary>
internal sealed record DiagnosticsRun(SupportDiagnostics? Diagnostics, DiagnosticsProblem Problem);
