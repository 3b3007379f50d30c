using System.Globalization;
using PrineVik.App.Resources;
using PrineVik.Core.Pbl;

namespace PrineVik.App.ViewModels;

/// <summary>
/// One finding of a library's validation, as a line of the findings list: severity, code, where it
/// was found and what it says.
/// </summary>
public sealed class FindingLine
{
    public FindingLine(PblFinding finding)
    {
        ArgumentNullException.ThrowIfNull(finding);
        Finding = finding;
    }

    public PblFinding Finding { get; }

    public PblFindingSeverity Severity => Finding.Severity;

    public string SeverityText => Finding.Severity switch
    {
        PblFindingSeverity.Error => Strings.Severity_Error,
        PblFindingSeverity.Warning => Strings.Severity_Warning,
        _ => Strings.Severity_Info,
    };

    public string Code => Finding.Code;

    /// <summary>The entry the finding is about; empty when it is about the library as a whole.</summary>
    public string Entry => Finding.Entry ?? string.Empty;

    /// <summary>The byte offset it names; empty when it names none.</summary>
    public string Offset => Finding.Offset is { } offset
        ? string.Format(CultureInfo.CurrentCulture, Strings.Finding_Offset, offset)
        : string.Empty;

    public string Message => Finding.Message;

    /// <summary>The code, with the entry in brackets when there is one.</summary>
    public override string ToString() => Finding.Entry is { } entry ? Code + " [" + entry + "]" : Code;
}
