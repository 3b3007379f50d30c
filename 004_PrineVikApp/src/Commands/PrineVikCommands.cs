/*
 * Defines the application's own routed commands as static properties, each built once by Create,
 * which turns a name and an optional key chord into a RoutedUICommand. Its caption comes from the
 * Strings resources, and its owner type is this class. Captions are looked up when the type is
 * first initialised, so a later change of Strings.Culture does not update them. All gathers the
 * named commands by reflection and appends Standard. It relies on field initialisers running in
 * textual order: both Standard and every command property must be declared above All, or
 * reflection would read null values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using PrineVik.App.Resources;

namespace PrineVik.App.Commands;

/// <summary>
/// Named commands that are not standard WPF commands. Captions (and some shortcut display strings) are localised.
/// </summary>
public static class PrineVikCommands
{
    /// <summary>
    /// Commands with a key get exactly one KeyGesture. Commands created with the name alone, such
    /// as FileSelection below, have no gesture and can only be invoked from menus, buttons or code
    /// that raises them.
    /// </summary>
    public static RoutedUICommand NewComparison { get; } = Create(nameof(NewComparison), Key.N, ModifierKeys.Control);
    public static RoutedUICommand OpenLibrary { get; } = Create(nameof(OpenLibrary), Key.O, ModifierKeys.Control);
    public static RoutedUICommand FileSelection { get; } = Create(nameof(FileSelection));
    public static RoutedUICommand OpenSelection { get; } = Create(nameof(OpenSelection));
    public static RoutedUICommand CloseTab { get; } = Create(nameof(CloseTab), Key.W, ModifierKeys.Control);
    public static RoutedUICommand Exit { get; } = Create(nameof(Exit));
    public static RoutedUICommand CopyUnifiedDiff { get; } = Create(nameof(CopyUnifiedDiff));
    public static RoutedUICommand FindNext { get; } = Create(nameof(FindNext), Key.F3);
    public static RoutedUICommand OnlyChangedItems { get; } = Create(nameof(OnlyChangedItems), Key.I, ModifierKeys.Control | ModifierKeys.Shift);
    public static RoutedUICommand OnlyChangedLines { get; } = Create(nameof(OnlyChangedLines), Key.L, ModifierKeys.Control | ModifierKeys.Shift);
    public static RoutedUICommand ToggleSignatures { get; } = Create(nameof(ToggleSignatures));
    public static RoutedUICommand ToggleMinimap { get; } = Create(nameof(ToggleMinimap));
    public static RoutedUICommand EqualColumnWidths { get; } = Create(nameof(EqualColumnWidths));
    /// <summary>
    /// Only the three zoom commands pass a display text for their gesture, taken from the localised
    /// Strings. Every other gesture is created with an empty display text.
    /// </summary>
    public static RoutedUICommand ZoomIn { get; } = Create(nameof(ZoomIn), Key.OemPlus, ModifierKeys.Control, Strings.Shortcut_ZoomIn);
    public static RoutedUICommand ZoomOut { get; } = Create(nameof(ZoomOut), Key.OemMinus, ModifierKeys.Control, Strings.Shortcut_ZoomOut);
    public static RoutedUICommand ZoomReset { get; } = Create(nameof(ZoomReset), Key.D0, ModifierKeys.Control, Strings.Shortcut_ZoomReset);
    /// <summary>
    /// NextTab and PreviousTab share Key.Tab and differ only by Shift. Changing either modifier set
    /// without the other could make the two chords collide.
    /// </summary>
    public static RoutedUICommand NextTab { get; } = Create(nameof(NextTab), Key.Tab, ModifierKeys.Control);
    public static RoutedUICommand PreviousTab { get; } = Create(nameof(PreviousTab), Key.Tab, ModifierKeys.Control | ModifierKeys.Shift);
    public static RoutedUICommand LineCompare { get; } = Create(nameof(LineCompare));
    public static RoutedUICommand ClipboardCompare { get; } = Create(nameof(ClipboardCompare));
    public static RoutedUICommand PairRename { get; } = Create(nameof(PairRename));
    public static RoutedUICommand RemoveRenamePairing { get; } = Create(nameof(RemoveRenamePairing));
    public static RoutedUICommand Refresh { get; } = Create(nameof(Refresh), Key.F5);
    public static RoutedUICommand AutoMerge { get; } = Create(nameof(AutoMerge));
    public static RoutedUICommand TakeFromLeft { get; } = Create(nameof(TakeFromLeft));
    public static RoutedUICommand TakeFromRight { get; } = Create(nameof(TakeFromRight));
    public static RoutedUICommand KeepBase { get; } = Create(nameof(KeepBase));
    public static RoutedUICommand MergeTakeOld { get; } = Create(nameof(MergeTakeOld));
    public static RoutedUICommand MergeTakeNew { get; } = Create(nameof(MergeTakeNew));
    public static RoutedUICommand ToggleMergePane { get; } = Create(nameof(ToggleMergePane));
    /// <summary>
    /// The four change-navigation commands use Alt with the arrow keys: Left and Right jump to the
    /// first and last change, and Up and Down step to the previous and next change.
    /// </summary>
    public static RoutedUICommand FirstChange { get; } = Create(nameof(FirstChange), Key.Left, ModifierKeys.Alt);
    public static RoutedUICommand PreviousChange { get; } = Create(nameof(PreviousChange), Key.Up, ModifierKeys.Alt);
    public static RoutedUICommand NextChange { get; } = Create(nameof(NextChange), Key.Down, ModifierKeys.Alt);
    public static RoutedUICommand LastChange { get; } = Create(nameof(LastChange), Key.Right, ModifierKeys.Alt);
    /// <summary>
    /// Ctrl+L here and Ctrl+Shift+L on OnlyChangedLines differ only by Shift, so the two must keep
    /// distinct modifier sets.
    /// </summary>
    public static RoutedUICommand CompareCurrentLine { get; } = Create(nameof(CompareCurrentLine), Key.L, ModifierKeys.Control);
    public static RoutedUICommand FullFileReport { get; } = Create(nameof(FullFileReport));
    public static RoutedUICommand FileChangesReport { get; } = Create(nameof(FileChangesReport));
    public static RoutedUICommand CurrentScriptReport { get; } = Create(nameof(CurrentScriptReport));
    public static RoutedUICommand ComparisonReport { get; } = Create(nameof(ComparisonReport));
    public static RoutedUICommand ComparisonChangesReport { get; } = Create(nameof(ComparisonChangesReport));
    public static RoutedUICommand OpenInBrowser { get; } = Create(nameof(OpenInBrowser));
    public static RoutedUICommand OpenReport { get; } = Create(nameof(OpenReport));
    public static RoutedUICommand ValidateLibrary { get; } = Create(nameof(ValidateLibrary));
    public static RoutedUICommand VerifyLibraries { get; } = Create(nameof(VerifyLibraries));
    public static RoutedUICommand ExportObjects { get; } = Create(nameof(ExportObjects));
    public static RoutedUICommand Options { get; } = Create(nameof(Options));
    public static RoutedUICommand SetUpTortoiseGit { get; } = Create(nameof(SetUpTortoiseGit));
    public static RoutedUICommand SetUpTortoiseSvn { get; } = Create(nameof(SetUpTortoiseSvn));
    public static RoutedUICommand HelpContents { get; } = Create(nameof(HelpContents));
    public static RoutedUICommand CliReference { get; } = Create(nameof(CliReference));
    public static RoutedUICommand ReleaseNotes { get; } = Create(nameof(ReleaseNotes));
    public static RoutedUICommand KeyboardShortcuts { get; } = Create(nameof(KeyboardShortcuts));
    public static RoutedUICommand StatusIconLegend { get; } = Create(nameof(StatusIconLegend));
    public static RoutedUICommand About { get; } = Create(nameof(About));
    public static RoutedUICommand Licence { get; } = Create(nameof(Licence));
    public static RoutedUICommand CheckForUpdates { get; } = Create(nameof(CheckForUpdates));
    public static RoutedUICommand ReportProblem { get; } = Create(nameof(ReportProblem));

    /// <summary>The standard WPF commands also in use: Save, Save As, Print, Print Preview, Copy, Undo, Redo,
    /// Find and Help.</summary>
    public static IReadOnlyList<RoutedUICommand> Standard { get; } =
    [
        ApplicationCommands.Save, ApplicationCommands.SaveAs, ApplicationCommands.Print, ApplicationCommands.PrintPreview,
        ApplicationCommands.Copy, ApplicationCommands.Undo, ApplicationCommands.Redo, ApplicationCommands.Find,
        ApplicationCommands.Help,
    ];

    /// <summary>Every command, the named ones ordered by name, followed by the standard commands.</summary>
    public static IReadOnlyList<RoutedUICommand> All { get; } =
    [
        .. typeof(PrineVikCommands)
            .GetProperties()
            .Where(p => p.PropertyType == typeof(RoutedUICommand))
            .Select(p => (RoutedUICommand)p.GetValue(null)!)
            .OrderBy(c => c.Name, StringComparer.Ordinal),
        .. Standard,
    ];

    /// <summary>
    /// Builds one command whose Name is the property name passed in. Passing Key.None, the default,
    /// yields an empty gesture collection. With the other defaults the gesture has no modifiers and
    /// an empty display text.
    /// </summary>
    private static RoutedUICommand Create(string name, Key key = Key.None, ModifierKeys modifiers = ModifierKeys.None, string? displayString = null)
    {
        var gestures = new InputGestureCollection();
        // The null-coalescing step exists because KeyGesture takes a string display text, so a
        // missing display string becomes an empty string rather than null.
        if (key != Key.None) gestures.Add(new KeyGesture(key, modifiers, displayString ?? string.Empty));
        // The command's Name stays the untranslated identifier, while its Text is the localised
        // caption. Only the caption changes with the resources.
        return new RoutedUICommand(Caption(name), name, typeof(PrineVikCommands), gestures);
    }

    /// <summary>
    /// Looks up the resource key formed by prefixing "Command_" to the name, for example
    /// "Command_NewComparison", in Strings.Culture. If the resource is missing, the bare name
    /// ("NewComparison") is shown as the caption instead of failing.
    /// </summary>
    private static string Caption(string name) => Strings.ResourceManager.GetString("Command_" + name, Strings.Culture) ?? name;
}
