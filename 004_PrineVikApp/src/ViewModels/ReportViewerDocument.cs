using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using PrineVik.App.Commands;
using PrineVik.App.Mvvm;
using PrineVik.App.Printing;
using PrineVik.App.Resources;
using PrineVik.Core.Hosting;
using PrineVik.Core.Reporting;
using PrineVik.Core.Settings;

namespace PrineVik.App.ViewModels;

/// <summary>
/// The in-app viewer for a <see cref="ReportDocument"/>, shown either after a comparison
/// or after <see cref="LoadSaved"/> has read a saved report.
/// </summary>
public sealed class ReportViewerDocument : DocumentViewModel
{
    PrineVik.Core.Settings.PrineVikSettings _settings;
    ReportDocument? _report;
    string? _savedTo;

    public ReportViewerDocument(PrineVik.Core.Settings.PrineVikSettings settings, ReportDocument? report = null)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;

        Title = Strings.Report_Title;
        StatusText = Strings.Report_Empty;

        // Every command is enabled only while a report is shown; Show calls
        // InvalidateRequerySuggested so they light up once one arrives.
        Commands[ApplicationCommands.Save] = new RelayCommand(Save, HasReport);
        Commands[ApplicationCommands.SaveAs] = new RelayCommand(SaveAs, HasReport);
        Commands[ApplicationCommands.Print] = new RelayCommand(Print, HasReport);
        Commands[ApplicationCommands.PrintPreview] = new RelayCommand(PrintPreview, HasReport);
        Commands[PrineVikCommands.OpenInBrowser] = new RelayCommand(OpenInBrowser, HasReport);
        Commands[ApplicationCommands.Copy] = new RelayCommand(
            () => CopyRequested?.Invoke(this, EventArgs.Empty), HasReport);

        if (report != null) Show(report);
    }

    public override string IconKey => "Icon.Report";

    public override string HelpTopic => "reports";

    public ReportDocument? Report => _report;

    public PrineVik.Core.Settings.PrineVikSettings Settings => _settings;

    public string? SavedTo => _savedTo;

    public event EventHandler? ReportChanged;

    /// <summary>Raised by Save As; the shell answers with the save dialog.</summary>
    public event EventHandler<ReportSaveRequest>? SaveRequested;

    /// <summary>Raised by Print Preview; the shell shows the preview.</summary>
    public event EventHandler? PreviewRequested;

    /// <summary>Raised by Copy; the shell copies the report.</summary>
    public event EventHandler? CopyRequested;

    public override void ApplySettings(PrineVik.Core.Settings.PrineVikSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        _settings = settings;

        // The views re-apply the new colours and tab width on this event.
        if (_report != null) ReportChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Shows <paramref name="report"/>, notifies the view, and names the document after it.</summary>
    public void Show(ReportDocument report)
    {
        ArgumentNullException.ThrowIfNull(report);
        _report = report;
        // A newly shown report has no file yet, so Save asks like Save As until SaveTo or
        // LoadSaved sets this again.
        _savedTo = null;

        Title = report.Title;
        // The count picks the singular or plural word, so one section and several read
        // differently.
        StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Report_Loaded,
            Strings.Counted(report.Sections.Count, Strings.Count_Sections_One, Strings.Count_Sections));
        Raise(nameof(Report));

        ReportChanged?.Invoke(this, EventArgs.Empty);
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Loads a saved report from <paramref name="path"/> and answers for an unreadable or
    /// unrecognised file in the status line instead of throwing. A file that is not
    /// <b>.json</b> is handed to the application the system has for it.
    /// </summary>
    public bool LoadSaved(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        // The extension is compared ignoring case, so "REPORT.JSON" is read here rather than
        // opened externally; false is returned even when the external open succeeds.
        if (!string.Equals(Path.GetExtension(path), ".json", StringComparison.OrdinalIgnoreCase))
        {
            OpenExternally(path);
            return false;
        }

        if (!File.Exists(path))
        {
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Report_FileMissing, path);
            return false;
        }

        string json;
        try { json = File.ReadAllText(path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Report_ReadFailed, path, ex.Message);
            return false;
        }

        // A read that fails is never thrown; the fault decides which status line the user sees,
        // and any fault not listed falls to the malformed message.
        var read = ReportJson.Read(json);
        if (read.Report is not { } report)
        {
            StatusText = read.Fault switch
            {
                ReportReadFault.UnsupportedVersion =>
                    string.Format(CultureInfo.CurrentCulture, Strings.Report_UnsupportedSchema,
                        path, read.Version, 1),
                ReportReadFault.NotAReport =>
                    string.Format(CultureInfo.CurrentCulture, Strings.Report_NotAReport, path),
                ReportReadFault.WithdrawnKind =>
                    string.Format(CultureInfo.CurrentCulture, Strings.Report_WithdrawnKind, path),
                _ => string.Format(CultureInfo.CurrentCulture, Strings.Report_Malformed, path),
            };
            return false;
        }

        Show(report);
        // Set after Show, which clears it, so Save writes back to the file the report was loaded
        // from.
        _savedTo = path;
        return true;
    }

    /// <summary>Writes the report to <paramref name="path"/>, the format taken from its extension.</summary>
    public bool SaveTo(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        if (_report == null) return false;

        // A path whose extension no writer knows is still written, as JSON, under the name given.
        var format = ReportWriters.FromExtension(path) ?? ReportFormat.Json;
        try
        {
            // Checked before writing, so a refused destination leaves the file untouched and
            // _savedTo unchanged.
            OutputGuard.EnsureDestination(path);
            ReportWriters.Save(_report, path, format, _settings.Colours, _settings.Editor.TabSize);
            // Only a successful write moves _savedTo, so a failed Save As keeps Save pointing at
            // the earlier file.
            _savedTo = path;
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Report_Saved, path);
            return true;
        }
        catch (UnsafeOutputException)
        {
            StatusText = Strings.Output_UnsafeDestination;
            return false;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Report_SaveFailed, path, ex.Message);
            return false;
        }
    }

    /// <summary>Offered as the save dialog's file name — the report's title made safe as a file name.</summary>
    public string SuggestedFileName()
    {
        string title = _report?.Title ?? Strings.Report_Title;
        var name = new System.Text.StringBuilder(title.Length);
        char[] invalid = Path.GetInvalidFileNameChars();
        // Each invalid character becomes '_' one for one, so "a/b:c" becomes "a_b_c" and the
        // length never changes; an empty title stays empty.
        foreach (char c in title) name.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
        return name.ToString();
    }

    bool HasReport() => _report != null;

    /// <summary>
    /// Saves again where the report was last saved or loaded from; a report that has
    /// never been saved asks like Save As.
    /// </summary>
    void Save()
    {
        // SaveTo's result is ignored here; a failure is reported through the status line it sets.
        if (_savedTo is { } path) { SaveTo(path); return; }
        SaveAs();
    }

    void SaveAs() => SaveRequested?.Invoke(this, new ReportSaveRequest(SuggestedFileName()));

    void Print()
    {
        if (_report == null) return;
        StatusText = ReportPrinter.Print(_report, _settings) switch
        {
            PrintOutcome.Printed => Strings.Report_Printed,
            PrintOutcome.Cancelled => Strings.Report_PrintCancelled,
            PrintOutcome.NoPrinter => Strings.Report_NoPrinter,
            _ => Strings.Report_PrintFailed,
        };
    }

    void PrintPreview()
    {
        if (_report == null) return;
        PreviewRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Writes the report as HTML to the temporary folder and opens it through its file association.</summary>
    void OpenInBrowser()
    {
        if (_report == null) return;

        try
        {
            // The name comes from the title, so two reports with the same title write over the
            // same temporary file.
            string path = Path.Combine(Path.GetTempPath(), SuggestedFileName() + ".html");
            ReportWriters.Save(_report, path, ReportFormat.Html, _settings.Colours, _settings.Editor.TabSize);
            OpenExternally(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Report_SaveFailed, Path.GetTempPath(), ex.Message);
        }
    }

    void OpenExternally(string path)
    {
        try
        {
            // The returned process handle is disposed at once; only the launch matters, not the
            // process.
            using var _ = Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Report_Opened, path);
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException or InvalidOperationException)
        {
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Report_OpenFailed, path, ex.Message);
        }
    }
}

/// <summary>The name a save should start from.</summary>
public sealed record ReportSaveRequest(string SuggestedName);
