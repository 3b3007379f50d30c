/*
 * Each test writes a library with PblBuilder into a temporary folder, then opens or probes the
 * file through PblContainer and checks its listing, lookup, reading and validation. Dispose
 * deletes that folder, so a file written by one test is gone before the next test runs. The sample
 * library spreads its entries over several NOD* nodes, and one payload is too long for a single
 * DAT* block, so lookups must walk the tree and reads must follow a chain.
 */
using PrineVik.Core.Pbl;

namespace PrineVik.Tests;

public sealed class PblContainerTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own directory.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("pbl-").FullName;
    /// <summary>
    /// 1300 bytes that wrap from 255 back to 0 through the byte cast; this is more than one DAT*
    /// block holds, which the broken-chain test relies on.
    /// </summary>
    private static readonly byte[] Big = Enumerable.Range(0, 1300).Select(i => (byte)i).ToArray();

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Two entries per node gives three nodes: the root holds w_main.srw and _util.srf, its left
    /// child holds W_Main.win and d_list.srd, and its right child holds logo.bmp. w_main.srw and
    /// W_Main.win differ only in case and extension.
    /// </summary>
    private static PblBuilder Sample(PblFlavour flavour) => new PblBuilder(flavour) { Comment = "Shared UI", EntriesPerNode = 2 }
        .Add("w_main.srw", "forward\r\nend forward\r\n", comment: "Main window")
        .Add("_util.srf", "global function", modified: 1_650_000_000)
        .Add("W_Main.win", Big)
        .Add("d_list.srd", "release 12;")
        .Add("logo.bmp", new byte[] { 1, 2, 3 });

    [Theory]
    [InlineData(PblFlavour.Ansi, false)]
    [InlineData(PblFlavour.Unicode, false)]
    [InlineData(PblFlavour.Ansi, true)]
    public void Opens_lists_and_reads_entries_across_nodes_and_blocks(PblFlavour flavour, bool inExe)
    {
        // Write returns the path it was given, so the same string is used for probing and opening.
        var path = Sample(flavour).Write(Path.Combine(_dir, inExe ? "app.exe" : "lib.pbl"), inExe);

        Assert.True(PblContainer.IsContainer(path));
        using var container = PblContainer.Open(path);
        Assert.Equal(flavour, container.Flavour);
        Assert.Equal(inExe, container.IsEmbedded);
        // 2048 is the default length of the dummy executable that AppendToExe puts before the
        // library.
        Assert.Equal(inExe ? 2048 : 0, container.ContainerStart);
        Assert.Equal(("Shared UI", flavour == PblFlavour.Unicode ? "1000" : "0600"), (container.Header.Comment, container.Header.Version));

        var entries = container.SortedEntries;
        // The builder writes entries in the order they were added, so this order must come from
        // the container's own sorting.
        Assert.Equal(["_util.srf", "d_list.srd", "logo.bmp", "w_main.srw", "W_Main.win"], entries.Select(e => e.Name));
        Assert.Equal([PblEntryKind.Source, PblEntryKind.Source, PblEntryKind.Resource, PblEntryKind.Source, PblEntryKind.Compiled],
            entries.Select(e => e.Kind));
        Assert.Equal(1_650_000_000u, entries[0].ModTimeUnix);

        // Find ignores case, so W_MAIN.SRW finds w_main.srw. A name without its extension finds
        // nothing.
        var main = container.Find("W_MAIN.SRW")!;
        // The builder stores the comment bytes ahead of the payload, and ReadEntry returns the two
        // separately.
        var content = container.ReadEntry(main);
        Assert.Equal("Main window", content.Comment);
        Assert.Equal("forward\r\nend forward\r\n", container.TextEncoding.GetString(content.Payload));
        Assert.Equal(Big, container.ReadPayload(container.Find("w_main.win")!));
        Assert.Null(container.Find("w_main"));

        Assert.Empty(PblValidator.Validate(container).Findings);
    }

    [Fact]
    public void Broken_chain_is_reported_by_validator_and_EnsureComplete()
    {
        var builder = Sample(PblFlavour.Ansi);
        // W_Main.win's chain stops after its first DAT* block, while its entry still declares the
        // full stored length.
        builder.BreakChainOf = "W_Main.win";
        using var container = PblContainer.Open(builder.Write(Path.Combine(_dir, "broken.pbl")));

        var entry = container.Find("W_Main.win")!;
        // Only the truncated entry throws. ReadPayload still returns the one block it can reach.
        Assert.Throws<PblException>(() => container.EnsureComplete(entry));
        Assert.Equal(PblFormat.DataPayloadMax, container.ReadPayload(entry).Length);
        container.EnsureComplete(container.Find("w_main.srw")!);

        // The broken chain gives exactly one finding, with code CHAIN_LENGTH.
        var finding = Assert.Single(PblValidator.Validate(container).Findings);
        Assert.Equal(("CHAIN_LENGTH", "W_Main.win"), (finding.Code, finding.Entry));
    }

    [Fact]
    public void A_file_without_a_library_is_refused()
    {
        var path = Path.Combine(_dir, "plain.exe");
        // Taking the first 2048 bytes keeps only the MZ dummy and drops the TRL* block, so the
        // file holds no library.
        File.WriteAllBytes(path, PblBuilder.AppendToExe([])[..2048]);

        // Probe gives false for an existing file without a library and null for a path that does
        // not exist.
        Assert.False(PblContainer.Probe(path));
        Assert.Null(PblContainer.Probe(Path.Combine(_dir, "missing.pbl")));
        Assert.Throws<PblException>(() => PblContainer.Open(path).Dispose());
    }
}
