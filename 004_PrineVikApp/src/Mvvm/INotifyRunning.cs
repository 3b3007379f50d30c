namespace PrineVik.App.Mvvm;

/// <summary>
/// Reports whether an asynchronous command is running.
/// </summary>
public interface INotifyRunning
{
    /// <summary>
    /// Bindings can watch this to disable a command or show progress while it runs.
    /// </summary>
    bool IsRunning { get; }
}
