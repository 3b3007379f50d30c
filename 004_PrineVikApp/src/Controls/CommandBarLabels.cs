namespace PrineVik.App.Controls;

/// <summary>How the command bar draws a button's caption.</summary>
public enum CommandBarLabels
{
    /// <summary>Every caption (the default).</summary>
    All,
    /// <summary>Every caption but those on the navigation buttons.</summary>
    AllButNavigation,
    /// <summary>No captions.</summary>
    None,
}
