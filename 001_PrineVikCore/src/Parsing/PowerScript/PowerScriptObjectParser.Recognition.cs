/*
 * Decides whether a trimmed source line opens a block, and if so which line will close it, and
 * parses the headers of type declarations and routine signatures. Recognise checks exact texts
 * first, then prefixes, then function and subroutine after stripping access modifiers, and last
 * the one-line global definitions; a default BlockStart (kind None) means the line opens nothing.
 * TypeHeader.Parse reads words in a fixed order: global, type, name, from, within.
 * RoutineHeader.Parse finds the name from tokenizer output, but it builds the parameter list and
 * type signature from a plain text scan.
 */
using PrineVik.Core.Model;
using PrineVik.Core.Syntax;

namespace PrineVik.Core.Parsing.PowerScript;

/// <summary>
/// Keyword recognition for the PowerScript object parser: which source lines
/// open a block, and the header parsing for type declarations and routine
/// signatures.
/// </summary>
public sealed partial class PowerScriptObjectParser
{
    /// <summary>
    /// Each modifier carries a trailing space, so only a whole word is stripped. A name such as
    /// "publicity" is left alone.
    /// </summary>
    private static readonly string[] AccessModifiers =
        ["public ", "private ", "protected ", "global ", "system "];

    private static BlockStart Recognise(string line)
    {
        var span = line.AsSpan().Trim();
        if (span.IsEmpty) return default;

        // The exact "type prototypes" and "type variables" tests must come before the "type "
        // prefix test, or those sections would be read as type definitions. Likewise, "global
        // variables" is tested before "global type " and the one-line "global " case.
        if (SameText(span, "forward")) return new BlockStart(BlockKind.Forward, "end forward");
        if (SameText(span, "forward prototypes")) return new BlockStart(BlockKind.Prototypes, "end prototypes");
        if (SameText(span, "type prototypes")) return new BlockStart(BlockKind.ExternalFunctions, "end prototypes");

        if (SameText(span, "type variables")) return new BlockStart(BlockKind.InstanceVariables, "end variables");
        if (SameText(span, "shared variables")) return new BlockStart(BlockKind.SharedVariables, "end variables");
        if (SameText(span, "global variables") || SameText(span, "variables"))
            return new BlockStart(BlockKind.GlobalVariables, "end variables");

        if (StartsWith(span, "global type ") || StartsWith(span, "type "))
            return new BlockStart(BlockKind.TypeDefinition, "end type");

        if (StartsWith(span, "on ")) return new BlockStart(BlockKind.OnScript, "end on");
        if (StartsWith(span, "event ") || SameText(span, "event"))
            return new BlockStart(BlockKind.Event, "end event");

        // "global" is in AccessModifiers, so "global function f()" reaches the function test.
        // "global type" has already matched above.
        var unmodified = StripAccessModifiers(span);
        if (StartsWith(unmodified, "function ")) return new BlockStart(BlockKind.Function, "end function");
        if (StartsWith(unmodified, "subroutine ")) return new BlockStart(BlockKind.Subroutine, "end subroutine");

        // A one-line global definition of two or three words, such as
        // "global int gi_sqlcode". A longer line is not recognised.
        if (StartsWith(span, "global ") && !span.Contains('('))
        {
            // Words are split on spaces only. For example, "global int gi_sqlcode" gives 3 words
            // and is accepted, while "global int a, b" gives 4 and is not.
            int words = span.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
            if (words is 2 or 3)
                return new BlockStart(BlockKind.GlobalDeclaration, string.Empty);
        }

        return default;
    }

    private static string StripAccessModifiers(string line)
    {
        return StripAccessModifiers(line.AsSpan()).ToString();
    }

    private static ReadOnlySpan<char> StripAccessModifiers(ReadOnlySpan<char> line)
    {
        // The loop repeats until no modifier matches, so stacked modifiers are all removed. For
        // example, "public global function" becomes "function".
        var span = line;
        bool changed;
        do
        {
            changed = false;
            foreach (string modifier in AccessModifiers)
            {
                if (StartsWith(span, modifier))
                {
                    // TrimStart lets several blanks sit between the modifiers.
                    span = span[modifier.Length..].TrimStart();
                    changed = true;
                    break;
                }
            }
        }
        while (changed);

        return span;
    }

    private static bool SameText(string a, string b) =>
        string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static bool StartsWith(string text, string prefix) =>
        text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);

    private static bool SameText(ReadOnlySpan<char> a, string b) =>
        a.Equals(b.AsSpan(), StringComparison.OrdinalIgnoreCase);

    private static bool StartsWith(ReadOnlySpan<char> text, string prefix) =>
        text.StartsWith(prefix.AsSpan(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The header of a "[global] type &lt;name&gt; from &lt;ancestor&gt; [within &lt;parent&gt;]"
    /// declaration.
    /// </summary>
    private readonly record struct TypeHeader(
        string Name, string Ancestor, string? Within, bool IsGlobal)
    {
        public static TypeHeader Parse(string line)
        {
            var words = line.Trim().Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            // Example: "global type w_main from window within w_frame" gives IsGlobal true, Name
            // w_main, Ancestor window and Within w_frame. Without "from", Ancestor stays empty.
            // "within" is only read right after the ancestor position.
            bool isGlobal = words.Length > 0 && SameText(words[0], "global");
            if (isGlobal) i++;
            if (i < words.Length && SameText(words[i], "type")) i++;

            string name = i < words.Length ? words[i++] : string.Empty;

            string ancestor = string.Empty;
            string? within = null;
            if (i < words.Length && SameText(words[i], "from")) { i++; if (i < words.Length) ancestor = words[i++]; }
            if (i < words.Length && SameText(words[i], "within")) { i++; if (i < words.Length) within = words[i]; }

            return new TypeHeader(name, ancestor, within, isGlobal);
        }
    }

    /// <summary>
    /// A function or subroutine header — name, parameter-type signature and
    /// display name.
    /// </summary>
    private readonly record struct RoutineHeader(
        string Name, string ParameterTypes, string Display)
    {
        public static RoutineHeader Parse(string signature, bool isFunction)
        {
            // "global function string of_get_val( ref string as_key, readonly string as_name )"
            // — for a function the return type comes before the name.
            var state = TokenizerState.Initial;
            var tokens = PowerScriptTokenizer.Instance.Tokenize(signature, ref state).Significant();

            int keyword = -1;
            for (int i = 0; i < tokens.Count; i++)
            {
                if (SameText(tokens[i].Text(signature), isFunction ? "function" : "subroutine"))
                {
                    keyword = i;
                    break;
                }
            }

            // The name immediately follows the keyword for subroutines; for a
            // function a return type comes first ("function string of_get_val(...)").
            int nameIndex = keyword + (isFunction ? 2 : 1);
            // When the computed index runs past the tokens, the whole trimmed signature serves as
            // the name.
            string name = nameIndex >= 0 && nameIndex < tokens.Count
                ? tokens[nameIndex].Text(signature)
                : signature.Trim();

            string parameters = ParameterList(signature);
            string types = NormaliseParameterTypes(parameters);
            // Example: name of_get_val with parameters "ref string as_key" gives the display
            // "of_get_val (ref string as_key)". No parameters gives "of_get_val ()".
            string display = parameters.Length == 0 ? name + " ()" : name + " (" + parameters + ")";

            return new RoutineHeader(name, types, display);
        }

        private static string ParameterList(string signature)
        {
            // the signature is "name(params)"; a text scan suffices here
            // because the structural decisions (nodes, groups) are tokenizer-driven.
            int open = signature.IndexOf('(', StringComparison.Ordinal);
            // The first '(' and the last ')' bound the list. The list is empty when either is
            // missing or when ')' comes before '('.
            int close = signature.LastIndexOf(')');
            if (open < 0 || close <= open) return string.Empty;
            return signature[(open + 1)..close].Trim();
        }

        private static string NormaliseParameterTypes(string parameters)
        {
            if (parameters.Length == 0) return string.Empty;

            var result = new System.Text.StringBuilder();
            // Example: "ref string as_key, readonly string as_names[]" gives "string,string[]".
            // The ref and readonly words are skipped, and a parameter made only of them is
            // dropped. Types are lowercased, so signatures differing only in case give the same
            // string.
            foreach (string param in parameters.Split(','))
            {
                var words = param.Trim().Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                int i = 0;
                while (i < words.Length && (SameText(words[i], "ref") || SameText(words[i], "readonly")))
                    i++;
                if (i >= words.Length) continue;

                string type = words[i].ToLowerInvariant();
                // A parameter counts as an array if '[' appears anywhere in its text, whether on
                // the type or on the name.
                bool array = param.Contains('[');
                if (result.Length > 0) result.Append(',');
                result.Append(type);
                if (array) result.Append("[]");
            }
            return result.ToString();
        }
    }
}
