using PrineVik.Core.Model;

namespace PrineVik.Core.Parsing;

/// <summary>
/// Start and End are offsets into the whole document, like those of the enclosing call.
/// </summary>
public sealed record PbCallAttribute(string Name, string Value, int Start, int End)
{
    /// <summary>
    /// The writer-accepted logical value: <c>'don''t'</c> quoting resolved. Stored
    /// <see cref="Value"/> stays verbatim, because removing quotes is not one-to-one
    /// (<c>'first' + 'second'</c> is also one logical value), so the quoted form needs
    /// its own identity. Magnitude parsing and string-vs-numeric typing read this.
    /// </summary>
    public string Text => PbCallSyntax.Unquote(Value);
};

/// <summary>
/// One <c>Name(Attr=value, ...)</c> call as laid out by PowerBuilder on save
/// (the ORCA-consumable surface, §1). Offsets are document-absolute.
/// </summary>
public sealed record PbCall(
    string Name,
    int Start,
    int End,
    IReadOnlyList<PbCallAttribute> Attributes,
    IReadOnlyList<PbCall> Calls)
{
    /// <summary>Attribute value by case-insensitive name, unquoted.</summary>
    public string? this[string name] => Attributes.FirstOrDefault(
        a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))?.Text;
}
