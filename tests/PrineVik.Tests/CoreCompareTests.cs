/*
 * Tests core parsing, comparison, line diffing, text decoding and startup arguments directly,
 * without the command-line layer. Calc is a small user object export with one function and a
 * create script. EditedCalc changes that function's body and appends of_sub; the CLI tests reuse
 * both. Comparison nodes are looked up by key, such as function:of_add(integer,integer), which
 * joins the name and the parameter types.
 */
using System.Text;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Hosting;
using PrineVik.Core.Parsing;
using PrineVik.Core.Text;

namespace PrineVik.Tests;

public class CoreCompareTests
{
    internal const string Calc =
        "$PBExportHeader$n_calc.sru\r\nforward\r\nglobal type n_calc from nonvisualobject\r\nend type\r\nend forward\r\n\r\n" +
        "global type n_calc from nonvisualobject\r\nend type\r\nglobal n_calc n_calc\r\n\r\n" +
        "forward prototypes\r\npublic function integer of_add (integer a, integer b)\r\nend prototypes\r\n\r\n" +
        "public function integer of_add (integer a, integer b);return a + b\r\nend function\r\n\r\n" +
        "on n_calc.create\r\nTriggerEvent( this, \"constructor\" )\r\nend on\r\n";

    internal static string EditedCalc => Calc.Replace("return a + b", "return a + b + 0")
        + "\r\npublic function integer of_sub (integer a, integer b);return a - b\r\nend function\r\n";

    [Fact]
    public void Compare_of_two_exports_shows_the_edited_function_modified_and_the_added_one_new()
    {
        var old = ParserRegistry.ParseBytes(Encoding.ASCII.GetBytes(Calc), "n_calc.sru");
        var @new = ParserRegistry.ParseBytes(Encoding.ASCII.GetBytes(EditedCalc), "n_calc.sru");

        var comparison = DocumentComparer.Compare(old, @new);

        // ToDictionary would throw on a duplicate, so this also requires keys to be unique across
        // the tree.
        var byKey = comparison.Root.DescendantsAndSelf().ToDictionary(n => n.Key);
        Assert.Equal(ChangeStatus.Modified, byKey["function:of_add(integer,integer)"].Status);
        Assert.Equal(ChangeStatus.New, byKey["function:of_sub(integer,integer)"].Status);
        Assert.Equal(ChangeStatus.Unchanged, byKey["script:n_calc.create"].Status);
        Assert.False(comparison.Identical);
        Assert.True(DocumentComparer.Compare(old, old).Identical);
    }

    [Fact]
    public void Line_diff_pairs_a_changed_line_and_lists_added_and_deleted_ones()
    {
        // Row by row: keep matches; the li_count lines differ only in the digit and pair as
        // Modified; gone has no partner and is Deleted; tail matches; added is Added. That gives 1
        // added, 1 deleted and 1 modified.
        var result = LineDiffEngine.Diff(
            ["keep", "int li_count = 1", "gone", "tail"],
            ["keep", "int li_count = 2", "tail", "added"]);

        Assert.Equal(
            [LineChangeKind.Unchanged, LineChangeKind.Modified, LineChangeKind.Deleted, LineChangeKind.Unchanged, LineChangeKind.Added],
            result.Rows.Select(r => r.Kind));
        Assert.Equal((1, 1, 1), (result.Added, result.Deleted, result.Modified));
        // The change in the new line starts at index 15, the digit after "int li_count = ", and is
        // 1 character long.
        Assert.Equal([new TextRange(15, 1)], result.Rows[1].NewRanges);
        // With 3 lines of context, all changes join one hunk covering the 4 lines of each side.
        // With 0 context, the Modified and Deleted rows form one hunk and the trailing Added row
        // another, so there are 2.
        Assert.Equal("@@ -1,4 +1,4 @@", Assert.Single(result.ToHunks(3)).Header);
        Assert.Equal(2, result.ToHunks(0).Count);
    }

    [Fact]
    public void Source_text_decodes_an_ansi_and_a_utf16_export()
    {
        // With no byte order mark the bytes are read as ANSI, so 0xE9 decodes as é, and CRLF
        // becomes NewLine.
        var ansi = SourceText.FromBytes([.. "$PBExportHeader$w.srw\r\n// caf"u8, 0xE9, .. "\r\n"u8]);
        Assert.Equal(PbTextEncoding.Ansi, ansi.Encoding);
        Assert.Equal(["$PBExportHeader$w.srw", "// café"], ansi.Lines);
        Assert.Equal("\r\n", ansi.NewLine);

        // FF FE is the UTF-16 little-endian byte order mark; the LF line ends become NewLine.
        var utf16 = SourceText.FromBytes([0xFF, 0xFE, .. Encoding.Unicode.GetBytes("$PBExportHeader$w.srw\n// ü")]);
        Assert.Equal(PbTextEncoding.Utf16Le, utf16.Encoding);
        Assert.True(utf16.HasByteOrderMark);
        Assert.Equal(["$PBExportHeader$w.srw", "// ü"], utf16.Lines);
        Assert.Equal("\n", utf16.NewLine);
    }

    [Fact]
    public void Startup_two_names_do_not_overrule_a_given_File2()
    {
        // An explicit -File2 keeps x.sru; the two bare names set neither File1 nor a mode.
        var startup = StartupArguments.Parse(["-File2", "x.sru", "a.sru", "b.sru"]);
        Assert.Equal((StartupMode.None, null, "x.sru"), (startup.Mode, startup.File1, startup.File2));
    }
}
