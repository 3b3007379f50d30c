namespace PrineVik.Core.Model;

/// <summary>
/// Exact PowerBuilder source lines at a relative position within a node's comparison text.
///
/// The same shape serves both kinds of copy-through substitution:
/// source-line fragments captured at parse time, keyed by the comparison-text position the fragment
/// occupies, and injection patches, keyed by the comparison-text position they replace.
/// Substituting these lines for their comparison-text equivalents yields the change-relevant source slice.
/// </summary>
public sealed record SourceFragment(int Order, IReadOnlyList<string> Lines);
