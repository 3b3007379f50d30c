/*
 * Classifies a library entry as source, compiled, or resource.
 */
namespace PrineVik.Core.Pbl;

public enum PblEntryKind
{
    Source,
    Compiled,
    Resource,
}
