using System.Globalization;
using System.Windows;
using PrineVik.App.Resources;
using PrineVik.Core.Hosting;

namespace PrineVik.App.Shell;

/// <summary>
/// What start-up has to tell before any window is up: the command-line help, or why the command
/// line could not be used.
/// </summary>
public static class StartupReport
{
    /// <summary>Shows the text in a message box of its own.</summary>
    public static void Say(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        MessageBox.Show(text, Strings.Shell_Title, MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>One line per problem, in the order the command line gave them.</summary>
    public static string Describe(IReadOnlyList<StartupError> errors)
    {
        ArgumentNullException.ThrowIfNull(errors);
        return string.Join(Environment.NewLine, errors.Select(Describe));
    }

    private static string Describe(StartupError error) => error.Problem switch
    {
        StartupProblem.CommandFileUnreadable => Format(Strings.Shell_StartupCommandFileUnreadable, error.Value ?? error.Argument),
        StartupProblem.UnknownValue => Format(Strings.Shell_StartupBadValue, error.Argument, error.Value),
        StartupProblem.MissingValue => Format(Strings.Shell_StartupMissingValue, error.Argument),
        StartupProblem.MissingBase => Strings.Shell_StartupNeedsBase,
        StartupProblem.MissingSelection => Strings.Shell_StartupNeedsSelection,
        StartupProblem.FolderInThreeWay => Format(Strings.Shell_StartupThreeWayFolder, error.Argument, error.Value),
        _ => Strings.Shell_StartupNeedsTwoFiles,
    };

    private static string Format(string format, params object?[] arguments) =>
        string.Format(CultureInfo.CurrentCulture, format, arguments);
}
