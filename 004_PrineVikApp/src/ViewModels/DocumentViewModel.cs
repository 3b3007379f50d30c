using System.Globalization;
using PrineVik.App.Commands;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.Core.Diff;
using PrineVik.Core.Parsing;
using PrineVik.Core.Settings;
using System.Windows.Input;

namespace PrineVik.App.ViewModels;

/// <summary>A tab the main window can show.</summary>
public abstract class DocumentViewModel : ObservableObject
{
    private const double MinimumZoom = 0.5;
    private const double MaximumZoom = 3.0;
    private const double ZoomStep = 0.1;

    private string _title = string.Empty;
    private string _statusText = string.Empty;
    private bool _isBusy;
    private bool _showsProgress;
    private bool _progressIsIndeterminate;
    private double _progressValue;
    /// <summary>
    /// Starts at 1 rather than 0 so a progress strip never has a zero maximum before work sets one.
    /// </summary>
    private double _progressMaximum = 1;
    private double _zoom = 1.0;
    private ICommand? _cancelCommand;

    /// <summary>The key of the document's icon in the app's resources.</summary>
    public abstract string IconKey { get; }

    /// <summary>The label on the tab.</summary>
    public string Title
    {
        get => _title;
        protected set => SetProperty(ref _title, value);
    }

    public override string? ToString() => Title;

    /// <summary>The help page the Help command opens while this document is active.</summary>
    public virtual string? HelpTopic => null;

    /// <summary>One line about the document, shown in the status line while the tab is active.</summary>
    public string StatusText
    {
        get => _statusText;
        protected set => SetProperty(ref _statusText, value);
    }

    /// <summary>Whether the document is working.</summary>
    public bool IsBusy
    {
        get => _isBusy;
        protected set
        {
            if (!SetProperty(ref _isBusy, value)) return;
            // Commands that depend on IsBusy only re-enable or disable once WPF is asked to
            // requery them.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>Whether the progress strip at the bottom of the window shows the document's work.</summary>
    public bool ShowsProgress
    {
        get => _showsProgress;
        protected set => SetProperty(ref _showsProgress, value);
    }

    /// <summary>Whether it is unknown how far along the work is.</summary>
    public bool ProgressIsIndeterminate
    {
        get => _progressIsIndeterminate;
        protected set => SetProperty(ref _progressIsIndeterminate, value);
    }

    /// <summary>How far along the work is, against <see cref="ProgressMaximum"/>.</summary>
    public double ProgressValue
    {
        get => _progressValue;
        protected set => SetProperty(ref _progressValue, value);
    }

    /// <summary>The number that is a 100% in the progress strip.</summary>
    public double ProgressMaximum
    {
        get => _progressMaximum;
        protected set => SetProperty(ref _progressMaximum, value);
    }

    /// <summary>Stops the document's current work; null when the document has nothing to stop.</summary>
    public ICommand? CancelCommand
    {
        get => _cancelCommand;
        protected set => SetProperty(ref _cancelCommand, value);
    }

    /// <summary>The commands this document handles, keyed by the command they stand in for.</summary>
    public Dictionary<ICommand, ICommand> Commands { get; } = new();

    /// <summary>The document's current zoom level.</summary>
    public double Zoom
    {
        get => _zoom;
        private set
        {
            // Clamped first, then rounded to two places so repeated 0.1 steps land on exact
            // values; 1.0 + 0.1 + 0.1 is stored as 1.2, and 3.05 becomes 3.0.
            var rounded = Math.Round(Math.Clamp(value, MinimumZoom, MaximumZoom), 2);
            // Nothing below runs when the clamped value equals the current one, such as zooming in
            // at 3.0.
            if (!SetProperty(ref _zoom, rounded)) return;
            // The status line shows the zoom as a whole percent, so 1.2 is passed as 120.
            StatusText = string.Format(CultureInfo.CurrentCulture, Strings.Compare_Zoom,
                (int)Math.Round(rounded * 100));
            OnZoomChanged();
            // The zoom commands' can-execute tests depend on Zoom, so buttons are asked to recheck
            // after every change.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Only documents that call this get the zoom commands; the entries replace any held under the
    /// same keys.
    /// </summary>
    protected void OfferZoom()
    {
        Commands[PrineVikCommands.ZoomIn] = new RelayCommand(
            () => Zoom += ZoomStep,
            () => Zoom < MaximumZoom);
        Commands[PrineVikCommands.ZoomOut] = new RelayCommand(
            () => Zoom -= ZoomStep,
            () => Zoom > MinimumZoom);
        Commands[PrineVikCommands.ZoomReset] = new RelayCommand(
            () => Zoom = 1.0,
            () => Zoom != 1.0);
    }

    protected virtual void OnZoomChanged()
    {
    }

    /// <summary>
    /// Asked before the document is closed. The default is to close.
    /// </summary>
    /// <returns>Whether the document may go.</returns>
    public virtual bool RequestClose() => true;

    /// <summary>Whether there is something only this document holds and would be thrown away.</summary>
    public virtual bool HasUnsavedChanges => false;

    /// <summary>The question asked before that work is thrown away.</summary>
    public virtual string UnsavedChangesPrompt => Strings.Shell_ConfirmDiscardMerge;

    /// <summary>Re-reads the settings that apply to the document.</summary>
    public virtual void ApplySettings(PrineVikSettings settings)
    {
    }

    /// <summary>Whether two sets of settings change the comparison itself, not just how it is shown.</summary>
    protected static bool ChangesTheComparison(PrineVikSettings before, PrineVikSettings after) =>
        DiffOptions.FromSettings(before) != DiffOptions.FromSettings(after)
        || ParseOptions.FromSettings(before) != ParseOptions.FromSettings(after)
        || before.PowerBuilder.SyncModifiedFunctionNames != after.PowerBuilder.SyncModifiedFunctionNames
        || before.PowerBuilder.ObjectCompareType != after.PowerBuilder.ObjectCompareType;
}
