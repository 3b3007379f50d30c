/*
 * Sends report text either to stdout or to an in-memory buffer, and sends diagnostics to a shared
 * stderr writer. Line, Text and Table are dropped in JSON mode, or when quiet text output goes to
 * the console; Raw and Json always write. With an output path the report reaches disk only through
 * Commit, so callers must call Commit before Dispose. Progress and Error are static and never
 * touch the report stream.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using PrineVik.Cli.Json;
using PrineVik.Core.Hosting;
using PrineVik.Core.Text;

namespace PrineVik.Cli.Output;

/// <summary>The single place the CLI crosses the console. Every tool writes its report here.</summary>
/// <remarks>
/// UTF-8 without BOM, fixed LF line endings on every platform, and single-line JSON when
/// the format is JSON. With <c>--output</c> the report is composed in memory and written once via
/// the existing atomic file commit.
/// </remarks>
public sealed class CliOutput : IDisposable
{
    private readonly TextWriter _out;
    private readonly bool _ownsWriter;
    private readonly bool _suppressHumanText;
    private readonly string? _outputPath;
    private readonly MemoryStream? _buffer;

    /// <summary>
    /// One writer is shared by all instances, and AutoFlush makes progress and errors appear at
    /// once, whether or not the report has been flushed.
    /// </summary>
    private static readonly TextWriter Diagnostics = new StreamWriter(Console.OpenStandardError(), PbEncodings.Utf8NoBom) { AutoFlush = true, NewLine = "\n" };

    public CliOutput(OutputFormat format, string? outputPath = null, bool quiet = false, bool verbose = false)
    {
        Format = format;
        Quiet = quiet;
        // Quiet overrides verbose, so passing both gives Verbose false.
        Verbose = verbose && !Quiet;
        // Quiet silences text only on the console: with an output file the text report is still
        // buffered and written.
        _suppressHumanText = Quiet && format == OutputFormat.Text && outputPath is null;
        if (outputPath is null)
        {
            // AutoFlush is off, so stdout text goes out on Commit or Dispose.
            _out = new StreamWriter(Console.OpenStandardOutput(), PbEncodings.Utf8NoBom) { AutoFlush = false };
            _ownsWriter = true;
        }
        else
        {
            OutputGuard.EnsureDestination(outputPath, null);
            _outputPath = outputPath;
            _buffer = new MemoryStream();
            // A buffer size of -1 selects the default size. leaveOpen keeps the MemoryStream
            // usable after the writer is disposed; the stream is disposed separately.
            _out = new StreamWriter(_buffer, PbEncodings.Utf8NoBom, -1, leaveOpen: true);
            _ownsWriter = true;
        }
        _out.NewLine = "\n";
    }

    public OutputFormat Format { get; }

    public bool Quiet { get; }

    public bool Verbose { get; }

    public bool IsJson => Format == OutputFormat.Json;

    public void Line(string text = "")
    {
        if (IsJson || _suppressHumanText) return;
        _out.WriteLine(text);
    }

    public void Text(string text)
    {
        if (IsJson || _suppressHumanText) return;
        _out.Write(text);
    }

    public void Raw(string text) => _out.Write(text);

    public void Json<T>(T value, JsonTypeInfo<T> typeInfo)
    {
        var json = JsonSerializer.Serialize(value, typeInfo);
        // Line breaks inside the serialized text become LF, then a single LF ends the document.
        _out.Write(json.ReplaceLineEndings("\n"));
        _out.Write('\n');
    }

    public static void Progress(string message, bool verbose = true, bool rewrite = false)
    {
        if (!verbose) return;
        // A rewritten line returns to the start of the line and overwrites the previous progress.
        if (rewrite) Diagnostics.Write("\r" + message);
        else Diagnostics.WriteLine(message);
    }

    public static void Error(string code, string message, string? hint = null, OutputFormat format = OutputFormat.Text)
    {
        if (format == OutputFormat.Json)
        {
            // The envelope's schema version is fixed at 1.
            var json = JsonSerializer.Serialize(new ErrorEnvelope(1, new ErrorInfo(code, message, hint)), CliJsonContext.Default.ErrorEnvelope);
            Diagnostics.WriteLine(json.ReplaceLineEndings("\n"));
            return;
        }
        // The message is prefixed with the current tool name, or with prinevik when no tool is
        // current, giving "prinevik: <message>", plus an indented hint line when a hint is given.
        Diagnostics.WriteLine((CliTool.Current?.Name ?? "prinevik") + ": " + message);
        if (hint is not null) Diagnostics.WriteLine("  hint: " + hint);
    }

    /// <summary>A plain aligned text table; pads to the widest cell.</summary>
    public void Table(IReadOnlyList<string> headers, IReadOnlyList<IReadOnlyList<string>> rows)
    {
        ArgumentNullException.ThrowIfNull(headers);
        ArgumentNullException.ThrowIfNull(rows);
        if (IsJson || _suppressHumanText) return;
        // Widths start at the header lengths and grow to the longest cell; cells beyond the header
        // count are ignored. For example, headers Name and Size with the row a.txt and 12345 give
        // widths 5 and 5, the header "Name   Size" and the separator "-----  -----".
        var widths = headers.Select(h => h.Length).ToArray();
        foreach (var row in rows)
        {
            for (var i = 0; i < row.Count && i < widths.Length; i++) widths[i] = Math.Max(widths[i], row[i].Length);
        }
        var builder = new StringBuilder();
        for (var i = 0; i < headers.Count; i++)
        {
            builder.Append(headers[i].PadRight(widths[i]));
            if (i < headers.Count - 1) builder.Append("  ");
        }
        // TrimEnd drops the last column's padding, so no line ends in spaces.
        _out.WriteLine(builder.ToString().TrimEnd());
        builder.Clear();
        for (var i = 0; i < headers.Count; i++)
        {
            builder.Append(new string('-', widths[i]));
            if (i < headers.Count - 1) builder.Append("  ");
        }
        _out.WriteLine(builder.ToString());
        foreach (var row in rows)
        {
            builder.Clear();
            for (var i = 0; i < row.Count && i < widths.Length; i++)
            {
                builder.Append(row[i].PadRight(widths[i]));
                if (i < row.Count - 1) builder.Append("  ");
            }
            _out.WriteLine(builder.ToString().TrimEnd());
        }
    }

    public void Commit()
    {
        _out.Flush();
        if (_outputPath is null || _buffer is null) return;
        var directory = Path.GetDirectoryName(Path.GetFullPath(_outputPath));
        // Missing parent directories are created; a path with no directory part skips this step.
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
        OutputGuard.WriteAllBytesAtomic(_outputPath, _buffer.ToArray());
    }

    /// <summary>
    /// Dispose never writes the output file, so a buffered report that was not committed is
    /// discarded.
    /// </summary>
    public void Dispose()
    {
        _out.Flush();
        if (_ownsWriter) _out.Dispose();
        _buffer?.Dispose();
    }
}
