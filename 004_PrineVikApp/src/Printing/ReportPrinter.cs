/*
 * Turns a report into a WPF FlowDocument and prints it. Load writes the report as RTF using the
 * settings' colours and tab size, then parses that RTF into a document set in the editor font.
 * Compose takes that document, makes it black on white, and fixes its page size, margin and single
 * column. Print asks the user for a printer, composes to that printer's printable area, and maps
 * the result to a PrintOutcome.
 */
using PrineVik.Core.Reporting;
using PrineVik.Core.Settings;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrineVik.App.Printing;

/// <summary>A4; without this WPF paginates to the printer's own default sheet.</summary>
public static class ReportPrinter
{
    /// <summary>
    /// This is A4 in device-independent units of 1/96 inch: 210 mm / 25.4 × 96 ≈ 793.70, and 297 mm
    /// gives ≈ 1122.52.
    /// </summary>
    public static Size DefaultPageSize { get; } = new(793.7007874015749, 1122.5196850393702);

    /// <summary>
    /// 48 units is half an inch on every side.
    /// </summary>
    public static Thickness DefaultMargin { get; } = new(48);

    public static FlowDocument Compose(
        ReportDocument report, PrineVikSettings settings, Size pageSize, Thickness margin)
    {
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(settings);

        // Dark echoes the grid, but a printer has no palette of its own, so the page stays white.
        FlowDocument document = Load(report, settings);
        document.Background = Brushes.White;
        document.Foreground = Brushes.Black;

        document.PageWidth = pageSize.Width;
        document.PageHeight = pageSize.Height;
        document.PagePadding = margin;
        // An infinite column width with no gap keeps the text in a single column across the page.
        document.ColumnWidth = double.PositiveInfinity;
        document.ColumnGap = 0;

        return document;
    }

    public static FlowDocument Load(ReportDocument report, PrineVikSettings settings, bool dark = false)
    {
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(settings);

        FlowDocument document = new()
        {
            FontFamily = new FontFamily(settings.Editor.FontFamily),
            FontSize = settings.Editor.FontSize,
        };

        string rtf = new RtfReportWriter(settings.Colours, settings.Editor.TabSize, dark).WriteText(report);
        using MemoryStream stream = new(Encoding.ASCII.GetBytes(rtf));
        new TextRange(document.ContentStart, document.ContentEnd).Load(stream, DataFormats.Rtf);

        return document;
    }

    public static PrintOutcome Print(ReportDocument report, PrineVikSettings settings)
    {
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(settings);

        try
        {
            PrintDialog dialog = new();
            // ShowDialog returns bool?, so a null result counts as cancelled, the same as false.
            if (dialog.ShowDialog() != true)
            {
                return PrintOutcome.Cancelled;
            }

            FlowDocument document = Compose(
                report, settings, new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight), DefaultMargin);

            dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, report.Title);
            return PrintOutcome.Printed;
        }
        catch (Exception ex) when (IsPrintingUnavailable(ex))
        {
            return PrintOutcome.NoPrinter;
        }
        catch (Exception ex) when (ex is InvalidOperationException or NotSupportedException)
        {
            return PrintOutcome.Failed;
        }
    }

    public static bool TryDefaultPageSize(out Size pageSize)
    {
        try
        {
            PrintDialog dialog = new();
            pageSize = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            // If the dialog reports a zero area, the code falls through to the A4 default, and
            // false tells the caller that the size did not come from the printer.
            if (pageSize.Width > 0 && pageSize.Height > 0)
            {
                return true;
            }
        }
        catch (Exception ex) when (IsPrintingUnavailable(ex))
        {
        }

        pageSize = DefaultPageSize;
        return false;
    }

    private static bool IsPrintingUnavailable(Exception ex) =>
        ex is System.Printing.PrintSystemException or System.ComponentModel.Win32Exception
            or System.Runtime.InteropServices.COMException;
}
