/*
 * Checks the tokenizers line by line, then the parsers that ParserRegistry builds on them. Lex
 * tokenizes all lines in a single call, so a string, comment or template literal left open at the
 * end of one line carries into the next. It keeps only significant tokens, as class and text
 * pairs. The later tests parse small sources through the registry and inspect the node tree's
 * keys, lines and fallback flag.
 */
using PrineVik.Core.Diff;
using PrineVik.Core.Model;
using PrineVik.Core.Parsing;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;
using static PrineVik.Core.Syntax.TokenClass;

namespace PrineVik.Tests;

public class TokenizerTests
{
    // The significant tokens of each line as (class, text), the state carried from line to line.
    static (TokenClass, string)[][] Lex(ITokenizer tokenizer, params string[] lines)
    {
        // TokenizeAll returns one token list per line. Tokens hold offsets, so Text must slice
        // each one from its own line, lines[n].
        var all = tokenizer.TokenizeAll(lines);
        return [.. all.Select((tokens, n) => tokens.Significant().Select(t => (t.Class, t.Text(lines[n]))).ToArray())];
    }

    [Fact]
    public void Registry_names_pick_their_own_tokenizer()
    {
        // Each language name must resolve to a tokenizer that reports that same name.
        foreach (var name in ParserRegistry.LanguageNames)
            Assert.Equal(name, ParserRegistry.TokenizerByName(name)!.Language);
    }

    [Fact]
    public void Plain_text_gives_the_inline_diff_whole_words()
    {
        var state = TokenizerState.Initial;
        var tokens = PlainTextTokenizer.Instance.Tokenize("ab_1, c", ref state);
        // Tokens are class, start and length. ab_1 is a single four-character word because the
        // underscore and digit stay inside it; it is followed by the comma, a space and c.
        Assert.Equal([new(Text, 0, 4), new(Punctuation, 4, 1), new(Whitespace, 5, 1), new(Text, 6, 1)], tokens);

        // The line diff falls back to the plain-text tokenizer: only the changed word is marked.
        var row = Assert.Single(LineDiffEngine.Diff(["total = sum(a, b);"], ["total = sum(a, bc);"]).Rows);
        // In the new line, bc starts at offset 15 and is 2 long. The marked range therefore covers
        // the whole word, not just the added c.
        Assert.Equal([new TextRange(15, 2)], row.NewRanges);
    }

    [Fact]
    public void Ini_reads_sections_keys_and_comments()
    {
        // Leading and trailing spaces are not significant tokens, and a line with no = or brackets
        // is plain text.
        var lines = Lex(IniTokenizer.Instance, "; note", " [Main] ", "key = a=b ", "loose words");
        Assert.Equal([(Comment, "; note")], lines[0]);
        Assert.Equal([(Punctuation, "["), (Keyword, "Main"), (Punctuation, "]")], lines[1]);
        // Only the first = separates key from value. The value keeps its inner =, and its trailing
        // space is dropped.
        Assert.Equal([(TokenClass.Attribute, "key"), (Operator, "="), (AttributeValue, "a=b")], lines[2]);
        Assert.Equal([(TokenClass.Text, "loose words")], lines[3]);
    }

    [Fact]
    public void DataWindow_reads_attributes_and_carries_an_open_string()
    {
        // The retrieve string opens on the second line and closes on the third, so the open-string
        // state must carry across the line break.
        var lines = Lex(DataWindowTokenizer.Instance,
            "text(band=header x=12 text=\"a ~\"b~\"\" font.face='Arial')",
            "table(retrieve=\"SELECT a",
            "  FROM t\" update=\"t\")",
            "release 12.5;");
        // Inside double quotes, ~" is an escape, so the string runs to the final quote. A bare
        // word value is an AttributeValue but 12 is a Number, and font.face stays one attribute.
        Assert.Equal(
            [(Keyword, "text"), (Punctuation, "("), (TokenClass.Attribute, "band"), (Operator, "="), (AttributeValue, "header"),
             (TokenClass.Attribute, "x"), (Operator, "="), (Number, "12"), (TokenClass.Attribute, "text"), (Operator, "="), (TokenClass.String, "\"a ~\"b~\"\""),
             (TokenClass.Attribute, "font.face"), (Operator, "="), (TokenClass.String, "'Arial'"), (Punctuation, ")")],
            lines[0]);
        // The line ends inside the string, so its last token is the unclosed string.
        Assert.Equal((TokenClass.String, "\"SELECT a"), lines[1][^1]);
        // The next line starts inside that string until its closing quote.
        Assert.Equal([(TokenClass.String, "  FROM t\""), (TokenClass.Attribute, "update"), (Operator, "="), (TokenClass.String, "\"t\""), (Punctuation, ")")], lines[2]);
        Assert.Equal([(Keyword, "release"), (Number, "12.5"), (Punctuation, ";")], lines[3]);
    }

    [Fact]
    public void JavaScript_reads_regex_division_and_comments()
    {
        var lines = Lex(JavaScriptTokenizer.Instance,
            "let r = /a[/]b/g, q = x / 2; o.delete(1) /* c",
            "d */ return 'it\\'s' // end");
        // A / after = starts a regex, and the slash inside [/] does not end it. A / after the
        // identifier x is division, and delete after a dot is an identifier. The block comment is
        // still open at the end of the line.
        Assert.Equal(
            [(Keyword, "let"), (Identifier, "r"), (Operator, "="), (TokenClass.String, "/a[/]b/g"), (Punctuation, ","),
             (Identifier, "q"), (Operator, "="), (Identifier, "x"), (Operator, "/"), (Number, "2"), (Punctuation, ";"),
             (Identifier, "o"), (Punctuation, "."), (Identifier, "delete"), (Punctuation, "("), (Number, "1"), (Punctuation, ")"),
             (Comment, "/* c")],
            lines[0]);
        Assert.Equal([(Comment, "d */"), (Keyword, "return"), (TokenClass.String, "'it\\'s'"), (Comment, "// end")], lines[1]);
    }

    [Fact]
    public void JavaScript_template_literal_spans_lines_with_nested_expressions()
    {
        var lines = Lex(JavaScriptTokenizer.Instance,
            "f = `a ${ {k: `b${x}`}.k } c",
            "d ${y}` / 2");
        // Template text up to each ${ is a String token, and code inside a substitution is lexed
        // normally. The object literal's braces are Punctuation, and only the } that closes the
        // substitution resumes the template. The nested template behaves the same way, and the
        // line ends inside the outer template.
        Assert.Equal(
            [(Identifier, "f"), (Operator, "="), (TokenClass.String, "`a ${"), (Punctuation, "{"), (Identifier, "k"), (Punctuation, ":"),
             (TokenClass.String, "`b${"), (Identifier, "x"), (TokenClass.String, "}`"), (Punctuation, "}"), (Punctuation, "."),
             (Identifier, "k"), (TokenClass.String, "} c")],
            lines[0]);
        // After the closing backtick, / is division.
        Assert.Equal([(TokenClass.String, "d ${"), (Identifier, "y"), (TokenClass.String, "}`"), (Operator, "/"), (Number, "2")], lines[1]);
    }

    [Fact]
    public void Registry_parses_DataWindow_and_ini_into_sections()
    {
        var srd = ParserRegistry.Parse(Source(
            "$PBExportHeader$d_emp.srd",
            "RELEASE 12.5;",
            "datawindow(units=0 color=1073741824 )",
            "header(height=76 color=\"536870912\" )",
            "table(column=(type=char(20) name=emp_name dbname=\"employee.emp_name\" )",
            " retrieve=\"PBSELECT( VERSION(400) TABLE(NAME=~\"employee~\" ) COLUMN(NAME=~\"employee.emp_name~\")) \" )",
            "text(band=header text=\"Emp Name\" name=emp_name_t )"), PbFileType.DataWindow);
        // No fallback means the structured DataWindow parse succeeded.
        Assert.False(srd.UsedFallback);
        Assert.Same(DataWindowTokenizer.Instance, srd.Tokenizer);
        // The top-level children appear in this order regardless of the order of the source lines.
        Assert.Equal(["exportheader", "keyfeatures", "dwproperties", "group:bands", "table"], srd.Root.Children.Select(c => c.Key));
        var nodes = srd.Root.DescendantsAndSelf().ToList();
        // The header band's non-detail child holds the text object, keyed by its name.
        Assert.Equal(["object:emp_name_t"], nodes.Single(n => n.Key == "band:header").Children.Single(c => !c.IsSemanticDetail).Children.Select(c => c.Key));
        Assert.Contains(nodes, n => n.Key == "column:emp_name");
        // The keyword's case is folded through the tokenizer.
        Assert.Equal(["release 12.5;"], nodes.Single(n => n.Key == "property:release").CompareLines);

        var ini = ParserRegistry.Parse(Source("; top", "[B]", "x=1", "[A]", "y=2"), PbFileType.Ini);
        Assert.Same(IniTokenizer.Instance, ini.Tokenizer);
        // Keys are lower-cased and sorted. The lines before the first header form a section with
        // an empty name, which sorts first, and [A] comes before [B] even though [B] comes first
        // in the source.
        Assert.Equal(["section:", "section:a", "section:b"], ini.Root.Children.Select(c => c.Key));
        // A section's lines start with its header line.
        Assert.Equal(["[A]", "y=2"], ini.Root.Children[1].Lines);
    }

    [Fact]
    public void JavaScript_expression_arrow_ends_on_its_own_line()
    {
        // The expression-bodied arrow has to end at its own line, or the function declared after
        // it would be swallowed.
        var js = ParserRegistry.Parse(Source("const twice = x => x * 2;", "function add(a, b) {", "  return a + b;", "}"), PbFileType.JavaScript);
        var functions = js.Root.Children.Single(c => c.Kind == NodeKind.Group).Children;
        // Order() makes the check independent of the order in which the group lists the functions.
        Assert.Equal(["add", "twice"], functions.Select(f => f.Name).Order());
    }

    [Fact]
    public void Xml_nesting_past_the_limit_is_compared_as_text_even_with_a_DTD()
    {
        // One level deeper than the parser allows.
        var depth = PrineVik.Core.Parsing.Xml.XmlDocumentParser.MaxElementDepth + 1;
        var nested = string.Concat(Enumerable.Repeat("<a>", depth)) + string.Concat(Enumerable.Repeat("</a>", depth));
        // Structure parsing is requested and a DOCTYPE is present, yet the depth limit still
        // forces the text fallback.
        var xml = ParserRegistry.Parse(Source("<!DOCTYPE a>", nested), PbFileType.Xml, new ParseOptions { ParseXmlStructure = true });
        Assert.True(xml.UsedFallback);
    }

    /// <summary>
    /// Joins the lines with \n and reads the result as UTF-8.
    /// </summary>
    static SourceText Source(params string[] lines) => SourceText.FromString(string.Join("\n", lines), PbTextEncoding.Utf8);
}
