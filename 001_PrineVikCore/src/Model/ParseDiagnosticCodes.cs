/*
 * Stable string codes for parser diagnostics, each starting with "parse."; the conflict-markers
 * code parallels MergeWarningCodes.ConflictMarkers but has its own prefix.
 */
namespace PrineVik.Core.Model;

public static class ParseDiagnosticCodes
{
    public const string Fallback = "parse.fallback";
    public const string UnterminatedBlock = "parse.unterminated-block";
    public const string UnterminatedStatement = "parse.unterminated-statement";
    public const string UnrecognisedLine = "parse.unrecognised-line";
    public const string ConflictMarkers = "parse.conflict-markers";
    public const string DuplicateBlock = "parse.duplicate-block";
}
