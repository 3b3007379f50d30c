namespace PrineVik.Core.Syntax;

/// <summary>
/// One level of JavaScript lexical context: a <c>${…}</c> expression inside a template literal, with
/// the brace count needed to recognize its closing <c>}</c>, a link to whatever context it interrupted,
/// and the two position flags that decide how a <c>/</c> at the next token should be read. The outermost
/// level's <see cref="Parent"/> is <see langword="null"/>.
/// </summary>
/// <param name="BraceDepth">The number of open <c>{</c> since the <c>${</c> that began this level.</param>
/// <param name="Parent">The enclosing level, or <see langword="null"/> when this is the outermost.</param>
/// <param name="CanStartExpression">Whether a <c>/</c> would begin a regular expression here. True at the start of a code region and after an operator; false after a name, literal, or closing bracket.</param>
/// <param name="AfterDot">Whether the previous significant token was <c>.</c>, which makes a following contextual keyword an ordinary member name.</param>
internal sealed record JavaScriptTemplateState(
    int BraceDepth,
    JavaScriptTemplateState? Parent,
    bool CanStartExpression = true,
    bool AfterDot = false);
