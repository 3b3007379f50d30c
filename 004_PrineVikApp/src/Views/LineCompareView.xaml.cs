/*
 * Splits the view between an inputs row and a result row, restoring the saved share once and
 * saving the row heights on unload, and recolours the bound document on theme changes while
 * loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PrineVik.App.Themes;
using PrineVik.App.ViewModels;

namespace PrineVik.App.Views;

public partial class LineCompareView : UserControl
{
    private bool _restored;

    public LineCompareView()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            // Removing first keeps a repeated Loaded from attaching the handler twice.
            ThemeManager.ThemeChanged -= OnThemeChanged;
            ThemeManager.ThemeChanged += OnThemeChanged;
        };
        Unloaded += (_, _) => ThemeManager.ThemeChanged -= OnThemeChanged;
        Loaded += (_, _) => Restore();
        Unloaded += (_, _) => Remember();
    }

    internal void Restore()
    {
        if (_restored) return;
        _restored = true;
        var inputs = PaneLayout.LoadShare("wpf.LineCompare.Inputs", 400);
        InputsRow.Height = new GridLength(inputs, GridUnitType.Star);
        // Shares total 1000, so the default of 400 gives a 400:600 star split, 40% to inputs.
        ResultRow.Height = new GridLength(1000 - inputs, GridUnitType.Star);
    }

    internal void Remember()
    {
        // With zero size the rows have no real height, so nothing is saved.
        if (ActualWidth <= 0 || ActualHeight <= 0) return;
        PaneLayout.SaveShare("wpf.LineCompare.Inputs",
            InputsRow.ActualHeight, ResultRow.ActualHeight);
    }

    private void OnThemeChanged(object? sender, EventArgs e)
    {
        if (DataContext is LineCompareDocument doc) doc.Recolour();
    }
}
