namespace PrineVik.Core.Syntax;

// What can span a line break. The payload beyond these three flags belongs to
// individual tokenizers; a shared layer must not decide what any of it means.
public struct TokenizerState
{
    /// <summary>
    /// Set while a block comment stays open at the end of a line.
    /// </summary>
    public bool InBlockComment;
    /// <summary>
    /// Nesting depth for tokenizers that allow nested comments; 0 while no such comment is open.
    /// </summary>
    internal int CommentDepth;

    public bool InTag;
    public bool InCData;

    /// <summary>
    /// The default value: no comment, tag or CDATA is open.
    /// </summary>
    public static TokenizerState Initial => default;

    internal JavaScriptTemplateState JavaScriptTemplate;

    /// <summary>
    /// The quote of a string left open at the end of a line ('`' for JavaScript template text); '\0' when none is.
    /// </summary>
    internal char OpenQuote;
}
