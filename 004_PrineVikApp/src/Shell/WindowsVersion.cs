using System.Runtime.InteropServices;

namespace PrineVik.App.Shell;

/// <summary>The Windows this runs on, as a problem report names it.</summary>
internal static class WindowsVersion
{
    /// <summary>The longest description a report takes.</summary>
    private const int Longest = 200;

    /// <summary>The system's own description and its architecture, such as
    /// <c>Microsoft Windows 10.0.22631 (X64)</c>.</summary>
    public static string Describe()
    {
        var text = $"{RuntimeInformation.OSDescription.Trim()} ({RuntimeInformation.OSArchitecture})";
        return text.Length <= Longest ? text : text[..Longest];
    }
}
