/*
 * Holds vertical and horizontal scroll offsets as observable properties whose setters go through
 * the base class's SetProperty.
 */
using PrineVik.App.Mvvm;

namespace PrineVik.App.Controls;

public sealed class SharedScrollState : ObservableObject
{
    private double _vertical;
    private double _horizontal;

    public double Vertical
    {
        get => _vertical;
        set => SetProperty(ref _vertical, value);
    }

    public double Horizontal
    {
        get => _horizontal;
        set => SetProperty(ref _horizontal, value);
    }
}
