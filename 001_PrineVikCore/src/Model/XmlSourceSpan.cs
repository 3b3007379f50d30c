namespace PrineVik.Core.Model;

/// <summary>
/// Source extents of one XML element in a parsed XML document.
///
/// <para>The XML parsers record where each
/// element starts and ends, so the documents they produce are
/// <see cref="ParsedDocument.SourceSpansAreExact">exact</see>.</para>
/// </summary>
/// <param name="Start">Offset of the element's <c>&lt;</c>.</param>
/// <param name="End">First offset after the element, past <c>&lt;/name&gt;</c>
/// or a self-closing tag's <c>/&gt;</c>.</param>
/// <param name="ContentEnd">First offset after the element's content, before
/// <c>&lt;/</c>; equal to <paramref name="End"/> for a self-closing element.</param>
/// <param name="SelfClosing">Whether the element is written self-closing.</param>
internal sealed record XmlSourceSpan(int Start, int End, int ContentEnd, bool SelfClosing = false)
{
	/// <summary>Where the element's own opening tag — <c>&lt;name attr="…"&gt;</c> or, for a
	/// self-closing element, the whole tag — ends.</summary>
	internal int OpeningEnd { get; init; }

	/// <summary>The element's own character-data runs, as start and end offsets: those not
	/// inside any child element.</summary>
	internal IReadOnlyList<(int Start, int End)> OwnContent { get; init; } = [];

	/// <summary>This element's <c>xmlns…</c> attributes on its own opening tag, keyed by prefix or
	/// the empty string (default).</summary>
	internal IReadOnlyDictionary<string, string> Namespaces { get; init; } = new Dictionary<string, string>();

	/// <summary>The in-scope namespaces visible to this element: inherited from its ancestors
	/// and overridden by its own declarations.</summary>
	internal IReadOnlyDictionary<string, string> InheritedNamespaces { get; init; } = new Dictionary<string, string>();
}
