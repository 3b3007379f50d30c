/*
 * Wraps a synchronous delegate as a WPF command. With no predicate it can always execute. Its
 * CanExecuteChanged forwards to CommandManager.RequerySuggested, so the command never raises the
 * event itself.
 */
using System.Windows.Input;

namespace PrineVik.App.Mvvm;

public sealed class RelayCommand : ICommand
{
    private readonly Action<object?> _execute;
    private readonly Predicate<object?>? _canExecute;

    public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute = null)
    {
        _canExecute = canExecute;
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
    }

    /// <summary>
    /// This overload discards the command parameter. Its null check runs after the chained
    /// constructor, whose lambda calls execute only when the command runs.
    /// </summary>
    public RelayCommand(Action execute, Func<bool>? canExecute = null)
        : this(
            _ => execute(),
            canExecute is null ? null : _ => canExecute()) =>
        ArgumentNullException.ThrowIfNull(execute);

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

    public void Execute(object? parameter) => _execute(parameter);
}
