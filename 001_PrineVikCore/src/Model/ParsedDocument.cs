namespace PrineVik.Core.Model;

using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

/// <summary>A file content parsed into a <see cref="HierarchyNode"/> tree.</summary>
public sealed class ParsedDocument
{
	/// <summary>Non-fatal issues collected during parsing (orphan tokens, missing end markers).
	///
	/// Not thrown — unknown-token behavior is log-and-continue,
	/// so the file always round-trips verbatim.</summary>
	public IReadOnlyList<ParseDiagnostic> Diagnostics { get; init; } = [];

	/// <summary>Which comparison type this document is.</summary>
	public required PbFileType FileType { get; init; }

	/// <summary>Object name from the file header.
	///
	/// <c>null</c> when no recognized file header was found.</summary>
	public string? ObjectName { get; init; }

	/// <summary>
	/// Nothing in this type reads or sets this; WithDiagnostics copies it through unchanged.
	/// </summary>
	public string? ObjectComment { get; init; }

	/// <summary>The source text the document was parsed from.</summary>
	public required SourceText Source { get; init; }

	/// <summary>The root node of the parsed tree; always present.</summary>
	public required HierarchyNode Root { get; init; }

	/// <summary>
	/// The tokenizer that produced this document, carried so a consumer can render
	/// output for the same language (render-once).
	/// </summary>
	public required ITokenizer Tokenizer { get; init; }

	/// <summary>Whether this document was produced by the text fallback.</summary>
	public bool UsedFallback { get; init; }
	/// <summary>
	/// Copied as is by WithDiagnostics; nothing here ties it to UsedFallback.
	/// </summary>
	public string? FallbackReason { get; init; }

	/// <summary>Returns a copy with <paramref name="additional"/> diagnostics appended, or this
	/// document when there are none.</summary>
	public ParsedDocument WithDiagnostics(IEnumerable<ParseDiagnostic> additional)
	{
		// The input is read once into an array, so a lazy sequence is enumerated only once.
		ArgumentNullException.ThrowIfNull(additional);
		var add = additional.ToArray();
		// With nothing to add the same instance comes back, so callers must not count on getting a
		// new object.
		if (add.Length == 0) return this;
		// Every init property must be copied here; a property added later and left out of this
		// list would silently go back to its default on the copy.
		return new ParsedDocument
		{
			FileType = this.FileType,
			ObjectName = this.ObjectName,
			ObjectComment = this.ObjectComment,
			Source = this.Source,
			Root = this.Root,
			Tokenizer = this.Tokenizer,
			UsedFallback = this.UsedFallback,
			FallbackReason = this.FallbackReason,
			SourceSpansAreExact = this.SourceSpansAreExact,
			Diagnostics = [.. this.Diagnostics, .. add],
		};
	}

	/// <summary>
	/// Set where the nodes' spans are their exact source extents.
	///
	/// Where false, the spans are not reliable input to
	/// section mapping and copy-through injection; consumers should prefer the copy-through path.
	/// </summary>
	public bool SourceSpansAreExact { get; init; }

	/// <summary>
	/// Lazy and includes Root itself, so the count is always at least one.
	/// </summary>
	public IEnumerable<HierarchyNode> AllNodes() => Root.DescendantsAndSelf();

	/// <summary>
	/// Only nodes with content that also count toward navigation; structural nodes are skipped.
	/// </summary>
	public IEnumerable<HierarchyNode> ContentNodes() =>
		Root.DescendantsAndSelf().Where(n => n.HasContent && n.IncludeInNavigationAndCounts);

	/// <summary>A compact one-line summary of this document, for diagnostics.</summary>
	public override string ToString() =>
		$"{FileType} {ObjectName ?? "(unnamed)"}, {Root.DescendantsAndSelf().Count()} nodes" +
		(UsedFallback ? " [text fallback]" : string.Empty);
}
