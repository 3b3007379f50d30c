using System.Windows;

namespace PrineVik.App;

/// <summary>
/// The active document's own toolbar commands: a document that has commands of
/// its own has a resource named <c>ToolBar.&lt;DocumentTypeName&gt;</c> — an array
/// of <see cref="FrameworkElement"/>s — found from the given scope.
/// </summary>
public static class DocumentToolBar
{
    /// <summary>Its commands, each with the document as its data context so their bindings resolve.</summary>
    public static IReadOnlyList<FrameworkElement> Commands(object? document, FrameworkElement scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        // A null document, a missing resource or a resource that is not an array gives no
        // commands.
        if (document is null || scope.TryFindResource("ToolBar." + document.GetType().Name) is not Array template)
            return [];

        var commands = template.OfType<FrameworkElement>().ToArray();
        // The data context is set on each call, so it follows the document passed last.
        foreach (var command in commands) command.DataContext = document;
        return commands;
    }
}
