/*
 * A base class for view models. SetProperty stores a value and raises PropertyChanged only when
 * the new value differs under the type's default equality, and it returns whether it did. Raise
 * sends the notification directly, and by default it is named after the calling member.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrineVik.App.Mvvm;

public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        Raise(propertyName);
        return true;
    }

    protected void Raise([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
