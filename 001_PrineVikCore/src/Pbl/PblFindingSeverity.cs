/*
 * Severity of a library finding; the values rise in declaration order: info, warning, error.
 */
namespace PrineVik.Core.Pbl;

public enum PblFindingSeverity
{
    Info,
    Warning,
    Error,
}
