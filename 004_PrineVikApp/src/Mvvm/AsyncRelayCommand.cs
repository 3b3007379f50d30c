using System.Windows.Input;

namespace PrineVik.App.Mvvm;

/// <summary>
/// Runs its action once at a time. A click while it runs is rejected, not queued — so a slow save surfaces
/// as a disabled button instead of a pile-up of stacked dialogs. This is what makes fire-and-forget safe.
/// </summary>
public sealed class AsyncRelayCommand : ICommand, INotifyRunning
{
    private readonly Func<object?, Task> _execute;
    private readonly Predicate<object?>? _canExecute;
    /// <summary>
    /// Both flags are plain fields, so runs are expected to start and finish on the UI thread;
    /// ConfigureAwait(true) keeps the continuation there.
    /// </summary>
    private bool _running;
    private bool _again;

    public AsyncRelayCommand(Func<object?, Task> execute, Predicate<object?>? canExecute = null)
    {
        ArgumentNullException.ThrowIfNull(execute);
        _execute = execute;
        _canExecute = canExecute;
    }

    public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
        : this(
            _ => execute(),
            canExecute is null ? null : _ => canExecute()) =>
        ArgumentNullException.ThrowIfNull(execute);

    public event EventHandler? CanExecuteChanged
    {
        // Reuse WPF's requery so CanExecute is re-evaluated whenever the UI might have changed.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool IsRunning
    {
        get => _running;
        private set
        {
            if (_running == value)
            {
                return;
            }

            _running = value;
            // Tells WPF to re-ask CanExecute so buttons disable and re-enable with the run.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool CanExecute(object? parameter) => !IsRunning && (_canExecute?.Invoke(parameter) ?? true);

    /// <summary>
    /// async void: an exception from the action is raised on the dispatcher rather than returned to
    /// the caller.
    /// </summary>
    public async void Execute(object? parameter) => await ExecuteAsync(parameter);

    /// <summary>Runs now unless a run is already in flight; leaves CanExecute false until it returns.</summary>
    public async Task ExecuteAsync(object? parameter = null)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        // A run requested through ExecuteOrQueueAsync while this one was in flight follows it once.
        do
        {
            // Cleared before each run so only requests made during this run cause a repeat.
            _again = false;
            IsRunning = true;
            try
            {
                await _execute(parameter).ConfigureAwait(true);
            }
            finally
            {
                // In finally so a failing action still leaves the command usable again.
                IsRunning = false;
            }
        } while (_again && CanExecute(parameter));
    }

    /// <summary>
    /// Runs now unless a run is in flight, when it records one more and leaves the running one in charge.
    /// </summary>
    public Task ExecuteOrQueueAsync(object? parameter = null)
    {
        if (IsRunning)
        {
            // Requests made during a run collapse into one follow-up.
            _again = true;
            return Task.CompletedTask;
        }

        return ExecuteAsync(parameter);
    }
}
