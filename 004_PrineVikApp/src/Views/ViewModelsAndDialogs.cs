using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using PrineVik.App.ViewModels;
using PrineVik.Core.Diff;
using PrineVik.Core.Hosting;
using PrineVik.Core.Reporting;
using PrineVik.Core.Settings;
using Strings = PrineVik.App.Resources.Strings;

namespace PrineVik.App.Views
{
    /// <summary>Applies the navigation settings' font to a tree and scales its icon,
    /// indent, row and chevron resources from that font size. Sizes are declared at a
    /// 12 DIP body; icons and rows scale with the font, indents and the chevron by its
    /// square root.</summary>
    internal static class NavigationTreeFont
    {
        /// <summary>Resource keys the navigation tree reads.</summary>
        public const string IconKey = "Metric.Tree.Icon", IndentKey = "Metric.Tree.Indent",
            RowKey = "Metric.Tree.Row", ChevronKey = "Transform.Tree.Chevron";

        private const double BodySize = 12, IconAtBody = 16, IndentAtBody = 16, RowAtBody = 22;

        /// <summary>Converts a size in points to device-independent pixels.</summary>
        public static double ToPixels(float points) => points * 96.0 / 72.0;

        /// <summary>Sets the tree's font family and size from the settings and stores the
        /// scaled metrics in the tree's resources.</summary>
        public static void Apply(TreeView tree, NavigationSettings settings)
        {
            ArgumentNullException.ThrowIfNull(tree);
            ArgumentNullException.ThrowIfNull(settings);
            // A blank family clears the local value so the tree goes back to its inherited or
            // styled font.
            if (string.IsNullOrWhiteSpace(settings.FontFamily)) tree.ClearValue(Control.FontFamilyProperty);
            else tree.FontFamily = new System.Windows.Media.FontFamily(settings.FontFamily);
            // The size is clamped to 6 to 32 points before conversion. Example: 9 pt is 12 DIP, so
            // the scale is 1; 18 pt is 24 DIP, giving a scale of 2 and a root of about 1.41.
            double font = ToPixels(Math.Clamp(settings.FontSize, 6f, 32f)), scale = font / BodySize;
            // Indent and chevron grow with the square root of the scale, so bigger fonts don't
            // push nested rows too far to the right.
            double icons = Math.Sqrt(scale);
            tree.FontSize = (font);
            tree.Resources[IconKey] = (IconAtBody * scale);
            tree.Resources[IndentKey] = (IndentAtBody * icons);
            tree.Resources[RowKey] = (RowAtBody * scale);
            // The chevron scales by the same square root as the indent, as a frozen transform.
            var chevron = new ScaleTransform(icons, icons); chevron.Freeze();
            tree.Resources[ChevronKey] = chevron;
        }
    }

    /// <summary>New comparison: pick two or three PB objects or files, either by
    /// browsing, by dropping files or from the recent comparisons, then compare.</summary>
    public partial class NewComparisonDialog : Window
    {
        private readonly NewComparisonViewModel _model;

        public NewComparisonDialog(NewComparisonViewModel model)
        {
            ArgumentNullException.ThrowIfNull(model);
            _model = model;
            InitializeComponent();
            Shell.HelpBrowser.BindF1(this, "new-comparison");
            Themes.ThemeManager.Register(this);
            DataContext = model;
            // Choosing a PB object opens the object chooser owned by this dialog.
            ChoosePbObject = start => SelectPbObjectDialog.Choose(this, model.Settings, start);
            // Both radio buttons are set from the model before the handlers below are attached, so
            // this first sync doesn't write back into the model.
            TwoWay.IsChecked = model.Kind == ComparisonKind.TwoWay;
            ThreeWay.IsChecked = model.Kind == ComparisonKind.ThreeWay;
            TwoWay.Checked += (_, _) => _model.Kind = ComparisonKind.TwoWay;
            ThreeWay.Checked += (_, _) => _model.Kind = ComparisonKind.ThreeWay;
            Drop += OnDrop; DragOver += OnDragOver;
        }

        /// <summary>The PB object chooser, given the library to start in; returns the
        /// chosen entry or null.</summary>
        internal Func<string, string?> ChoosePbObject { get; set; } = _ => null;

        public NewComparisonViewModel Model => _model;

        private void OnBrowseOld(object sender, RoutedEventArgs e) => Browse(Strings.NewComparison_ChooseOld, path => _model.OldPath = path);

        private void OnBrowseNew(object sender, RoutedEventArgs e) => Browse(Strings.NewComparison_ChooseNew, path => _model.NewPath = path);

        private void OnBrowseBase(object sender, RoutedEventArgs e) => Browse(Strings.NewComparison_ChooseBase, path => _model.BasePath = path);

        private void OnBrowseObjectOld(object sender, RoutedEventArgs e) => BrowseObject(_model.OldPath, path => _model.OldPath = path);

        private void OnBrowseObjectNew(object sender, RoutedEventArgs e) => BrowseObject(_model.NewPath, path => _model.NewPath = path);

        private void OnBrowseObjectBase(object sender, RoutedEventArgs e) => BrowseObject(_model.BasePath, path => _model.BasePath = path);

        private void BrowseObject(string slot, Action<string> assign)
        {
            // The chooser starts in the container of whatever the slot holds at the moment; when
            // the slot is empty it gets null.
            string? path = ChoosePbObject(Container(slot));
            // A null result means the chooser was cancelled, and the slot is then left as it is.
            if (path is not null) assign(path);
        }

        /// <summary>The container file a slot's entry names, for the chooser to start in;
        /// null for an empty slot.</summary>
        private static string? Container(string path) => path.Length == 0 ? null : PrineVik.Core.Hosting.InputAddress.Parse(path).ContainerPath;

        private void Browse(string title, Action<string> assign)
        {
            OpenFileDialog dialog = Shell.Dialogs.WithFavourites(new OpenFileDialog
            {
                Title = title,
                Filter = Strings.NewComparison_AnyFilter,
            }, _model.Settings);
            if (dialog.ShowDialog(this) == true) assign(dialog.FileName);
        }

        private void OnUseRecent(object sender, MouseButtonEventArgs e)
        {
            switch (RecentList.SelectedItem)
            {
                case RecentPair pair: _model.Use(pair); break;
                case RecentTriple triple: _model.Use(triple); break;
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            // Only file drops are accepted; Handled stops the default drag handling from
            // overriding the effect.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // Anything dropped that isn't a file list is ignored and the event stays unhandled.
            if (e.Data.GetData(DataFormats.FileDrop) is not string[] paths) return;
            _model.Drop(paths);
            e.Handled = true;
        }

        private void OnCompare(object sender, RoutedEventArgs e)
        {
            // With the inputs incomplete the dialog stays open and DialogResult stays unset.
            if (!_model.CanCompare) return;
            DialogResult = true;
        }
    }

    /// <summary>Edits the application's settings.</summary>
    public partial class OptionsDialog : Window
    {
        private readonly OptionsViewModel _model;

        public OptionsDialog(OptionsViewModel model)
        {
            ArgumentNullException.ThrowIfNull(model);
            _model = model;
            InitializeComponent();
            Shell.HelpBrowser.BindF1(this, "options");
            Themes.ThemeManager.Register(this);
            DataContext = model;
        }

        public OptionsViewModel Model => _model;

        private void OnAccept(object sender, RoutedEventArgs e)
        {
            // Commit the text box that still has focus before closing.
            if (Keyboard.FocusedElement is TextBox edit) edit.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            DialogResult = true;
        }

        private void OnBrowseSelectionFolder(object sender, RoutedEventArgs e) => Browse(_model.SelectionFolder, path => _model.SelectionFolder = path);

        private void OnBrowseCommandFolder(object sender, RoutedEventArgs e) => Browse(_model.CommandFolder, path => _model.CommandFolder = path);

        private void OnAddFavourite(object sender, RoutedEventArgs e) => Browse(string.Empty, _model.AddFavourite);

        private void OnRemoveFavourite(object sender, RoutedEventArgs e) => _model.RemoveSelectedFavourite();

        private void Browse(string start, Action<string> assign)
        {
            OpenFolderDialog dialog = new()
            {
                Title = Strings.Options_ChooseFolder,
                InitialDirectory = start,
            };
            if (dialog.ShowDialog(this) == true) assign(dialog.FolderName);
        }
    }

    /// <summary>Keeps pane sizes and proportional splits in the window placement store.</summary>
    internal static class PaneLayout
    {
        public const double Least = 80;

        /// <summary>The placement store scope the pane layouts are kept under.</summary>
        public const string Scope = "wpf";

        /// <summary>The denominator shares are stored in.</summary>
        public const int Whole = 1_000;

        public const string FileCompareTree = "wpf.FileCompare.Tree";
        public const double FileCompareTreeDefault = 340;
        public const string LineCompareInputs = "wpf.LineCompare.Inputs";
        public const int LineCompareInputsDefault = 400;
        public const string FileCompareColumns = "wpf.FileCompare.Columns";
        public const string ThreeWayMergeColumns = "wpf.ThreeWayMerge.Columns";
        public const int LeastColumnShare = 100;

        /// <summary>The saved size of a named pane; the fallback when nothing is saved or
        /// the saved size is below the least.</summary>
        public static double Load(string name, double fallback, double available = 0)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            if (PrineVik.Core.Settings.WindowPlacementStore.Load(name, Scope) is not { } saved) return fallback;
            // A saved size below the least counts as nothing saved, so a pane collapsed by an
            // earlier session never comes back that way.
            if (saved.X < Least) return fallback;
            // A saved size that would leave the paired pane less than its least gives
            // the fallback, kept within the available extent.
            double limit = available - Least;
            // Example with a fallback of 340 and 500 DIP available: the limit is 420, so a saved
            // 450 gives 340, while a fallback of 600 would be cut to 420. The outer Max keeps the
            // result at 80 or more even when the limit falls below it.
            return available > 0 && saved.X > limit ? Math.Max(Math.Min(fallback, limit), Least) : saved.X;
        }

        public static void Save(string name, double size)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            // Sizes below the least are never written, which matches the check in Load; the
            // earlier saved size stays in place instead.
            if (size < Least) return;
            // The size goes into the placement record's first field, rounded to whole DIPs; the
            // other fields stay zero.
            Core.Settings.WindowPlacementStore.Save(name, new((int)Math.Round(size), 0, 0, 0, false), Scope);
        }

        /// <summary>The saved share of a thousand for a named pair's first pane; the
        /// fallback when nothing is saved or the share is out of range.</summary>
        public static int LoadShare(string name, int fallback)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            if (Core.Settings.WindowPlacementStore.Load(name, Scope) is not { } saved) return fallback;
            // Zero, 1,000 or anything outside that range means neither pane would have room, so
            // the fallback is used.
            return saved.X > 0 && saved.X < Whole ? saved.X : fallback;
        }

        /// <summary>Saves a pair's live sizes as their proportional split, stored in a
        /// thousand so the same split applies at any extent or pixel scale.</summary>
        public static void SaveShare(string name, double first, double second)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            double whole = first + second;
            if (whole <= 0) return;
            // The clamp keeps the share strictly between 0 and 1,000, the same open range
            // LoadShare accepts, so a pane dragged to nothing still saves as 1 or 999. Example:
            // 300 and 900 give 250.
            int share = Math.Clamp((int)Math.Round(first / whole * Whole), 1, Whole - 1);
            Core.Settings.WindowPlacementStore.Save(name, new(share, 0, 0, 0, false), Scope);
        }

        /// <summary>
        /// The saved column splits of a named layout, each as a fraction of the whole:
        /// two for a two-pane compare, three for a merge. Null when nothing usable is saved.
        /// </summary>
        public static double[]? LoadColumns(string name, int count)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            if (count is not (2 or 3) ||
                Core.Settings.WindowPlacementStore.Load(name, Scope) is not { } saved) return null;
            // For two columns only X is stored; for three, X and Y hold the first two shares and
            // the last column takes whatever remains of 1,000.
            double[] shares = count == 2
                ? [saved.X, Whole - saved.X]
                : [saved.X, saved.Y, Whole - saved.X - saved.Y];
            // A non-positive share means the record is empty or doesn't fit this count, for
            // example a two-column record read as three with Y at zero.
            if (shares.Any(s => s <= 0)) return null;
            // Keep every column at its least share.
            PrineVik.App.Controls.DiffDocumentView.Fit(shares, LeastColumnShare);
            // Example: X 300, Y 300 gives 300, 300 and 400, which become 0.3, 0.3 and 0.4.
            return shares.Select(s => s / Whole).ToArray();
        }

        public static void SaveColumns(string name, IReadOnlyList<double> shares)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            // Anything but two or three positive shares resets the stored split.
            if (shares is not ([_, _] or [_, _, _]) || shares.Any(s => !double.IsFinite(s) || s <= 0))
            {
                PrineVik.Core.Settings.WindowPlacementStore.Reset(name, Scope);
                return;
            }
            double whole = shares.Sum();
            // The second share comes from the rounded running total minus the first, so rounding
            // error doesn't pile up. Example: shares 1, 1, 1 give first 333 and second 667 minus
            // 333, which is 334.
            int first = Math.Clamp((int)Math.Round(shares[0] / whole * Whole), 1, Whole - 1);
            // The clamp on the second share leaves at least 1 for the third column, keeping every
            // stored column positive as LoadColumns needs.
            int second = shares.Count == 3
                ? Math.Clamp((int)Math.Round((shares[0] + shares[1]) / whole * Whole) - first, 1, Whole - first - 1)
                : 0;
            Core.Settings.WindowPlacementStore.Save(name, new(first, second, 0, 0, false), Scope);
        }

        /// <summary>
        /// Every pane layout name kept in the store.
        /// </summary>
        public static IReadOnlyList<string> Entries { get; } =
        [FileCompareTree, LineCompareInputs, "wpf.ThreeWayMerge.Panes",
            FileCompareColumns, ThreeWayMergeColumns];
    }

    /// <summary>The printing preview: the report composed at the page size the default
    /// printer reports, shown in a paginated viewer so the user sees what Print will
    /// produce.</summary>
    public partial class PrintPreviewWindow : Window
    {
        private readonly ReportDocument _report;
        private readonly PrineVikSettings _settings;

        public PrintPreviewWindow(ReportDocument report, PrineVikSettings settings)
        {
            ArgumentNullException.ThrowIfNull(report);
            ArgumentNullException.ThrowIfNull(settings);
            _report = report;
            _settings = settings;
            InitializeComponent();
            PrineVik.App.Themes.ThemeManager.Register(this);
            PrineVik.App.Shell.WindowMemory.Track(this, "PrintPreview");
            Title = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                PrineVik.App.Resources.Strings.Report_PreviewTitle, report.Title);
            // When no default printer is found, the warning is shown and the page keeps the value
            // TryDefaultPageSize returned through its out parameter.
            Warning.Text = PrineVik.App.Printing.ReportPrinter.TryDefaultPageSize(out var page) ?
                string.Empty : PrineVik.App.Resources.Strings.Report_NoPrinter;
            Pages.Document = PrineVik.App.Printing.ReportPrinter.Compose(
                report, settings, page, PrineVik.App.Printing.ReportPrinter.DefaultMargin);
        }

        /// <summary>True once the default printer reported a paper size, the page the
        /// preview was composed with.</summary>
        public bool PageWasMeasured => Warning.Text.Length == 0;

        private void OnPrint(object sender, RoutedEventArgs e)
        {
            // The preview is closed before printing starts, and printing is done again from the
            // report and settings rather than from the composed pages.
            Close();
            PrineVik.App.Printing.ReportPrinter.Print(_report, _settings);
        }
    }
}
