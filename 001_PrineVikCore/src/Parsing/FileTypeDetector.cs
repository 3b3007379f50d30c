using PrineVik.Core.Model;
using PrineVik.Core.Pbl;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

/// <summary>
/// Mapping between file extensions and PowerBuilder file types.
/// </summary>
public static partial class FileTypeDetector
{
    /// <summary>How much leading content is examined for signature or kind evidence.</summary>
    private const int SignatureProbeBytes = 8192;

    /// <summary>
    /// Order matters: ExtensionOf returns the first key per object type, so each object type must
    /// keep a single entry here.
    /// </summary>
    private static readonly Dictionary<string, PbFileType> ByExtension =
        new(StringComparer.OrdinalIgnoreCase)
        {
            [".sra"] = PbFileType.Application,
            [".srd"] = PbFileType.DataWindow,
            [".srf"] = PbFileType.Function,
            [".srm"] = PbFileType.Menu,
            [".srp"] = PbFileType.Pipeline,
            [".srj"] = PbFileType.Project,
            [".srq"] = PbFileType.Query,
            [".srs"] = PbFileType.Structure,
            [".sru"] = PbFileType.UserObject,
            [".srw"] = PbFileType.Window,
            [".xml"] = PbFileType.Xml,
            [".xaml"] = PbFileType.Xml,
            [".xsd"] = PbFileType.Xml,
            [".xsl"] = PbFileType.Xml,
            [".xslt"] = PbFileType.Xml,
            [".config"] = PbFileType.Xml,
            [".props"] = PbFileType.Xml,
            [".csproj"] = PbFileType.Xml,
            [".resx"] = PbFileType.Xml,
            [".svg"] = PbFileType.Xml,
            [".htm"] = PbFileType.Html,
            [".html"] = PbFileType.Html,
            [".xhtml"] = PbFileType.Html,
            [".js"] = PbFileType.JavaScript,
            [".mjs"] = PbFileType.JavaScript,
            [".cjs"] = PbFileType.JavaScript,
            [".ini"] = PbFileType.Ini,
            [".cfg"] = PbFileType.Ini,
            [".pbg"] = PbFileType.Ini,
            [".pbr"] = PbFileType.Resource,
            [".pbw"] = PbFileType.Workspace,
            [".pbt"] = PbFileType.Target,
            [".pbsln"] = PbFileType.Solution,
            [".pbproj"] = PbFileType.SolutionProject,
            [".gen"] = PbFileType.PowerGen,
        };

    /// <summary>
    /// PowerBuilder's system class names for which <c>Global Type</c> is a user object rather
    /// than a native class.
    /// </summary>
    private static readonly HashSet<string> UserObjectClasses = new(StringComparer.OrdinalIgnoreCase)
    {
        "userobject", "nonvisualobject", "datastore", "transaction", "error", "message", "dynamicdescriptionarea",
        "dynamicstagingarea", "mailsession", "pipeline", "connection", "connectobject", "transport", "oleobject",
        "olestorage", "olestream", "oletxnobject", "exception", "runtimeerror", "throwable", "inet", "internetresult",
        "timing", "httpclient", "restclient", "jsonparser", "jsongenerator", "jsonpackage", "compressor", "extractor",
        "crypterobject", "coderobject", "dotnetobject", "dotnetassembly", "profiling", "tracefile", "tracetree",
        "adoresultset", "resultset", "resultsets",
        "commandbutton", "picturebutton", "checkbox", "radiobutton", "statictext", "statichyperlink", "singlelineedit",
        "editmask", "multilineedit", "richtextedit", "datawindow", "dropdownlistbox", "dropdownpicturelistbox", "listbox",
        "picturelistbox", "listview", "treeview", "tab", "graph", "groupbox", "hscrollbar", "vscrollbar", "htrackbar",
        "vtrackbar", "hprogressbar", "vprogressbar", "picture", "picturehyperlink", "olecontrol", "olecustomcontrol",
        "datepicker", "monthcalendar", "inkedit", "inkpicture", "animation", "webbrowser", "ribbonbar", "tabbedbar",
        "rectangle", "roundrectangle", "oval", "line",
    };

    /// <summary>
    /// The ten script and DataWindow export types, the ones with a .sr? extension.
    /// </summary>
    public static bool IsPowerBuilderObject(PbFileType type) => type
        is PbFileType.Application
        or PbFileType.DataWindow
        or PbFileType.Function
        or PbFileType.Menu
        or PbFileType.Pipeline
        or PbFileType.Project
        or PbFileType.Query
        or PbFileType.Structure
        or PbFileType.UserObject
        or PbFileType.Window;

    /// <summary>
    /// Every workspace, target, solution, project, resource and PowerGen type.
    /// </summary>
    public static bool IsBuildFile(PbFileType type) => type
        is PbFileType.Workspace
        or PbFileType.Target
        or PbFileType.Solution
        or PbFileType.SolutionProject
        or PbFileType.Resource
        or PbFileType.PowerGen;

    public static PbFileType FromExtension(string? extension)
    {
        // Null or empty, as from Path.GetExtension on a name with no dot, is Unknown.
        if (string.IsNullOrEmpty(extension))
        {
            return PbFileType.Unknown;
        }

        // Accepts 'srw' and '.srw' alike.
        if (extension[0] != '.')
        {
            extension = "." + extension;
        }

        return ByExtension.GetValueOrDefault(extension, PbFileType.Unknown);
    }

    /// <summary>
    /// The canonical file extension for a PowerBuilder object type, or <see langword="null"/> when
    /// the type is not one.
    /// </summary>
    /// <remarks>
    /// <see cref="ByExtension"/> holds one extension per object type plus the build-file and
    /// interchange extensions, so looking up the type resolves to that spelling without a second
    /// table drifting out of step with it.
    /// </remarks>
    public static string? ExtensionOf(PbFileType type)
    {
        if (!IsPowerBuilderObject(type))
        {
            return null;
        }

        // First cannot throw here, since every object type has a key in ByExtension.
        return ByExtension.First(pair => pair.Value == type).Key;
    }

    /// <summary>
    /// Maps a full file name by its trailing extension. A file whose name does not end in one of
    /// the registered extensions is <see cref="PbFileType.Unknown"/>, so no <c>.srd.txt</c> is either.
    /// </summary>
    public static PbFileType FromFileName(string fileName)
    {
        ArgumentNullException.ThrowIfNull(fileName);
        return FromExtension(Path.GetExtension(fileName));
    }

    /// <summary>
    /// Maps a file name by the extension after its <em>first</em> dot, so a name such as
    /// <c>d_list.srd.bak</c> reaches <see cref="PbFileType.DataWindow"/>.
    /// </summary>
    public static PbFileType FromFirstExtension(string fileName)
    {
        ArgumentNullException.ThrowIfNull(fileName);
        var name = Path.GetFileName(fileName);
        // The first dot is taken even for a leading dot, so '.srd.bak' yields '.srd'.
        var start = name.IndexOf('.', StringComparison.Ordinal);
        if (start < 0)
        {
            return PbFileType.Unknown;
        }

        var end = name.IndexOf('.', start + 1);
        // For 'd_list.srd.bak', start 6 and end 10 give '.srd'.
        var extension = end < 0 ? name[start..] : name[start..end];
        return FromExtension(extension);
    }

    /// <summary>
    /// The object type a <c>$PB...Header$</c> record declares, or <see cref="PbFileType.Unknown"/>
    /// when the content is not an export. It names the same <see cref="PbFileType"/> the file
    /// extension does.
    /// </summary>
    public static PbFileType FromExportHeader(ReadOnlySpan<byte> content)
    {
        // Only the first 4096 bytes are scanned, so a header further in is not found.
        var name = PbExport.ReadExportHeaderName(
            content.Length > 4096 ? content[..4096] : content);
        // The declared name's extension is looked up in the same table as file names, so a header
        // naming 'w_main.srw' gives Window.
        return name is null ? PbFileType.Unknown : FromExtension(Path.GetExtension(name));
    }

    /// <summary>
    /// The type of a file by the evidence a caller trusts in turn.
    /// </summary>
    /// <param name="mode">
    /// Which evidence is asked first. <see cref="DetectMode.Header"/> reads the file's content;
    /// <see cref="DetectMode.FirstExtension"/> reads the name by the extension after its first dot.
    /// After that the trailing extension, the content, a PowerGen project and a build-file signature
    /// are tried in that order.
    /// </param>
    /// <returns>
    /// The type, or <see cref="PbFileType.PlainText"/> when nothing recognises the file.
    /// </returns>
    public static PbFileType Detect(string fileName, ReadOnlySpan<byte> content,
        DetectMode mode = DetectMode.None)
    {
        ArgumentNullException.ThrowIfNull(fileName);

        var declared = mode switch
        {
            DetectMode.FirstExtension => FromFirstExtension(fileName),
            DetectMode.Header => FromContent(content),
            _ => PbFileType.Unknown,
        };
        // The chosen mode's evidence wins over the trailing extension when it recognises anything.
        if (declared != PbFileType.Unknown)
        {
            return declared;
        }

        declared = FromFileName(fileName);
        if (declared != PbFileType.Unknown)
        {
            return declared;
        }

        // Content evidence is used only when the name is not registered, so a misnamed file keeps
        // its name's type.
        declared = FromContent(content);
        // PowerGen is tested before the build-file signatures, so a PowerGen file is never taken
        // for a workspace or target.
        if (declared == PbFileType.Unknown && IsPowerGenProject(content))
        {
            declared = PbFileType.PowerGen;
        }

        if (declared == PbFileType.Unknown)
        {
            declared = FromBuildFileSignature(content);
        }

        // Unknown is never returned; an unrecognised file is PlainText.
        return declared != PbFileType.Unknown ? declared : PbFileType.PlainText;
    }

    /// <summary>
    /// The type the content declares by its export header, or failing that by its opening lines.
    /// </summary>
    private static PbFileType FromContent(ReadOnlySpan<byte> content)
    {
        var declared = FromExportHeader(content);
        // The export header wins; opening lines are read only when there is none.
        return declared == PbFileType.Unknown ? FromSolutionSignature(content) : declared;
    }

    public static PbFileType FromBuildFileSignature(ReadOnlySpan<byte> content)
    {
        if (content.IsEmpty)
        {
            return PbFileType.Unknown;
        }

        var length = Math.Min(content.Length, SignatureProbeBytes);
        // The probe is capped at 8192 bytes, so markers further in are not seen.
        var text = SourceText.FromBytes(content[..length]).Text.TrimStart();
        if (text.StartsWith("Save Format v", StringComparison.OrdinalIgnoreCase))
        {
            // Workspaces and targets share the 'Save Format v' opening; a workspace is told apart
            // by its targets section or DefaultTarget key, and everything else is a target.
            return text.Contains("@begin Targets", StringComparison.OrdinalIgnoreCase) ||
                   text.Contains("DefaultTarget", StringComparison.OrdinalIgnoreCase)
                ? PbFileType.Workspace
                : PbFileType.Target;
        }

        // The solution test runs first, so a file holding both '<Solution>' and '<Project>'
        // elements is a solution.
        if (text.StartsWith('<') &&
            text.Contains("<Solution>", StringComparison.Ordinal) &&
            text.Contains("<Projects", StringComparison.Ordinal))
        {
            return PbFileType.Solution;
        }

        if (text.StartsWith('<') &&
            text.Contains("<Project>", StringComparison.Ordinal) &&
            text.Contains("<Type Name=\"pb\"", StringComparison.Ordinal))
        {
            return PbFileType.SolutionProject;
        }

        return PbFileType.Unknown;
    }

    public static bool IsPowerGenProject(ReadOnlySpan<byte> content)
    {
        // A UTF-8 byte order mark is skipped before the signature is matched.
        var utf8Bom = "\uFEFF"u8;
        if (content.StartsWith(utf8Bom))
        {
            content = content[utf8Bom.Length..];
        }

        // Only tab, newline, carriage return and space are skipped; other leading whitespace
        // defeats the match.
        while (content.Length > 0 && content[0] is (byte)'\t' or (byte)'\n' or (byte)'\r' or (byte)' ')
        {
            content = content[1..];
        }

        // Only these two casings match; mixed case is not a PowerGen project.
        return content.StartsWith("$PowerGenVersion"u8) ||
               content.StartsWith("$POWERGENVERSION"u8);
    }

    /// <summary>
    /// The type a script or DataWindow file declares by its opening line and, where it has one,
    /// a <c>Global Type</c> line.
    /// </summary>
    /// <remarks>
    /// A leading <c>//objectcomments</c> line and blank lines are skipped. A DataWindow opens with
    /// <c>release n;</c>, a pipeline with <c>PIPELINE(</c>, a query with <c>PBSELECT(</c> and a project
    /// with <c>EXE:</c>; any other object is named by the ancestor class of its <c>Global Type</c> line.
    /// </remarks>
    public static PbFileType FromSolutionSignature(ReadOnlySpan<byte> content)
    {
        if (content.IsEmpty)
        {
            return PbFileType.Unknown;
        }

        var length = Math.Min(content.Length, SignatureProbeBytes);
        var text = SourceText.FromBytes(content[..length]).Text;
        var position = 0;
        var line = NextLine(text, ref position);
        // Only one leading '//objectcomments' line is skipped, and only when it is the very first
        // line.
        if (line is not null && line.StartsWith("//objectcomments", StringComparison.OrdinalIgnoreCase))
        {
            line = NextLine(text, ref position);
        }

        while (line is not null && line.Trim().Length == 0)
        {
            line = NextLine(text, ref position);
        }

        if (line is null)
        {
            return PbFileType.Unknown;
        }

        // Leading indentation is ignored for the opening-line tests.
        var first = line.TrimStart();
        if (DataWindowRelease().IsMatch(first))
        {
            return PbFileType.DataWindow;
        }

        if (first.StartsWith("PIPELINE(", StringComparison.OrdinalIgnoreCase))
        {
            return PbFileType.Pipeline;
        }

        if (first.StartsWith("PBSELECT(", StringComparison.OrdinalIgnoreCase))
        {
            return PbFileType.Query;
        }

        if (first.StartsWith("EXE:", StringComparison.OrdinalIgnoreCase))
        {
            return PbFileType.Project;
        }

        // The search for 'global type' starts at the first non-blank line and runs to the end of
        // the probe.
        while (line is not null)
        {
            var match = GlobalType().Match(line);
            if (match.Success)
            {
                // The first 'global type' line decides; a class not known here gives Unknown
                // rather than searching further.
                return FromSystemClass(match.Groups["class"].Value);
            }

            line = NextLine(text, ref position);
        }

        return PbFileType.Unknown;
    }

    /// <summary>
    /// Matching is case-insensitive, so 'Window' and 'WINDOW' both name a window.
    /// </summary>
    private static PbFileType FromSystemClass(string systemClass) => systemClass.ToLowerInvariant() switch
    {
        // PowerBuilder's own keywords.
        "window" => PbFileType.Window,
        "menu" => PbFileType.Menu,
        "application" => PbFileType.Application,
        "function_object" => PbFileType.Function,
        "structure" => PbFileType.Structure,
        // Any other class a user object can inherit from names a user object.
        string c when UserObjectClasses.Contains(c) => PbFileType.UserObject,
        _ => PbFileType.Unknown,
    };

    private static string? NextLine(string text, ref int position)
    {
        if (position >= text.Length)
        {
            return null;
        }

        // Both '\r' and '\n' end a line, so a lone '\r' line ending also counts.
        var end = text.IndexOfAny(['\r', '\n'], position);
        if (end < 0)
        {
            end = text.Length;
        }

        var line = text[position..end];
        // A '\r\n' pair is consumed as one break so it does not yield an empty line.
        if (end < text.Length && text[end] == '\r' && end + 1 < text.Length && text[end + 1] == '\n')
        {
            end++;
        }

        // After the last line position goes past the end, and the next call returns null.
        position = end + 1;
        return line;
    }

    /// <summary>
    /// A DataWindow source opens with <c>release</c>, a version number and a semicolon.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^release\s+\d+\s*;",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex DataWindowRelease();

    /// <summary>
    /// A <c>global type x from y</c> line, in any case; the <c>class</c> group names the ancestor.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^\s*global\s+type\s+\S+\s+from\s+(?<class>[A-Za-z_][A-Za-z0-9_]*)\s*$",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex GlobalType();
}
