using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PrineVik.App.Printing;
using PrineVik.App.Resources;
using PrineVik.App.Shell;
using PrineVik.App.Themes;
using PrineVik.App.ViewModels;
using PrineVik.Core.Reporting;
using Microsoft.Win32;

namespace PrineVik.App.Views;

public partial class ReportView : System.Windows.Controls.UserControl
{
	/// <summary>
	/// The document whose report this view renders. Tracked so a changed or
	/// cleared <see cref="FrameworkElement.DataContext"/> can be detached from
	/// rather than left subscribed to a document nothing shows.
	/// </summary>
    ReportViewerDocument? _document;

    /// <summary>Initialises a new <see cref="PrineVik.App.Views.ReportView"/> instance.</summary>
    public ReportView()
    {
        // Theme subscription is static, so it is dropped on Unload to avoid keeping this view
        // alive.
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        ThemeManager.ThemeChanged += OnThemeChanged;
        Loaded += (_, _) =>
        {
            // A view loaded again after an unload restores its theme and document subscriptions.
            ThemeManager.ThemeChanged -= OnThemeChanged;
            ThemeManager.ThemeChanged += OnThemeChanged;
            OnDataContextChanged(this, default);
        };
        Unloaded += (_, _) =>
        {
            ThemeManager.ThemeChanged -= OnThemeChanged;
            // Detaching on unload stops the document from raising events into a view no longer
            // shown.
            Detach();
        };
    }

	/// <summary>Re-renders when the theme changes.</summary>
	private void OnThemeChanged(object? sender, EventArgs e) => Render();

    /// <summary>Called when data context changed.</summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Subscriptions to the previous document are dropped first, so switching documents never
        // leaves handlers on both.
        Detach();
        if (DataContext is not ReportViewerDocument document)
            return;
        _document = document;
        document.ReportChanged += OnReportChanged;
        document.SaveRequested += OnSaveRequested;
        document.PreviewRequested += OnPreviewRequested;
        document.CopyRequested += OnCopyRequested;
        Render();
    }

	/// <summary>Drops the current document's event subscriptions, if any.</summary>
	private void Detach()
	{
		if (_document is null)
			return;
		_document.ReportChanged -= OnReportChanged;
		_document.SaveRequested -= OnSaveRequested;
		_document.PreviewRequested -= OnPreviewRequested;
		_document.CopyRequested -= OnCopyRequested;
		_document = null;
	}

	/// <summary>Called when report changed.</summary>
	private void OnReportChanged(object? sender, EventArgs e) => Render();

	/// <summary>Called when copy requested.</summary>
	private void OnCopyRequested(object? sender, EventArgs e)
	{
		// With nothing selected, copying takes the whole report rather than nothing.
		if (View.Selection.IsEmpty)
			View.SelectAll();
		View.Copy();
	}

    /// <summary>Renders.</summary>
    private void Render()
    {
        // Without a document or report, a blank document replaces any earlier content and the
        // empty notice shows.
        if (_document?.Report is not { } report)
        {
            View.Document = new FlowDocument();
            Empty.Visibility = Visibility.Visible;
            return;
        }
        Empty.Visibility = Visibility.Collapsed;
        try
        {
            // Only argument, state and IO failures fall back to plain text; any other exception
            // propagates.
            View.Document = ReportPrinter.Load(report, _document.Settings, ThemeManager.IsDark);
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException or System.IO.IOException)
        {
			// When the structured document cannot be drawn, the report still
			// reaches the user as plain text.
			FlowDocument plain = new();
			// The foreground follows the theme resource, so the fallback text stays readable in
			// light and dark themes.
			plain.SetResourceReference(FlowDocument.ForegroundProperty, "Brush.Text.Primary");
			plain.Blocks.Add(new Paragraph(new Run(PrineVik.App.Resources.Strings.Report_PlainTextFallback)));
			plain.Blocks.Add(new Paragraph(new Run(ReportJson.Serialize(report))));
			View.Document = plain;
        }
    }

    /// <summary>Called when save requested.</summary>
    private void OnSaveRequested(object? sender, ReportSaveRequest e)
    {
        // The document may have been detached before the request arrived.
        if (_document is null)
            return;
        SaveFileDialog dialog = new()
        {
            Title = Strings.Report_SaveTitle,
            Filter = Strings.Report_SaveFilter,
            DefaultExt = "pdf",
            FileName = e.SuggestedName
        };
        // The file is written only when the user confirms the dialog.
        if (dialog.WithFavourites(_document.Settings).ShowDialog(Window.GetWindow(this)) == true)
            _document.SaveTo(dialog.FileName);
    }

    /// <summary>Called when preview requested.</summary>
    private void OnPreviewRequested(object? sender, EventArgs e)
    {
        // Preview needs a report; with none the request is ignored.
        if (_document?.Report is not { } report)
            return;
        PrintPreviewWindow window = new(report, _document.Settings) { Owner = Window.GetWindow(this) };
        window.ShowDialog();
    }
}
