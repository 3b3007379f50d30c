namespace PrineVik.Core.Syntax;

/// <summary>
/// Syntax roles shared by PowerScript, SQL, HTML/XML and JavaScript.
/// </summary>
/// <remarks>
/// The syntax presentation consumer may still decide which elements are accentuated. Core
/// provides complete roles for the entire logical line and treats recognised PrineVik comments as
/// comments rather than ordinary code.
/// </remarks>
public enum TokenClass
{
    /// <summary>
    /// Roles cover every character of a line, including whitespace.
    /// </summary>
    Whitespace,
    Keyword,
    Type,
    Identifier,
    String,
    Number,
    Comment,
    Operator,
    Punctuation,
    Directive,
    Attribute,
    TagName,
    AttributeValue,
    Text,
}
