/*
 * Checks how prinevik-ci handles bad invocations, running it as a process in a temp folder. Every
 * usage error must exit 2 with empty stdout and its code in the JSON envelope. It must also leave
 * the input library byte-for-byte unchanged, which matters for --out lib.pbl, since that names the
 * input itself. A prinevik-cli command draws a hint naming that tool, and unknown options are
 * listed in the order they were given.
 */
namespace PrineVik.Tests;

/// <summary>CliHost's error paths, through prinevik-ci.</summary>
public sealed class CliHostTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("host-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Theory]
    [InlineData("UNKNOWN_COMMAND", "frobnicate")]
    [InlineData("UNKNOWN_OPTION", "info", "lib.pbl", "--bogus")]
    [InlineData("BAD_ARGUMENTS", "compare-lib", "lib.pbl", "lib.pbl", "--changed-only=maybe")]
    [InlineData("BAD_ARGUMENTS", "info", "lib.pbl", "--out", "lib.pbl")]
    public void Usage_errors_exit_2_with_their_code(string expected, params string[] args)
    {
        var library = Ci.Library("x").Write(Path.Combine(_dir, "lib.pbl"));
        var before = File.ReadAllBytes(library);

        // --format json is appended in every case so stderr carries the envelope that ErrorCode
        // parses.
        var (code, output, err) = Ci.Run(_dir, [.. args, "--format", "json"]);

        Assert.Equal((2, "", expected), (code, output, Ci.ErrorCode(err)));
        Assert.Equal(before, File.ReadAllBytes(library));
    }

    [Fact]
    public void A_prinevik_cli_command_is_unknown_with_a_hint_naming_prinevik_cli()
    {
        var (code, _, err) = Ci.Run(_dir, "merge3", "a", "b", "c");

        Assert.Equal(2, code);
        Assert.Contains("prinevik-ci: Unknown command 'merge3'.", err);
        Assert.Contains("hint: 'merge3' is in prinevik-cli", err);
    }

    [Fact]
    public void Unknown_options_are_named_in_the_order_they_were_supplied()
    {
        var (code, _, err) = Ci.Run(_dir, "info", Ci.Library("x").Write(Path.Combine(_dir, "lib.pbl")), "--zeta", "1", "--alpha", "2");

        Assert.Equal(2, code);
        Assert.Contains("Unknown options for 'info': --zeta, --alpha", err);
    }
}
