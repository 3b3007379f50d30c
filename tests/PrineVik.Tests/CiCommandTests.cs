/*
 * Runs the prinevik-ci tool end to end as a separate dotnet process in a temporary folder, then
 * checks its exit code, its stdout and the JSON error envelope on its stderr. Ci holds the process
 * runner, a builder for a small window export and a builder for a three-entry library; the CLI and
 * host tests reuse them. Each CiCommandTests instance gets its own folder, and its constructor
 * writes three libraries there. old and same are built from the same input, while new changes the
 * window's open event and adds d_new.srd, so comparisons have both an equal pair and a differing
 * pair. Dispose deletes the folder.
 */
using System.Diagnostics;
using System.Text.Json;
using PrineVik.Core.Pbl;

namespace PrineVik.Tests;

/// <summary>
/// Runs prinevik-ci through its own entry point, as a process: CliOutput writes to the standard
/// streams themselves, which Console.SetOut does not redirect.
/// </summary>
internal static class Ci
{
    /// <summary>
    /// Uses dir as the working directory, so relative library names in args resolve against the
    /// test's temp folder.
    /// </summary>
    public static (int Code, string Out, string Err) Run(string dir, params string[] args) => Program("prinevik-ci", dir, args);

    /// <summary>One of the programs as a process; <paramref name="environment"/> adjusts its variables.</summary>
    public static (int Code, string Out, string Err) Program(string program, string dir, string[] args,
        Action<IDictionary<string, string?>>? environment = null)
    {
        // When DOTNET_HOST_PATH is set, it names the dotnet executable to launch; otherwise dotnet
        // is looked up on PATH.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = dir,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // The callback edits the child's environment dictionary, which starts as a copy of this
        // process's variables; the CLI tests use it to redirect the licence store.
        environment?.Invoke(start.Environment);
        // The tool's dll must sit beside the test assembly; it goes first so dotnet runs it, and
        // ArgumentList passes each following arg as one argument, spaces included.
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        // Stderr is drained on a task while stdout is read synchronously; reading one stream to
        // its end before starting the other could stall if the child filled the unread pipe.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        // Both streams have ended by now; waiting for exit makes ExitCode readable.
        process.WaitForExit();
        // Result blocks until stderr's read task completes, which follows from the child having
        // exited.
        return (process.ExitCode, output, error.Result);
    }

    /// <summary>The error code of a JSON error envelope on stderr.</summary>
    public static string? ErrorCode(string err) =>
        JsonDocument.Parse(err).RootElement.GetProperty("error").GetProperty("code").GetString();

    /// <summary>
    /// Builds a minimal window export with CRLF line ends whose open event holds body; tests vary
    /// only the body to get entries that differ in one event.
    /// </summary>
    public static string Window(string body) =>
        "$PBExportHeader$w_main.srw\r\nforward\r\nglobal type w_main from window\r\nend type\r\nend forward\r\n\r\n"
        + "global type w_main from window\r\ninteger width = 800\r\nend type\r\nglobal w_main w_main\r\n\r\n"
        + "event open;" + body + "\r\nend event\r\n";

    /// <summary>
    /// Builds an ANSI library commented UI with two source entries (a window and a function) and a
    /// 700-byte binary w_main.win; the info test expects counts of 2 source and 1 compiled.
    /// </summary>
    public static PblBuilder Library(string body) => new PblBuilder(PblFlavour.Ansi) { Comment = "UI" }
        .Add("w_main.srw", Window(body), comment: "Main window")
        .Add("f_util.srf", "$PBExportHeader$f_util.srf\r\nglobal type f_util from function_object\r\nend type\r\n")
        .Add("w_main.win", new byte[700]);
}

public sealed class CiCommandTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder and files.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("ci-").FullName;

    public CiCommandTests()
    {
        // old.pbl and same.pbl come from the same input, so compare-lib between them exits 0;
        // new.pbl changes the body to open(w_y) and adds d_new.srd.
        Ci.Library("open(w_x)").Write(Path.Combine(_dir, "old.pbl"));
        Ci.Library("open(w_x)").Write(Path.Combine(_dir, "same.pbl"));
        Ci.Library("open(w_y)").Add("d_new.srd", "release 12;").Write(Path.Combine(_dir, "new.pbl"));
    }

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private (int Code, string Out, string Err) Run(params string[] args) => Ci.Run(_dir, args);

    private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

    [Fact]
    public void Info_reports_header_and_counts()
    {
        // old.pbl resolves in _dir, which is the child's working directory.
        var (code, output, _) = Run("info", "old.pbl", "--format", "json");

        Assert.Equal(0, code);
        var info = Json(output);
        // The expected values follow from Library: comment UI, not embedded, two source entries
        // and one compiled entry.
        Assert.Equal(("UI", false, 2, 1), (info.GetProperty("comment").GetString(), info.GetProperty("embedded").GetBoolean(),
            info.GetProperty("counts").GetProperty("source").GetInt32(), info.GetProperty("counts").GetProperty("compiled").GetInt32()));
    }

    [Fact]
    public void List_filters_by_glob_and_refuses_a_missing_exact_name()
    {
        // Text after ! is a glob over entry names; *.srw matches only w_main.srw, and --comments
        // adds the comment given when the entry was built.
        var (code, output, _) = Run("list", "old.pbl!*.srw", "--comments", "--format", "json");
        var entry = Assert.Single(Json(output).GetProperty("entries").EnumerateArray());
        Assert.Equal((0, "w_main.srw", "Main window"), (code, entry.GetProperty("name").GetString(), entry.GetProperty("comment").GetString()));

        // A name with no glob characters must exist; a missing one exits 2 with ENTRY_NOT_FOUND
        // instead of printing an empty list.
        var missing = Run("list", "old.pbl!w_gone.srw", "--format", "json");
        Assert.Equal((2, "ENTRY_NOT_FOUND"), (missing.Code, Ci.ErrorCode(missing.Err)));
    }

    [Fact]
    public void Validate_tells_sound_damaged_and_missing_apart_and_writes_a_report()
    {
        // With BreakChainOf set to w_main.win, the written library is one that validate counts as
        // damaged and reports under CHAIN_LENGTH.
        var damaged = Ci.Library("x");
        damaged.BreakChainOf = "w_main.win";
        damaged.Write(Path.Combine(_dir, "damaged.pbl"));

        // A sound library alone exits 0, but one damaged library among the inputs makes the whole
        // run exit 2, and the summary counts 1 valid and 1 damaged.
        Assert.Equal(0, Run("validate", "old.pbl").Code);
        var (code, output, _) = Run("validate", "old.pbl", "damaged.pbl", "--output", "v.md");
        Assert.Equal(2, code);
        Assert.Contains("1 valid, 1 damaged", output);
        Assert.Contains("CHAIN_LENGTH", File.ReadAllText(Path.Combine(_dir, "v.md")));
        // A path that does not exist exits 2 with FILE_NOT_FOUND in the JSON envelope.
        var missing = Run("validate", "gone.pbl", "--format", "json");
        Assert.Equal((2, "FILE_NOT_FOUND"), (missing.Code, Ci.ErrorCode(missing.Err)));
    }

    [Fact]
    public void Validate_report_counts_a_damaged_library_and_leaves_those_never_opened_blank()
    {
        var damaged = Ci.Library("x");
        damaged.BreakChainOf = "w_main.win";
        damaged.Write(Path.Combine(_dir, "damaged.pbl"));
        // This sets up three failure kinds. damaged.pbl opens but is damaged, junk.pbl is not a
        // library, and app.pbt is a target whose LibList names gone.pbl, which does not exist.
        File.WriteAllText(Path.Combine(_dir, "junk.pbl"), "not a library");
        File.WriteAllText(Path.Combine(_dir, "app.pbt"), "appname \"app\";\r\nLibList \"gone.pbl\";\r\n");

        // The exit code is ignored; only the CSV is checked. Row 0 is not checked, and rows 1 to 3
        // follow the inputs, with gone.pbl arriving through the target.
        Run("validate", "damaged.pbl", "junk.pbl", "app.pbt", "--output", "v.csv");
        var rows = File.ReadAllLines(Path.Combine(_dir, "v.csv"));
        // Only the damaged library has counts (1 and 0); libraries that were never opened leave
        // those columns empty rather than writing zero.
        Assert.StartsWith("Libraries,damaged,damaged.pbl,1,0,", rows[1]);
        Assert.StartsWith("Libraries,unreadable,junk.pbl,,,", rows[2]);
        Assert.StartsWith("Libraries,missing,gone.pbl,,,", rows[3]);
    }

    [Fact]
    public void Compare_lib_exits_on_difference_and_honours_its_options()
    {
        // Libraries built from the same input exit 0; a difference exits 1.
        Assert.Equal(0, Run("compare-lib", "old.pbl", "same.pbl").Code);

        // With --changed-only the listing drops unchanged entries, yet entryCount is 2 and
        // counts.unchanged still reports 1.
        var (code, output, _) = Run("compare-lib", "old.pbl", "new.pbl", "--changed-only", "--format", "json");
        var result = Json(output);
        Assert.Equal((1, 2, 1), (code, result.GetProperty("entryCount").GetInt32(), result.GetProperty("counts").GetProperty("unchanged").GetInt32()));

        // Compares two folders of loose sources. --pair ties w_main.srw in a to w_main2.srw in b;
        // their contents are equal, so binary mode reports the pair as renamed-unchanged.
        Directory.CreateDirectory(Path.Combine(_dir, "a"));
        Directory.CreateDirectory(Path.Combine(_dir, "b"));
        File.WriteAllText(Path.Combine(_dir, "a", "w_main.srw"), Ci.Window("open(w_x)"));
        File.WriteAllText(Path.Combine(_dir, "b", "w_main2.srw"), Ci.Window("open(w_x)"));
        var paired = Run("compare-lib", "a", "b", "--pair", "w_main.srw=w_main2.srw", "--mode", "binary", "--format", "json");
        Assert.Equal("renamed-unchanged", Json(paired.Out).GetProperty("entries")[0].GetProperty("status").GetString());
        // A pair naming an entry that is absent on its side is refused with exit 2 and
        // ENTRY_NOT_FOUND.
        var unpaired = Run("compare-lib", "a", "b", "--pair", "w_main.srw=w_none.srw", "--format", "json");
        Assert.Equal((2, "ENTRY_NOT_FOUND"), (unpaired.Code, Ci.ErrorCode(unpaired.Err)));

        // A library cut short inside a folder is left out with a note; the rest is compared.
        File.WriteAllBytes(Path.Combine(_dir, "a", "cut.pbl"), File.ReadAllBytes(Path.Combine(_dir, "old.pbl"))[..3000]);
        // The first 3000 bytes of old.pbl do not form a readable library. The comparison notes
        // this and goes on, exiting 1 because a and b still differ.
        var cut = Run("compare-lib", "a", "b");
        Assert.Equal(1, cut.Code);
        Assert.Contains("cut.pbl is not a PowerBuilder library", cut.Out);
    }

    [Fact]
    public void Compare_lib_notes_a_compiled_form_set_aside_for_its_source()
    {
        // Folders o and n each get an identical app.pbl holding n_calc.sru.
        foreach (var side in new[] { "o", "n" })
            new PblBuilder(PblFlavour.Ansi).Add("n_calc.sru", "global type n_calc from nonvisualobject\r\nend type\r\n")
                .Write(Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, side)).FullName, "app.pbl"));
        // Only o gets shared.pbd, holding a compiled n_calc.udo for the same object; the run exits
        // 0 and reports one compiled-set-aside note.
        new PblBuilder(PblFlavour.Ansi).Add("n_calc.udo", new byte[600]).Write(Path.Combine(_dir, "o", "shared.pbd"));

        var (code, output, _) = Run("compare-lib", "o", "n", "--format", "json");
        var note = Assert.Single(Json(output).GetProperty("notes").EnumerateArray());
        Assert.Equal((0, "compiled-set-aside"), (code, note.GetProperty("kind").GetString()));
    }

    [Fact]
    public void Report_renders_the_summary_whatever_the_differences()
    {
        // Unlike compare-lib, report exits 0 even though old and new differ; the first section's
        // table has 2 rows.
        var (code, output, _) = Run("report", "summary-changes", "old.pbl", "new.pbl", "--format", "json");
        var report = Json(output).GetProperty("report");
        Assert.Equal((0, "ComparisonChanges"), (code, report.GetProperty("kind").GetString()));
        Assert.Equal(2, report.GetProperty("sections")[0].GetProperty("table").GetProperty("rows").GetArrayLength());

        // --output sends the report to a file, and the CSV names the added d_new.srd.
        Assert.Equal(0, Run("report", "summary", "old.pbl", "new.pbl", "--output", "r.csv").Code);
        Assert.Contains("d_new.srd", File.ReadAllText(Path.Combine(_dir, "r.csv")));
        // prinevik-ci refuses the full report kind with exit 2.
        Assert.Equal(2, Run("report", "full", "old.pbl", "new.pbl").Code);
    }

    [Fact]
    public void Check_finds_conflict_markers_and_refuses_a_library()
    {
        File.WriteAllText(Path.Combine(_dir, "clean.srw"), Ci.Window("open(w_x)"));
        // merged.srw carries merge conflict markers inside its open event.
        File.WriteAllText(Path.Combine(_dir, "merged.srw"), Ci.Window("\r\n<<<<<<< ours\r\nopen(w_x)\r\n=======\r\nopen(w_y)\r\n>>>>>>> theirs"));

        Assert.Equal(0, Run("check", "clean.srw").Code);
        // The run exits 1 when any finding exists, and only merged.srw yields one. A library given
        // to check exits 2.
        var (code, output, _) = Run("check", "clean.srw", "merged.srw", "--format", "json");
        var finding = Assert.Single(Json(output).GetProperty("findings").EnumerateArray());
        Assert.Equal((1, "parse.conflict-markers"), (code, finding.GetProperty("code").GetString()));
        Assert.Equal(2, Run("check", "old.pbl").Code);
    }

    [Fact]
    public void Schema_serves_every_published_schema()
    {
        var (code, output, _) = Run("schema", "--format", "json");
        Assert.Equal(0, code);
        // Nine names in sorted order: the eight commands plus error.
        Assert.Equal(["check", "compare-lib", "error", "help", "info", "list", "report", "schema", "validate"],
            Json(output).GetProperty("schemas").EnumerateArray().Select(s => s.GetString()));

        // Without --format json, the schema still comes out as JSON; the info schema declares
        // containerStart.
        var info = Run("schema", "info");
        Assert.Contains("containerStart", Json(info.Out).GetProperty("properties").EnumerateObject().Select(p => p.Name));
        // compare belongs to prinevik-cli, so prinevik-ci has no schema for it and exits 2 with
        // UNKNOWN_SCHEMA.
        var unknown = Run("schema", "compare", "--format", "json");
        Assert.Equal((2, "UNKNOWN_SCHEMA"), (unknown.Code, Ci.ErrorCode(unknown.Err)));
    }

    [Fact]
    public void Help_lists_the_commands_and_documents_one()
    {
        var (code, output, _) = Run("help", "--format", "json");
        Assert.Equal(0, code);
        // Eight commands: the schema list without error.
        Assert.Equal(8, Json(output).GetProperty("commands").GetArrayLength());

        // --help after a command documents that command and exits 0; help for a command this tool
        // lacks exits 2.
        var one = Run("compare-lib", "--help");
        Assert.Equal(0, one.Code);
        Assert.Contains("--changed-only", one.Out);
        Assert.Equal(2, Run("help", "merge").Code);
    }
}
