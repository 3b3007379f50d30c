/*
 * Projects a parsed document and its node tree into DTO records and serializes them to JSON. The
 * document DTO embeds the recursively built root DTO, each node with lines carries a short content
 * hash, and line text is copied only on request.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PrineVik.Core.Model;

public static class HierarchyJson
{
    /// <summary>
    /// Written into every document DTO as its first field.
    /// </summary>
    public const int SchemaVersion = 1;

    public static ParsedDocumentDto ToDto(ParsedDocument document, bool includeLines = false)
    {
        ArgumentNullException.ThrowIfNull(document);
        return new ParsedDocumentDto(
            SchemaVersion,
            document.FileType.ToString(),
            document.ObjectName,
            document.ObjectComment,
            document.Source.Encoding.ToString(),
            document.Source.LineCount,
            document.AllNodes().Count(),
            document.UsedFallback,
            document.FallbackReason,
            document.Diagnostics.Select(d => new ParseDiagnosticDto(d.Code, d.Message)).ToArray(),
            ToDto(document.Root, includeLines));
    }

    /// <summary>
    /// Recurses through all children. The hash is null for a node with no lines, and Lines is
    /// emitted only when includeLines is set and the node has lines.
    /// </summary>
    public static HierarchyNodeDto ToDto(HierarchyNode node, bool includeLines = false)
    {
        ArgumentNullException.ThrowIfNull(node);
        return new HierarchyNodeDto(
            node.Kind.ToString(),
            node.Name,
            node.Key,
            node.Signature,
            node.SourceStartLine,
            node.SourceEndLine,
            node.Lines.Count,
            node.HasContent ? ContentHash(node) : null,
            includeLines && node.HasContent ? node.Lines : null,
            node.Children.Select(c => ToDto(c, includeLines)).ToArray());
    }

    public static string Serialize(ParsedDocument document, bool includeLines = false)
        => JsonSerializer.Serialize(ToDto(document, includeLines), HierarchyJsonContext.Default.ParsedDocumentDto);

    public static string ContentHash(HierarchyNode node)
    {
        ArgumentNullException.ThrowIfNull(node);
        // Hashes the compare lines joined by '\n', not the display lines, then keeps 8 bytes of
        // the SHA-256 digest, giving 16 lowercase hex characters; equal compare text gives equal
        // hashes.
        var bytes = Encoding.UTF8.GetBytes(node.CompareText());
        return Convert.ToHexStringLower(SHA256.HashData(bytes).AsSpan(0, 8));
    }
}
