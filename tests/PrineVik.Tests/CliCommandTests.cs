/*
 * Tests prinevik-cli's commands in two ways. Run starts the tool as a process with its licence
 * store pointed at the temp folder and the licence variables removed; the gate and license tests
 * use it. Handle calls one command handler inside this process, past the gate. It first runs the
 * tool's entry point with schema so that CliTool.Current is set, then parses the arguments with
 * --out appended and reads the payload back from that file. Since CliTool.Current is static, the
 * class sits in the Console collection, which xUnit does not run in parallel with itself. The
 * constructor writes Calc, its edited form, and ui.pbl holding Calc without its header plus a
 * 700-byte w_main.win.
 */
using System.Text;
using System.Text.Json;
using PrineVik.Cli;
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Commands;
using PrineVik.Cli.Output;
using PrineVik.Core.Pbl;

namespace PrineVik.Tests;

/// <summary>
/// prinevik-cli's own commands. This machine has no licence, so the gated ones run behind the gate:
/// their handler is called as CliHost calls it, with the payload sent to a file through --out.
/// </summary>
[Collection("Console")]
public sealed class CliCommandTests : IDisposable
{
    /// <summary>
    /// Calc minus its first line, the export header; ui.pbl stores this body, and the export test
    /// shows that export puts the header back.
    /// </summary>
    private static readonly string Body = CoreCompareTests.Calc[(CoreCompareTests.Calc.IndexOf('\n') + 1)..];
    private readonly string _dir = Directory.CreateTempSubdirectory("cli-").FullName;

    public CliCommandTests()
    {
        File.WriteAllText(P("old.sru"), CoreCompareTests.Calc);
        File.WriteAllText(P("new.sru"), CoreCompareTests.EditedCalc);
        new PblBuilder(PblFlavour.Ansi).Add("n_calc.sru", Body).Add("w_main.win", new byte[700]).Write(P("ui.pbl"));
    }

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private string P(string name) => Path.Combine(_dir, name);

    /// <summary>One handler, as CliHost runs it once the gate has passed; returns the exit code and the payload.</summary>
    private (int Code, string Out) Handle(params string[] args)
    {
        // prinevik-cli's entry point sets CliTool.Current to its own tool; schema runs ungated.
        typeof(LicenceCommands).Assembly.EntryPoint!.Invoke(null, [new[] { "schema", "--quiet" }]);
        // The entry point run above set CliTool.Current; its Handlers table is keyed by command
        // name.
        var tool = CliTool.Current!;
        // --out is appended after the caller's args, so every payload lands in the payload file.
        var arguments = ArgumentList.Parse([.. args, "--out", P("payload")], CommandCatalog.FlagOptionNames(tool));
        // Only --format json selects JSON; any other value, or none, gives text.
        var format = arguments.GetValue("format") == "json" ? OutputFormat.Json : OutputFormat.Text;
        int code;
        // Commit runs after the handler returns; if the handler throws, Commit is skipped and the
        // exception reaches the test, which the Assert.Throws cases rely on.
        using (var output = new CliOutput(format, P("payload")))
        {
            // args[0] is the command name and selects the handler.
            code = tool.Handlers[args[0]](arguments, output);
            output.Commit();
        }
        // The file is read after the using block, once CliOutput has been disposed.
        return (code, File.ReadAllText(P("payload")));
    }

    private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

    /// <summary>prinevik-cli as a process, with a licence store of its own in an empty folder.</summary>
    private (int Code, string Out, string Err) Run(params string[] args) => Ci.Program("prinevik-cli", _dir, args, environment =>
    {
        // Pointing LOCALAPPDATA at the empty temp folder and removing both licence variables means
        // the child finds no licence.
        environment["LOCALAPPDATA"] = _dir;
        environment.Remove("PRINEVIK_LICENSE");
        environment.Remove("PRINEVIK_LICENSE_FILE");
    });

    [Fact]
    public void Gate_refuses_a_gated_command_on_this_unlicensed_machine_but_not_help_or_schema()
    {
        // compare is gated: it exits 5 with LICENSE_REQUIRED.
        var (code, _, err) = Run("compare", "old.sru", "new.sru", "--format", "json");
        Assert.Equal((5, "LICENSE_REQUIRED"), (code, Ci.ErrorCode(err)));

        // help runs ungated and exits 0 but reports the missing licence; schema also runs.
        var help = Run("help");
        Assert.Equal(0, help.Code);
        Assert.Contains("Not licensed: run 'prinevik-cli license status'", help.Out);
        Assert.Equal(0, Run("schema", "compare").Code);
    }

    [Fact]
    public void License_status_reports_no_licence_deactivate_succeeds_and_activate_wants_a_key()
    {
        // status exits 5 with state none on the production instance. deactivate with nothing
        // active exits 0, and activate without a key exits 2.
        var (code, output, _) = Run("license", "status", "--format", "json");
        Assert.Equal((5, "none", "production"), (code, Json(output).GetProperty("state").GetString(), Json(output).GetProperty("instance").GetString()));
        Assert.Equal(0, Run("license", "deactivate").Code);
        Assert.Equal(2, Run("license", "activate").Code);
    }

    [Fact]
    public void Export_writes_sources_only_and_refuses_existing_files_and_colliding_names()
    {
        // -d names the output folder. Only the source entry n_calc.sru is exported; the binary
        // w_main.win is not.
        var (code, output) = Handle("export", P("ui.pbl"), "-d", P("src"), "--format", "json");
        var file = Assert.Single(Json(output).GetProperty("files").EnumerateArray());
        Assert.Equal((0, "n_calc.sru"), (code, file.GetProperty("entry").GetString()));
        // The file equals Calc although the library holds Body, so export has written the header
        // line back.
        Assert.Equal(CoreCompareTests.Calc, File.ReadAllText(P("src/n_calc.sru")));

        // Exporting again into the same folder fails with FILE_EXISTS unless --overwrite is given.
        Assert.Equal("FILE_EXISTS", Assert.Throws<CliInputException>(() => Handle("export", P("ui.pbl"), "-d", P("src"))).Code);
        Assert.Equal(0, Handle("export", P("ui.pbl"), "-d", P("src"), "--overwrite").Code);

        // n_calc.sru and N_CALC.sru differ only in case; export treats them as colliding and
        // throws IOException before creating even the output folder.
        new PblBuilder(PblFlavour.Ansi).Add("n_calc.sru", Body).Add("N_CALC.sru", Body).Write(P("twice.pbl"));
        Assert.Throws<IOException>(() => Handle("export", P("twice.pbl"), "-d", P("twice")));
        Assert.False(Directory.Exists(P("twice")));
    }

    [Fact]
    public void Extract_writes_the_raw_payload_of_every_kind()
    {
        // !* selects every entry, and extract writes each raw payload, source and binary alike, so
        // fileCount is 2.
        var (code, output) = Handle("extract", P("ui.pbl") + "!*", "-d", P("raw"), "--format", "json");

        Assert.Equal((0, 2), (code, Json(output).GetProperty("fileCount").GetInt32()));
        // Unlike export, extract writes the stored Body as is, with no header added.
        Assert.Equal(Body, File.ReadAllText(P("raw/n_calc.sru")));
        // The binary entry comes out with its full 700 bytes.
        Assert.Equal(700, new FileInfo(P("raw/w_main.win")).Length);

        // Entry names after the library select those entries alone.
        Assert.Equal(0, Handle("extract", P("ui.pbl"), "w_main.win", "-d", P("one")).Code);
        // Only w_main.win is written into the folder.
        Assert.Equal(["w_main.win"], Directory.GetFiles(P("one")).Select(Path.GetFileName));
    }

    [Fact]
    public void A_library_cut_short_of_an_entry_is_an_IO_error_for_extract_and_compare()
    {
        // A library with one 20,000-byte entry is cut to its first 10,000 bytes, so the entry's
        // data runs past the end of the file.
        var library = new PblBuilder(PblFlavour.Ansi) { BreakChainOf = "w_big.win" }.Add("w_big.win", new byte[20_000]).Build();
        File.WriteAllBytes(P("cut.pbl"), library[..10_000]);

        // extract turns the read failure into a CliInputException coded IO_ERROR, while
        // CompareTarget.Read lets the IOException through.
        Assert.Equal("IO_ERROR", Assert.Throws<CliInputException>(() => Handle("extract", P("cut.pbl") + "!*", "-d", P("cut"))).Code);
        Assert.Throws<IOException>(() => new PrineVik.Core.Compare.CompareTarget(P("cut.pbl"), "w_big.win").Read());
    }

    [Fact]
    public void Compare_exits_1_on_a_difference_and_0_for_a_library_entry_equal_to_its_export()
    {
        // EditedCalc adds of_sub and changes of_add, so counts show new 1 and modified 1, and the
        // difference makes the exit code 1.
        var (code, output) = Handle("compare", P("old.sru"), P("new.sru"), "--format", "json");
        Assert.Equal((1, 1, 1), (code, Json(output).GetProperty("counts").GetProperty("new").GetInt32(), Json(output).GetProperty("counts").GetProperty("modified").GetInt32()));

        // --unified prints a line diff; the added function appears as a + line ending in LF,
        // though the inputs use CRLF.
        var unified = Handle("compare", P("old.sru"), P("new.sru"), "--unified");
        Assert.Contains("+public function integer of_sub (integer a, integer b);return a - b\n", unified.Out);

        // The library entry, named as library!entry, compares identical to old.sru even though the
        // stored body lacks old.sru's header line.
        var same = Handle("compare", P("ui.pbl") + "!n_calc.sru", P("old.sru"));
        Assert.Equal(0, same.Code);
        Assert.Contains("The two sides are identical.", same.Out);
    }

    [Fact]
    public void Merge3_writes_a_clean_merge_and_exits_3_on_a_conflict_even_when_forced()
    {
        // theirs.sru adds a line after the constructor trigger, a place new.sru leaves alone;
        // clash.sru rewrites of_add, which new.sru also changes.
        File.WriteAllText(P("theirs.sru"), CoreCompareTests.Calc.Replace("\"constructor\" )", "\"constructor\" )\r\n// created"));
        File.WriteAllText(P("clash.sru"), CoreCompareTests.Calc.Replace("return a + b", "return b + a"));

        // The arguments are first side, base, second side. new.sru and theirs.sru each change
        // old.sru in separate places, so the merge is clean, exits 0, and keeps both // created
        // and of_sub.
        var (code, output) = Handle("merge3", P("new.sru"), P("old.sru"), P("theirs.sru"), "--output", P("m.sru"));
        Assert.Equal(0, code);
        Assert.Contains("Merged result written to", output);
        var merged = File.ReadAllText(P("m.sru"));
        Assert.Contains("// created", merged);
        Assert.Contains("of_sub", merged);

        // of_add is changed differently on both sides, so the run exits 3, writes no output file,
        // and keys the conflict as function:of_add(integer,integer).
        var clash = Handle("merge3", P("new.sru"), P("old.sru"), P("clash.sru"), "--output", P("c.sru"), "--format", "json");
        Assert.Equal((3, false), (clash.Code, File.Exists(P("c.sru"))));
        Assert.Equal("function:of_add(integer,integer)", Json(clash.Out).GetProperty("conflicts")[0].GetProperty("key").GetString());
        // --force-partial writes the file anyway, but the exit code is still 3.
        Assert.Equal(3, Handle("merge3", P("new.sru"), P("old.sru"), P("clash.sru"), "--output", P("c.sru"), "--force-partial").Code);
        Assert.True(File.Exists(P("c.sru")));
    }

    [Fact]
    public void Merge3_forced_with_no_output_says_conflicts_remain()
    {
        File.WriteAllText(P("clash.sru"), CoreCompareTests.Calc.Replace("return a + b", "return b + a"));

        // Forced without --output, nothing is written; the payload ends by saying so, and the exit
        // code is 3.
        var (code, output) = Handle("merge3", P("new.sru"), P("old.sru"), P("clash.sru"), "--force-partial");
        Assert.Equal(3, code);
        Assert.EndsWith("Conflicts remain (no output file requested).\n", output);
    }

    [Fact]
    public void Report_script_shows_the_one_function_named_by_node()
    {
        // --node selects one function by its key; the CSV holds of_add's new body and nothing of
        // of_sub.
        var (code, output) = Handle("report", "script", P("old.sru"), P("new.sru"), "--node", "function:of_add(integer,integer)", "--report-format", "csv");

        Assert.Equal(0, code);
        Assert.Contains("return a + b + 0", output);
        Assert.DoesNotContain("of_sub", output);
        // Without --node, report script fails while its arguments are parsed.
        Assert.Throws<ArgumentParseException>(() => Handle("report", "script", P("old.sru"), P("new.sru")));
    }

    [Fact]
    public void Report_full_shows_the_whole_file_and_changes_only_what_changed()
    {
        // full includes unchanged parts such as the create script's TriggerEvent; changes keeps
        // only what changed, such as the new a - b body.
        var full = Handle("report", "full", P("old.sru"), P("new.sru"), "--report-format", "csv");
        var changes = Handle("report", "changes", P("old.sru"), P("new.sru"), "--report-format", "csv");

        Assert.Equal((0, 0), (full.Code, changes.Code));
        Assert.Contains("TriggerEvent", full.Out);
        Assert.DoesNotContain("TriggerEvent", changes.Out);
        Assert.Contains("return a - b", changes.Out);
    }

    [Fact]
    public void Parse_shows_the_tree_of_a_library_entry()
    {
        // Tree lines use |- and `- branches. of_add counts as 2 lines: its signature line with the
        // body, and end function.
        var (code, output) = Handle("parse", P("ui.pbl") + "!n_calc.sru");

        Assert.Equal(0, code);
        Assert.Contains("|- Functions\n|  `- of_add (integer a, integer b)  [2 lines]\n", output);
        // A .sru export parses with file type UserObject.
        Assert.Equal("UserObject", Json(Handle("parse", P("old.sru"), "--format", "json").Out).GetProperty("fileType").GetString());
    }

    [Fact]
    public void Parse_overview_names_the_update_table_of_a_DataWindow()
    {
        // A minimal .srd source whose table clause carries update="employee"; the overview reports
        // that value as the update table.
        File.WriteAllText(P("d_emp.srd"), "$PBExportHeader$d_emp.srd\r\nrelease 12.5;\r\ntable(column=(type=long name=emp_id dbname=\"employee.emp_id\" )\r\n"
            + " retrieve=\"SELECT emp_id FROM employee\" update=\"employee\" updatewhere=1 updatekeyinplace=no )\r\n");

        Assert.Contains("update table: employee\n", Handle("parse", P("d_emp.srd"), "--lines").Out);
    }

    [Fact]
    public void Tokens_dumps_a_file_and_a_single_line_in_a_named_language()
    {
        var (code, output) = Handle("tokens", P("old.sru"));
        Assert.Equal(0, code);
        Assert.Contains("    2     0  Keyword         forward\n", output);

        // --line tokenizes one string in the language named by --lang; return "a" yields Keyword,
        // Whitespace and String.
        var line = Json(Handle("tokens", "--line", "return \"a\"", "--lang", "powerscript", "--format", "json").Out);
        Assert.Equal(["Keyword", "Whitespace", "String"], line.GetProperty("lines")[0].GetProperty("tokens").EnumerateArray().Select(t => t.GetProperty("class").GetString()));
    }

    [Fact]
    public void Tokens_keeps_the_text_of_a_line()
    {
        // With --lang text the tokens keep their text, spaces included: hello, one space, world.
        var line = Json(Handle("tokens", "--line", "hello world", "--lang", "text", "--format", "json").Out);
        Assert.Equal(["hello", " ", "world"], line.GetProperty("lines")[0].GetProperty("tokens").EnumerateArray().Select(t => t.GetProperty("text").GetString()));
    }
}
