/*
 * Builds one report document by hand and checks how the HTML, CSV and Markdown writers render it.
 * It then checks that Save writes each of six formats chosen from the file extension. The document
 * has a table whose first cell needs escaping and a diff block with one line of each kind,
 * including an excluded one. Each writer's escaping and per-kind output is therefore tested
 * against the same input.
 */
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Reporting;
using PrineVik.Core.Settings;

namespace PrineVik.Tests;

public class ReportWriterTests
{
    /// <summary>
    /// Holds a comma, double quotes, angle brackets, an ampersand and a pipe, so every format has
    /// something it must escape.
    /// </summary>
    private const string Awkward = "w_a, \"b\" <c> & d|e";

    /// <summary>One table whose first cell needs escaping in every format, and one diff block holding every line kind.</summary>
    private static ReportDocument Document()
    {
        // Shorthand that passes empty collections for the last two constructor arguments.
        static ReportDiffLine Line(LineChangeKind kind, int? oldLine, int? newLine, string oldText, string newText)
            => new(kind, oldLine, newLine, oldText, newText, [], []);

        ReportTable table = new(["Name", "Status"],
        [
            new([Awkward, "New"], ChangeStatus.New),
            new(["w_b", "Unchanged"], ChangeStatus.Unchanged),
        ]);
        // The last line is Unchanged in kind but is marked Excluded through a with expression, and
        // the writers treat it as its own kind.
        ReportDiffBlock block = new(null,
        [
            Line(LineChangeKind.Unchanged, 1, 1, "forward", "forward"),
            Line(LineChangeKind.Deleted, 2, null, "int i", ""),
            Line(LineChangeKind.Added, null, 2, "", "\tlong i"),
            Line(LineChangeKind.Modified, 3, 3, "a = 1", "a = 2"),
            Line(LineChangeKind.Unchanged, 4, 4, "x", "x") with { Excluded = true },
        ]);

        return new ReportDocument("Comparison Report", ReportKind.Comparison,
            new ReportMetadata("old.pbl", "new.pbl", null, [new("Compare mode", "Parsed")]),
            [
                new("Entries", null, null, table, []),
                new("w_main.srw", null, ChangeStatus.Modified, null, [block]),
            ])
        {
            Footer = new ReportFooter("Made with prinevik.", "See", "https://prinevik.example/"),
        };
    }

    [Fact]
    public void Html_escapes_text_shades_rows_from_the_settings_and_marks_each_line_kind()
    {
        // Create returns a general writer, and the text formats are cast to ITextReportWriter to
        // get a string. Only NewHighlight is set, and it is expected on both the New table row and
        // the Added diff line. A tab size of 4 expands the tab in the added line.
        var writer = (ITextReportWriter)ReportWriters.Create(ReportFormat.Html,
            new ColourSettings { NewHighlight = "#123456" }, tabSize: 4);

        string html = writer.WriteText(Document());

        Assert.StartsWith("<!DOCTYPE html>", html);
        // The New row takes the configured colour inline. Its cell has quotes, brackets and the
        // ampersand turned into entities, while the pipe passes through unchanged.
        Assert.Contains("<tr style=\"background:#123456\"><td>w_a, &quot;b&quot; &lt;c&gt; &amp; d|e</td><td>New</td></tr>", html);
        // The Unchanged row gets no style attribute.
        Assert.Contains("<tr><td>w_b</td><td>Unchanged</td></tr>", html);
        Assert.Contains("<h2>w_main.srw [Modified]</h2>", html);
        Assert.Contains("<p class=\"meta\">Compare mode: Parsed</p>", html);
        // An added line leaves the old-number cell empty and shows its tab as four spaces.
        Assert.Contains("<tr class=\"added\" style=\"background:#123456\"><td class=\"n\"></td><td class=\"n\">2</td><td>+</td><td>    long i</td></tr>", html);
        // Splitting on a row's opening tag yields one more piece than there are matches. The
        // expected counts are 1 unchanged, 1 deleted, 2 modified and 2 excluded.
        Assert.Equal([1, 1, 2, 2], new[] { "unchanged", "deleted", "modified", "excluded" }
            .Select(kind => html.Split($"<tr class=\"{kind}\"").Length - 1));
        Assert.Contains("<a href=\"https://prinevik.example/\">", html);
        // The raw <c> from the table cell must never appear unescaped.
        Assert.DoesNotContain("<c>", html);
    }

    [Fact]
    public void Csv_writes_one_quoted_record_per_table_row_and_per_diff_line()
    {
        string csv = ((ITextReportWriter)ReportWriters.Create(ReportFormat.Csv)).WriteText(Document());

        // Table rows come first, under a Section,Name,Status header, followed by a second header
        // for diff lines. Only the awkward cell is quoted, with its inner quotes doubled. Missing
        // line numbers and texts are left empty, the tab stays literal, the excluded line reports
        // kind Excluded, and the output ends with a newline.
        Assert.Equal(
            """
            Section,Name,Status
            Entries,"w_a, ""b"" <c> & d|e",New
            Entries,w_b,Unchanged
            Section,Kind,Old line,New line,Old text,New text
            w_main.srw,Unchanged,1,1,forward,forward
            w_main.srw,Deleted,2,,int i,
            w_main.srw,Added,,2,,	long i
            w_main.srw,Modified,3,3,a = 1,a = 2
            w_main.srw,Excluded,4,4,x,x

            """, csv);
    }

    [Fact]
    public void Markdown_writes_headings_an_escaped_table_and_a_diff_block()
    {
        string md = ((ITextReportWriter)ReportWriters.Create(ReportFormat.Markdown)).WriteText(Document());

        // Markdown uses \n line endings and lists the metadata as bullets under the title.
        Assert.StartsWith("# Comparison Report\n\n- Old: old.pbl\n- New: new.pbl\n- Compare mode: Parsed\n", md);
        // Only the pipe is escaped, with a backslash, because it would otherwise split the cell;
        // quotes and brackets stay as they are.
        Assert.Contains("| Name | Status |\n| --- | --- |\n| w_a, \"b\" <c> & d\\|e | New |\n| w_b | Unchanged |\n", md);
        // The heading has two spaces before the status. In the diff fence, a Modified line becomes
        // a - and + pair, the tab stays raw, and the excluded line appears as space-prefixed
        // context.
        Assert.Contains("## w_main.srw  [Modified]\n\n```diff\n forward\n-int i\n+\tlong i\n-a = 1\n+a = 2\n x\n x\n```\n", md);
        Assert.EndsWith("Made with prinevik.\n\nSee https://prinevik.example/\n", md);
    }

    [Fact]
    public void Save_writes_every_format_its_extension_names()
    {
        // This test makes its own folder and deletes it in finally, because the class has no
        // Dispose.
        string folder = Directory.CreateTempSubdirectory("prinevik-report-").FullName;

        try
        {
            // Each pair gives a file name and the text its content must start with. The ! asserts
            // that FromExtension recognises each of the six extensions.
            foreach ((string name, string start) in new[]
            {
                ("r.html", "<!DOCTYPE html>"), ("r.csv", "Section,"), ("r.md", "# "),
                ("r.json", "{"), ("r.rtf", @"{\rtf1"), ("r.pdf", "%PDF-1.4"),
            })
            {
                string path = Path.Combine(folder, name);
                ReportWriters.Save(Document(), path, ReportWriters.FromExtension(path)!.Value);
                Assert.StartsWith(start, File.ReadAllText(path));
            }
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }
}
