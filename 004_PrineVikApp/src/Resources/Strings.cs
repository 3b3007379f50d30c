using System.Globalization;
using System.Resources;

namespace PrineVik.App.Resources;

/// <summary>
/// The English text shown by the Windows application.
/// </summary>
/// <remarks>
/// The strings live in <c>Strings.resx</c>.
/// <para>
/// A string the resources do not contain shows as its own name, so an unwritten string is
/// visibly wrong rather than silently blank.
/// </para>
/// </remarks>
internal static class Strings
{
    /// <summary>
    /// The resource lookup behind every string here.
    /// </summary>
    private static readonly ResourceManager Manager =
        new("PrineVik.App.Resources.Strings", typeof(Strings).Assembly);

    /// <summary>
    /// The culture to look each string up in, or the current culture when nothing has been said.
    /// </summary>
    public static CultureInfo? Culture { get; set; }

    /// <summary>
    /// The same resource lookup, for XAML bindings that resolve a key by indexer.
    /// </summary>
    /// <remarks>
    /// XAML reads a string as <c>{x:Static res:Strings.ResourceManager[Key]}</c>. Naming it
    /// here keeps every key a binding reaches verifiable in one place against the .resx, rather
    /// than each key needing its own pass-through property and the two drifting apart.
    /// </remarks>
    public static ResourceManager ResourceManager => Manager;

    #region Messages

    /// <summary>
    /// A destination the saving would not accept.
    /// </summary>
    public static string Output_UnsafeDestination => Get("Output_UnsafeDestination");

    /// <summary>
    /// A folder the process could not put sources into safely.
    /// </summary>
    public static string Library_UnsafeExportDestination => Get("Library_UnsafeExportDestination");

    #endregion

    #region Menu and shortcut text

    /// <summary>
    /// The menu heading above the commands for starting a new comparison.
    /// </summary>
    /// <remarks>
    /// The start page names this same command as its first option, so both read alike.
    /// </remarks>
    public static string Command_NewComparison => Get("Command_NewComparison");

    /// <summary>
    /// The menu heading above the commands that open a PowerBuilder library.
    /// </summary>
    /// <remarks>
    /// A library holds many objects. One already opened shows them to choose between; this
    /// begins a new comparison from one.
    /// </remarks>
    public static string Command_OpenLibrary => Get("Command_OpenLibrary");

    /// <summary>
    /// The menu item that begins a comparison from files and folders the viewer is not showing.
    /// </summary>
    public static string Command_OpenSelection => Get("Command_OpenSelection");

    /// <summary>
    /// Closes the document in the active tab.
    /// </summary>
    public static string Command_CloseTab => Get("Command_CloseTab");

    /// <summary>
    /// The menu item that ends the application.
    /// </summary>
    public static string Command_Exit => Get("Command_Exit");

    /// <summary>
    /// A menu item that puts the comparison on the clipboard as a unified diff.
    /// </summary>
    public static string Command_CopyUnifiedDiff => Get("Command_CopyUnifiedDiff");

    /// <summary>
    /// A menu item that moves to the next match of the last search from its start.
    /// </summary>
    public static string Command_FindNext => Get("Command_FindNext");

    /// <summary>
    /// A menu item that lists only the items that differ.
    /// </summary>
    public static string Command_OnlyChangedItems => Get("Command_OnlyChangedItems");

    /// <summary>
    /// A menu item that lists only the objects whose changed lines the detail shows.
    /// </summary>
    public static string Command_OnlyChangedLines => Get("Command_OnlyChangedLines");

    /// <summary>
    /// A menu item that shows or hides the columns that give each item's signature,
    /// the fingerprint used to recognise the same item in several branches.
    /// </summary>
    public static string Command_ToggleSignatures => Get("Command_ToggleSignatures");

    /// <summary>
    /// A menu item that shows or hides the panel indicating each line's position in the
    /// whole file, given a checkmark while shown.
    /// </summary>
    public static string Command_ToggleMinimap => Get("Command_ToggleMinimap");

    /// <summary>
    /// A menu item that gives the two panes equal widths.
    /// </summary>
    public static string Command_EqualColumnWidths => Get("Command_EqualColumnWidths");

    /// <summary>
    /// A menu item that enlarges the comparison text.
    /// </summary>
    public static string Command_ZoomIn => Get("Command_ZoomIn");

    /// <summary>
    /// A menu item that shrinks the comparison text.
    /// </summary>
    public static string Command_ZoomOut => Get("Command_ZoomOut");

    /// <summary>
    /// A menu item that returns the comparison text to its configured size.
    /// </summary>
    public static string Command_ZoomReset => Get("Command_ZoomReset");

    /// <summary>
    /// A menu item that switches to the tab on the right.
    /// </summary>
    public static string Command_NextTab => Get("Command_NextTab");

    /// <summary>
    /// A menu item that switches to the tab on the left.
    /// </summary>
    public static string Command_PreviousTab => Get("Command_PreviousTab");

    /// <summary>
    /// A menu item that compares two lines of text without saving them anywhere.
    /// </summary>
    public static string Command_LineCompare => Get("Command_LineCompare");

    /// <summary>
    /// A menu item that compares the two lines the clipboard holds.
    /// </summary>
    public static string Command_ClipboardCompare => Get("Command_ClipboardCompare");

    /// <summary>
    /// A menu item that declares that two rows show the same object before and after a rename.
    /// </summary>
    public static string Command_PairRename => Get("Command_PairRename");

    /// <summary>
    /// A menu item that takes a declared rename off its tab again.
    /// </summary>
    public static string Command_RemoveRenamePairing => Get("Command_RemoveRenamePairing");

    /// <summary>
    /// A menu item that compares the two selections again from the start.
    /// </summary>
    public static string Command_Refresh => Get("Command_Refresh");

    /// <summary>
    /// The menu item that merges the two selections' automatically mergeable changes into
    /// one file.
    /// </summary>
    public static string Command_AutoMerge => Get("Command_AutoMerge");

    /// <summary>
    /// A menu item that resolves the remaining changes by taking the first selection's version.
    /// </summary>
    public static string Command_TakeFromLeft => Get("Command_TakeFromLeft");

    /// <summary>
    /// A menu item that resolves the remaining changes by taking the second selection's version,
    /// leaving a deleted object deleted.
    /// </summary>
    public static string Command_TakeFromRight => Get("Command_TakeFromRight");

    /// <summary>
    /// A menu item that resolves the remaining changes by taking the ancestor's version,
    /// leaving an object added in either branch absent.
    /// </summary>
    public static string Command_KeepBase => Get("Command_KeepBase");

    /// <summary>
    /// A menu item that takes this item's version from the first version of the file.
    /// </summary>
    public static string Command_MergeTakeOld => Get("Command_MergeTakeOld");

    /// <summary>
    /// A menu item that takes this item's version from the second version of the file.
    /// </summary>
    public static string Command_MergeTakeNew => Get("Command_MergeTakeNew");

    /// <summary>
    /// A menu item that shows or hides the pane where the file is built.
    /// </summary>
    public static string Command_ToggleMergePane => Get("Command_ToggleMergePane");

    /// <summary>
    /// A menu item that goes to the first change, theirs or yours, on either side.
    /// </summary>
    public static string Command_FirstChange => Get("Command_FirstChange");

    /// <summary>
    /// A menu item that goes to the previous change, theirs or yours, on either side.
    /// </summary>
    public static string Command_PreviousChange => Get("Command_PreviousChange");

    /// <summary>
    /// A menu item that goes to the next change, theirs or yours, on either side.
    /// </summary>
    public static string Command_NextChange => Get("Command_NextChange");

    /// <summary>
    /// A menu item that goes to the last change, theirs or yours, on either side.
    /// </summary>
    public static string Command_LastChange => Get("Command_LastChange");

    /// <summary>
    /// The menu item that lines the selected lines of the two panes up on the same rows.
    /// </summary>
    public static string Command_CompareCurrentLine => Get("Command_CompareCurrentLine");

    /// <summary>
    /// A menu item that saves the whole comparison as an HTML report, every item, changed or not.
    /// </summary>
    public static string Command_FullFileReport => Get("Command_FullFileReport");

    /// <summary>
    /// A menu item that saves only the differences as an HTML report.
    /// </summary>
    public static string Command_FileChangesReport => Get("Command_FileChangesReport");

    /// <summary>
    /// A menu item that saves only the changes in the object showing, as an HTML report.
    /// </summary>
    public static string Command_CurrentScriptReport => Get("Command_CurrentScriptReport");

    /// <summary>
    /// A menu item that saves the comparison's summary as an HTML report, without the lines
    /// the items are read from.
    /// </summary>
    public static string Command_ComparisonReport => Get("Command_ComparisonReport");

    /// <summary>
    /// A menu item that saves the comparison's summary of the changes, without the lines the
    /// items are read from, as an HTML report.
    /// </summary>
    public static string Command_ComparisonChangesReport => Get("Command_ComparisonChangesReport");

    /// <summary>
    /// A menu item that opens the report showing on the report page in the system's web browser,
    /// so it can be printed in full-size text.
    /// </summary>
    public static string Command_OpenInBrowser => Get("Command_OpenInBrowser");

    /// <summary>
    /// A menu item that checks a library file's own structure.
    /// </summary>
    public static string Command_ValidateLibrary => Get("Command_ValidateLibrary");

    /// <summary>
    /// A menu item that writes the objects of the compared library or libraries out as .sr
    /// source files, one folder per version compared.
    /// </summary>
    public static string Command_ExportObjects => Get("Command_ExportObjects");

    /// <summary>
    /// A menu item that opens the options.
    /// </summary>
    public static string Command_Options => Get("Command_Options");

    /// <summary>
    /// A menu heading above help commands.
    /// </summary>
    public static string Command_Help => Get("Command_Help");

    /// <summary>
    /// Opens the viewer's own help.
    /// </summary>
    public static string Command_HelpContents => Get("Command_HelpContents");

    /// <summary>
    /// Opens a reference of the command line the viewer also takes as its arguments.
    /// </summary>
    public static string Command_CliReference => Get("Command_CliReference");

    /// <summary>
    /// Opens the changes document, showing what each change built to date adds.
    /// </summary>
    public static string Command_ReleaseNotes => Get("Command_ReleaseNotes");

    /// <summary>
    /// The link text in the About dialogue that opens the full licence when the notice
    /// text does not fit.
    /// </summary>
    public static string Info_LicenceLink => Get("Info_LicenceLink");

    /// <summary>
    /// Shown when a help document cannot be found.
    /// </summary>
    public static string Help_NotFound => Get("Help_NotFound");

    /// <summary>
    /// Names the document a failure message was about, where the message does not
    /// already say which one.
    /// </summary>
    public static string Document_NotFound => Get("Document_NotFound");

    /// <summary>
    /// The menu item that shows the keyboard shortcuts and mouse actions.
    /// </summary>
    public static string Command_KeyboardShortcuts => Get("Command_KeyboardShortcuts");

    /// <summary>
    /// The menu item that shows the meanings of the coloured panels and their outlines.
    /// </summary>
    public static string Command_StatusIconLegend => Get("Command_StatusIconLegend");

    /// <summary>
    /// The menu item that shows the application's version.
    /// </summary>
    public static string Command_About => Get("Command_About");

    /// <summary>
    /// A menu item that saves the open file from its own tab.
    /// </summary>
    public static string Command_Save => Get("Command_Save");

    /// <summary>
    /// A menu item that saves the open file to a chosen file.
    /// </summary>
    public static string Command_SaveAs => Get("Command_SaveAs");

    /// <summary>
    /// A menu item that sends the open report to the default printer.
    /// </summary>
    public static string Command_Print => Get("Command_Print");

    /// <summary>
    /// A menu item that shows the open report as it would print, first.
    /// </summary>
    public static string Command_PrintPreview => Get("Command_PrintPreview");

    /// <summary>
    /// A menu item that copies the selected text, rather than every item on the page.
    /// </summary>
    public static string Command_Copy => Get("Command_Copy");

    /// <summary>
    /// A menu item that undoes the last change the editor made.
    /// </summary>
    public static string Command_Undo => Get("Command_Undo");

    /// <summary>
    /// A menu item that redoes what the last undo removed.
    /// </summary>
    public static string Command_Redo => Get("Command_Redo");

    /// <summary>
    /// A menu item that finds a word within a document's text.
    /// </summary>
    public static string Command_Find => Get("Command_Find");

    /// <summary>
    /// A top-level menu item that opens the File menu.
    /// </summary>
    public static string Menu_File => Get("Menu_File");

    /// <summary>
    /// A top-level menu item that opens the Edit menu.
    /// </summary>
    public static string Menu_Edit => Get("Menu_Edit");

    /// <summary>
    /// A top-level menu item that opens the View menu.
    /// </summary>
    public static string Menu_View => Get("Menu_View");

    /// <summary>
    /// A top-level menu item that opens the Compare menu.
    /// </summary>
    public static string Menu_Compare => Get("Menu_Compare");

    /// <summary>
    /// A top-level menu item that opens the Navigate menu.
    /// </summary>
    public static string Menu_Navigate => Get("Menu_Navigate");

    /// <summary>
    /// A top-level menu item that opens the Tools menu.
    /// </summary>
    public static string Menu_Tools => Get("Menu_Tools");

    /// <summary>
    /// A top-level menu item that opens the Help menu.
    /// </summary>
    public static string Menu_Help => Get("Menu_Help");

    /// <summary>
    /// A top-level menu item that opens the Merge menu.
    /// </summary>
    public static string Menu_Merge => Get("Menu_Merge");

    /// <summary>
    /// A submenu heading that begins a comparison again from files opened before.
    /// </summary>
    public static string Menu_Recent => Get("Menu_Recent");

    /// <summary>
    /// A submenu that saves the comparison as an HTML report.
    /// </summary>
    public static string Menu_Reports => Get("Menu_Reports");

    #endregion

    #region Window

    /// <summary>
    /// The text in the window's title bar when no library is open.
    /// </summary>
    public static string Shell_Title => Get("Shell_Title");

    /// <summary>
    /// The status bar text before any comparison has been opened.
    /// </summary>
    public static string Shell_Ready => Get("Shell_Ready");

    /// <summary>
    /// Shown in the changes summary when nothing has been compared.
    /// </summary>
    public static string Shell_NoDocuments => Get("Shell_NoDocuments");

    /// <summary>
    /// Prefixes the count of new items in the window's title bar.
    /// </summary>
    public static string Shell_CountsNew => Get("Shell_CountsNew");

    /// <summary>
    /// Prefixes the count of modified items in the window's title bar.
    /// </summary>
    public static string Shell_CountsModified => Get("Shell_CountsModified");

    /// <summary>
    /// Prefixes the count of deleted items in the window's title bar.
    /// </summary>
    public static string Shell_CountsDeleted => Get("Shell_CountsDeleted");

    #endregion

    #region Toolbar

    /// <summary>
    /// The leading toolbar button that begins a comparison.
    /// </summary>
    public static string Toolbar_New => Get("Toolbar_New");

    /// <summary>
    /// The toolbar chevron that leads to the toolbar items that have no room while the window
    /// is narrow.
    /// </summary>
    public static string Toolbar_Overflow => Get("Toolbar_Overflow");

    /// <summary>
    /// The toolbar toggle that shows only items that match in both spellings.
    /// </summary>
    public static string Toolbar_SourceOnly => Get("Toolbar_SourceOnly");

    /// <summary>
    /// The toolbar button that opens a library by asking the PowerBuilder installations
    /// where their own libraries are, rather than by browsing the disk.
    /// </summary>
    public static string Toolbar_FindLibrary => Get("Toolbar_FindLibrary");

    /// <summary>
    /// The toolbar toggle that switches the detail view to only the items that differ.
    /// </summary>
    public static string Toolbar_ChangedOnly => Get("Toolbar_ChangedOnly");

    /// <summary>
    /// The toolbar toggle that lists only the items that differ.
    /// </summary>
    public static string Toolbar_ChangedItems => Get("Toolbar_ChangedItems");

    /// <summary>
    /// The toolbar toggle that lists only the objects whose changed lines the detail shows.
    /// </summary>
    public static string Toolbar_ChangedLines => Get("Toolbar_ChangedLines");

    /// <summary>
    /// The toolbar button that opens a file.
    /// </summary>
    public static string Toolbar_Open => Get("Toolbar_Open");

    #endregion

    #region The changes summary

    /// <summary>
    /// How a row's status is shown to the user.
    /// </summary>
    public static string Status_Unchanged => Get("Status_Unchanged");

    /// <summary>
    /// <see cref="Status_Unchanged"/>.
    /// </summary>
    public static string Status_New => Get("Status_New");

    /// <summary>
    /// <see cref="Status_Unchanged"/>.
    /// </summary>
    public static string Status_Modified => Get("Status_Modified");

    /// <summary>
    /// <see cref="Status_Unchanged"/>.
    /// </summary>
    public static string Status_Deleted => Get("Status_Deleted");

    /// <summary>
    /// <see cref="Status_Unchanged"/>.
    /// </summary>
    public static string Status_RenamedUnchanged => Get("Status_RenamedUnchanged");

    /// <summary>
    /// <see cref="Status_Unchanged"/>.
    /// </summary>
    public static string Status_RenamedModified => Get("Status_RenamedModified");

    /// <summary>
    /// The changes summary's heading.
    /// </summary>
    public static string Summary_Title => Get("Summary_Title");

    /// <summary>
    /// A column heading in the changes summary and the pane header.
    /// </summary>
    public static string Summary_ColumnName => Get("Summary_ColumnName");

    /// <summary>
    /// A column heading in the changes summary and the pane header.
    /// </summary>
    public static string Summary_ColumnStatus => Get("Summary_ColumnStatus");

    /// <summary>
    /// A column heading in the changes summary and the pane header.
    /// </summary>
    public static string Summary_ColumnType => Get("Summary_ColumnType");

    /// <summary>
    /// A column heading in the changes summary and the pane header.
    /// </summary>
    public static string Summary_ColumnOldSize => Get("Summary_ColumnOldSize");

    /// <summary>
    /// A column heading in the changes summary and the pane header.
    /// </summary>
    public static string Summary_ColumnNewSize => Get("Summary_ColumnNewSize");

    /// <summary>
    /// Shown in the changes summary while the comparison is still running.
    /// </summary>
    public static string Summary_Comparing => Get("Summary_Comparing");

    /// <summary>
    /// The changes summary counts how many rows it is showing out of how many.
    /// </summary>
    public static string Summary_Showing => Get("Summary_Showing");

    /// <summary>
    /// The changes summary line that gives the item counts.
    /// </summary>
    public static string Summary_Counts => Get("Summary_Counts");

    /// <summary>
    /// Shown in place of the comparison when it failed.
    /// </summary>
    public static string Summary_CompareFailed => Get("Summary_CompareFailed");

    /// <summary>
    /// Shown in a row's detail when it exists on only one side.
    /// </summary>
    public static string Summary_OneSideOnly => Get("Summary_OneSideOnly");

    /// <summary>
    /// Shown in a row's detail when a container holds nothing under one spelling.
    /// </summary>
    public static string Summary_NoSourcePair => Get("Summary_NoSourcePair");

    /// <summary>
    /// Shown when the pending rename cannot be completed for a reason a person can act on.
    /// </summary>
    public static string Summary_RenamedNeedsTwoRows => Get("Summary_RenamedNeedsTwoRows");

    /// <summary>
    /// <see cref="Summary_RenamedNeedsTwoRows"/>.
    /// </summary>
    public static string Summary_RenamedNeedsBothSides => Get("Summary_RenamedNeedsBothSides");

    /// <summary>
    /// Shown when a pairing is recorded. Naming a file here would mean tabulating every
    /// item on the pairing's sides, so it stays one line and leaves the file behind.
    /// </summary>
    public static string Summary_RenamedPaired => Get("Summary_RenamedPaired");

    /// <summary>
    /// Shown when the pairing cannot be saved. Soft on purpose: a comparison is setup a
    /// person may already have worked on, and putting it down over a file write would
    /// discard exactly that.
    /// </summary>
    public static string Summary_RenamedFailed => Get("Summary_RenamedFailed");

    /// <summary>
    /// Shown when a declared rename is taken off the tab again.
    /// </summary>
    public static string Summary_RenamedRemoved => Get("Summary_RenamedRemoved");

    /// <summary>
    /// Shown in a classic-style diff block that carries no changed line, when a
    /// same-named library pair's objects are compared as whole files instead.
    /// </summary>
    public static string Summary_Identical => Get("Summary_Identical");

    /// <summary>
    /// The save dialogue the changes summary asks for a destination with.
    /// </summary>
    public static string Summary_SaveTitle => Get("Summary_SaveTitle");

    /// <summary>
    /// The file dialogue filter the changes summary's save asks for.
    /// </summary>
    public static string Summary_SaveFilter => Get("Summary_SaveFilter");

    /// <summary>
    /// The status line once a file selection is on disk.
    /// </summary>
    public static string Summary_SelectionSaved => Get("Summary_SelectionSaved");

    /// <summary>
    /// The status line when that save could not be completed.
    /// </summary>
    public static string Summary_SelectionSaveFailed => Get("Summary_SelectionSaveFailed");

    #endregion

    #region Comparing two lines

    /// <summary>
    /// The line comparison window's title.
    /// </summary>
    public static string LineCompare_Title => Get("LineCompare_Title");

    /// <summary>
    /// The label over the older line.
    /// </summary>
    public static string LineCompare_Old => Get("LineCompare_Old");

    /// <summary>
    /// The label over the newer line.
    /// </summary>
    public static string LineCompare_New => Get("LineCompare_New");

    /// <summary>
    /// The label over the comparison's result.
    /// </summary>
    public static string LineCompare_Result => Get("LineCompare_Result");

    /// <summary>
    /// The label over the choice of how the lines are split up for comparing.
    /// </summary>
    public static string LineCompare_Engine => Get("LineCompare_Engine");

    /// <summary>
    /// <see cref="LineCompare_Engine"/>: by token.
    /// </summary>
    public static string LineCompare_EngineToken => Get("LineCompare_EngineToken");

    /// <summary>
    /// <see cref="LineCompare_Engine"/>: by character.
    /// </summary>
    public static string LineCompare_EngineCharacter => Get("LineCompare_EngineCharacter");

    /// <summary>
    /// The label over the language the lines are read as.
    /// </summary>
    public static string LineCompare_Language => Get("LineCompare_Language");

    /// <summary>
    /// The button that exchanges the two lines.
    /// </summary>
    public static string LineCompare_Swap => Get("LineCompare_Swap");

    /// <summary>
    /// Shown while there is nothing to compare yet.
    /// </summary>
    public static string LineCompare_Prompt => Get("LineCompare_Prompt");

    /// <summary>
    /// The counts of what the comparison found.
    /// </summary>
    public static string LineCompare_Counts => Get("LineCompare_Counts");

    /// <summary>
    /// Shown when the two lines are the same.
    /// </summary>
    public static string LineCompare_Identical => Get("LineCompare_Identical");

    #endregion

    #region Comparing the clipboard

    /// <summary>
    /// The clipboard comparison's title.
    /// </summary>
    public static string ClipboardCompare_Title => Get("ClipboardCompare_Title");

    /// <summary>
    /// The prompt asking for the text to compare.
    /// </summary>
    public static string ClipboardCompare_Prompt => Get("ClipboardCompare_Prompt");

    /// <summary>
    /// Shown once the clipboard's text has been pasted.
    /// </summary>
    public static string ClipboardCompare_Pasted => Get("ClipboardCompare_Pasted");

    /// <summary>
    /// Shown when the clipboard holds no text.
    /// </summary>
    public static string ClipboardCompare_Empty => Get("ClipboardCompare_Empty");

    /// <summary>
    /// Shown when the clipboard could not be read.
    /// </summary>
    public static string ClipboardCompare_Unavailable => Get("ClipboardCompare_Unavailable");

    /// <summary>
    /// A menu item that opens a saved report.
    /// </summary>
    public static string Command_OpenReport => Get("Command_OpenReport");

    #endregion

    #region The options window

    /// <summary>
    /// The options window's title.
    /// </summary>
    public static string Options_Title => Get("Options_Title");

    /// <summary>
    /// The button that keeps the changed options.
    /// </summary>
    public static string Options_Accept => Get("Options_Accept");

    /// <summary>
    /// The button that drops the changed options.
    /// </summary>
    public static string Options_Cancel => Get("Options_Cancel");

    /// <summary>
    /// A group of options.
    /// </summary>
    public static string Options_Group_General => Get("Options_Group_General");

    /// <summary>
    /// <see cref="Options_Group_General"/>.
    /// </summary>
    public static string Options_Group_Colours => Get("Options_Group_Colours");

    /// <summary>
    /// <see cref="Options_Group_General"/>.
    /// </summary>
    public static string Options_Group_Folders => Get("Options_Group_Folders");

    /// <summary>
    /// <see cref="Options_Group_General"/>.
    /// </summary>
    public static string Options_Group_Windows => Get("Options_Group_Windows");

    /// <summary>
    /// <see cref="Options_Group_General"/>.
    /// </summary>
    public static string Options_Group_Text => Get("Options_Group_Text");

    /// <summary>
    /// <see cref="Options_Group_General"/>.
    /// </summary>
    public static string Options_Group_PowerBuilder => Get("Options_Group_PowerBuilder");

    /// <summary>
    /// <see cref="Options_Group_General"/>.
    /// </summary>
    public static string Options_Group_TextCompare => Get("Options_Group_TextCompare");

    /// <summary>
    /// <see cref="Options_Group_General"/>.
    /// </summary>
    public static string Options_Group_Xml => Get("Options_Group_Xml");

    /// <summary>
    /// <see cref="Options_Group_General"/>.
    /// </summary>
    public static string Options_Group_JavaScript => Get("Options_Group_JavaScript");

    /// <summary>
    /// The option that asks before the application ends.
    /// </summary>
    public static string Options_ConfirmOnExit => Get("Options_ConfirmOnExit");

    /// <summary>
    /// The option that reopens the last file selection on start.
    /// </summary>
    public static string Options_LoadLastSelection => Get("Options_LoadLastSelection");

    /// <summary>
    /// The option that reopens the last three-way comparison on start.
    /// </summary>
    public static string Options_LoadLastThreeWay => Get("Options_LoadLastThreeWay");

    /// <summary>
    /// The option that warns when the compared files are identical.
    /// </summary>
    public static string Options_WarnIdentical => Get("Options_WarnIdentical");

    /// <summary>
    /// The option that shows only changed items when a comparison opens.
    /// </summary>
    public static string Options_OnlyChangedOnOpen => Get("Options_OnlyChangedOnOpen");

    /// <summary>
    /// A way of comparing objects: by their metadata.
    /// </summary>
    public static string Options_ObjectCompareType_Metadata => Get("Options_ObjectCompareType_Metadata");

    /// <summary>
    /// A way of comparing objects: by their bytes.
    /// </summary>
    public static string Options_ObjectCompareType_Binary => Get("Options_ObjectCompareType_Binary");

    /// <summary>
    /// A way of comparing objects: by their parsed source.
    /// </summary>
    public static string Options_ObjectCompareType_Parsed => Get("Options_ObjectCompareType_Parsed");

    /// <summary>
    /// A way of comparing XML: as text.
    /// </summary>
    public static string Options_XmlCompareType_Text => Get("Options_XmlCompareType_Text");

    /// <summary>
    /// A way of comparing XML: parsed.
    /// </summary>
    public static string Options_XmlCompareType_Parsed => Get("Options_XmlCompareType_Parsed");

    /// <summary>
    /// A page shown on start: the file selection.
    /// </summary>
    public static string Options_StartupSheet_FileSelection => Get("Options_StartupSheet_FileSelection");

    /// <summary>
    /// A page shown on start: the three-way comparison.
    /// </summary>
    public static string Options_StartupSheet_ThreeWayCompare => Get("Options_StartupSheet_ThreeWayCompare");

    /// <summary>
    /// A page shown on start: none.
    /// </summary>
    public static string Options_StartupSheet_None => Get("Options_StartupSheet_None");

    /// <summary>
    /// A colour scheme: the system's.
    /// </summary>
    public static string Options_ApplicationScheme_System => Get("Options_ApplicationScheme_System");

    /// <summary>
    /// A colour scheme: light.
    /// </summary>
    public static string Options_ApplicationScheme_Light => Get("Options_ApplicationScheme_Light");

    /// <summary>
    /// A colour scheme: dark.
    /// </summary>
    public static string Options_ApplicationScheme_Dark => Get("Options_ApplicationScheme_Dark");

    /// <summary>
    /// The label over the page shown on start.
    /// </summary>
    public static string Options_StartupSheet => Get("Options_StartupSheet");

    /// <summary>
    /// The label over the application's colour scheme.
    /// </summary>
    public static string Options_ApplicationScheme => Get("Options_ApplicationScheme");

    /// <summary>
    /// The note under the colour scheme.
    /// </summary>
    public static string Options_SchemeNote => Get("Options_SchemeNote");

    /// <summary>
    /// The label over the syntax colouring theme.
    /// </summary>
    public static string Options_SyntaxTheme => Get("Options_SyntaxTheme");

    /// <summary>
    /// A syntax theme: the one matching the application's scheme.
    /// </summary>
    public static string Options_SyntaxTheme_FollowApplication => Get("Options_SyntaxTheme_FollowApplication");

    /// <summary>
    /// A syntax theme: the classic colours.
    /// </summary>
    public static string Options_SyntaxTheme_ClassicProDiff => Get("Options_SyntaxTheme_ClassicProDiff");

    /// <summary>
    /// A syntax theme: light.
    /// </summary>
    public static string Options_SyntaxTheme_Light => Get("Options_SyntaxTheme_Light");

    /// <summary>
    /// A syntax theme: dark.
    /// </summary>
    public static string Options_SyntaxTheme_Dark => Get("Options_SyntaxTheme_Dark");

    /// <summary>
    /// The note under the syntax theme.
    /// </summary>
    public static string Options_SyntaxThemeNote => Get("Options_SyntaxThemeNote");

    /// <summary>
    /// The heading over the highlight colours.
    /// </summary>
    public static string Options_Highlights => Get("Options_Highlights");

    /// <summary>
    /// The highlight of new lines.
    /// </summary>
    public static string Options_NewHighlight => Get("Options_NewHighlight");

    /// <summary>
    /// The highlight of modified lines.
    /// </summary>
    public static string Options_ModifiedHighlight => Get("Options_ModifiedHighlight");

    /// <summary>
    /// The highlight of deleted lines.
    /// </summary>
    public static string Options_DeletedHighlight => Get("Options_DeletedHighlight");

    /// <summary>
    /// The highlight of empty filler lines.
    /// </summary>
    public static string Options_EmptyHighlight => Get("Options_EmptyHighlight");

    /// <summary>
    /// The highlight of excluded lines.
    /// </summary>
    public static string Options_ExclusionHighlight => Get("Options_ExclusionHighlight");

    /// <summary>
    /// The option that highlights what changed within a line.
    /// </summary>
    public static string Options_HighlightLineModification => Get("Options_HighlightLineModification");

    /// <summary>
    /// The option that compares whole lines.
    /// </summary>
    public static string Options_FullLineCompare => Get("Options_FullLineCompare");

    /// <summary>
    /// The heading over the syntax colours.
    /// </summary>
    public static string Options_SyntaxColours => Get("Options_SyntaxColours");

    /// <summary>
    /// The note under the syntax colours.
    /// </summary>
    public static string Options_SyntaxColoursNote => Get("Options_SyntaxColoursNote");

    /// <summary>
    /// The label over the language whose colours are shown.
    /// </summary>
    public static string Options_SyntaxLanguage => Get("Options_SyntaxLanguage");

    /// <summary>
    /// <see cref="Options_SyntaxLanguage"/>: every language.
    /// </summary>
    public static string Options_SyntaxLanguageAll => Get("Options_SyntaxLanguageAll");

    /// <summary>
    /// The note under the language choice.
    /// </summary>
    public static string Options_SyntaxLanguageNote => Get("Options_SyntaxLanguageNote");

    /// <summary>
    /// A language's name.
    /// </summary>
    public static string Options_Language_PowerScript => Get("Options_Language_PowerScript");

    /// <summary>
    /// <see cref="Options_Language_PowerScript"/>.
    /// </summary>
    public static string Options_Language_DataWindow => Get("Options_Language_DataWindow");

    /// <summary>
    /// <see cref="Options_Language_PowerScript"/>.
    /// </summary>
    public static string Options_Language_Xml => Get("Options_Language_Xml");

    /// <summary>
    /// <see cref="Options_Language_PowerScript"/>.
    /// </summary>
    public static string Options_Language_Html => Get("Options_Language_Html");

    /// <summary>
    /// <see cref="Options_Language_PowerScript"/>.
    /// </summary>
    public static string Options_Language_JavaScript => Get("Options_Language_JavaScript");

    /// <summary>
    /// <see cref="Options_Language_PowerScript"/>.
    /// </summary>
    public static string Options_Language_Ini => Get("Options_Language_Ini");

    /// <summary>
    /// <see cref="Options_Language_PowerScript"/>.
    /// </summary>
    public static string Options_Language_Text => Get("Options_Language_Text");

    /// <summary>
    /// The folder file selections are kept in.
    /// </summary>
    public static string Options_SelectionFolder => Get("Options_SelectionFolder");

    /// <summary>
    /// The folder command files are kept in.
    /// </summary>
    public static string Options_CommandFolder => Get("Options_CommandFolder");

    /// <summary>
    /// The list of favourite folders.
    /// </summary>
    public static string Options_Favourites => Get("Options_Favourites");

    /// <summary>
    /// The button that picks a folder.
    /// </summary>
    public static string Options_Browse => Get("Options_Browse");

    /// <summary>
    /// The button that adds a favourite folder.
    /// </summary>
    public static string Options_AddFavourite => Get("Options_AddFavourite");

    /// <summary>
    /// The button that removes a favourite folder.
    /// </summary>
    public static string Options_RemoveFavourite => Get("Options_RemoveFavourite");

    /// <summary>
    /// The folder dialogue's title.
    /// </summary>
    public static string Options_ChooseFolder => Get("Options_ChooseFolder");

    /// <summary>
    /// The note over the window positions.
    /// </summary>
    public static string Options_WindowsNote => Get("Options_WindowsNote");

    /// <summary>
    /// The button that resets a window's position.
    /// </summary>
    public static string Options_ResetWindow => Get("Options_ResetWindow");

    /// <summary>
    /// Shown once a window's position has been reset.
    /// </summary>
    public static string Options_WindowReset => Get("Options_WindowReset");

    /// <summary>
    /// A window whose position is remembered.
    /// </summary>
    public static string Options_Window_Main => Get("Options_Window_Main");

    /// <summary>
    /// <see cref="Options_Window_Main"/>.
    /// </summary>
    public static string Options_Window_PrintPreview => Get("Options_Window_PrintPreview");

    /// <summary>
    /// <see cref="Options_Window_Main"/>.
    /// </summary>
    public static string Options_Window_DocumentPanes => Get("Options_Window_DocumentPanes");

    /// <summary>
    /// The editor's font.
    /// </summary>
    public static string Options_EditorFont => Get("Options_EditorFont");

    /// <summary>
    /// The editor's font size.
    /// </summary>
    public static string Options_EditorSize => Get("Options_EditorSize");

    /// <summary>
    /// The width of a tab.
    /// </summary>
    public static string Options_TabSize => Get("Options_TabSize");

    /// <summary>
    /// The note under the tab width.
    /// </summary>
    public static string Options_TabSizeNote => Get("Options_TabSizeNote");

    /// <summary>
    /// The note under the fonts.
    /// </summary>
    public static string Options_FontNote => Get("Options_FontNote");

    /// <summary>
    /// The font of the navigation panes.
    /// </summary>
    public static string Options_NavigationFont => Get("Options_NavigationFont");

    /// <summary>
    /// <see cref="Options_NavigationFont"/>: the interface's own font.
    /// </summary>
    public static string Options_NavigationFont_Interface => Get("Options_NavigationFont_Interface");

    /// <summary>
    /// The font size of the navigation panes.
    /// </summary>
    public static string Options_NavigationSize => Get("Options_NavigationSize");

    /// <summary>
    /// The note under the navigation font.
    /// </summary>
    public static string Options_NavigationNote => Get("Options_NavigationNote");

    /// <summary>
    /// The label over the way objects are compared.
    /// </summary>
    public static string Options_ObjectCompareType => Get("Options_ObjectCompareType");

    /// <summary>
    /// The option that lines up objects by name.
    /// </summary>
    public static string Options_SyncNames => Get("Options_SyncNames");

    /// <summary>
    /// The option that compares by key features.
    /// </summary>
    public static string Options_KeyFeatures => Get("Options_KeyFeatures");

    /// <summary>
    /// The option that ignores the case of attributes.
    /// </summary>
    public static string Options_NormaliseAttributeCase => Get("Options_NormaliseAttributeCase");

    /// <summary>
    /// The option that ignores the case of unquoted text.
    /// </summary>
    public static string Options_NormaliseUnquotedCase => Get("Options_NormaliseUnquotedCase");

    /// <summary>
    /// The option that ignores white space.
    /// </summary>
    public static string Options_IgnoreWhitespace => Get("Options_IgnoreWhitespace");

    /// <summary>
    /// How many lines have to match before the comparison lines up again.
    /// </summary>
    public static string Options_ResyncThreshold => Get("Options_ResyncThreshold");

    /// <summary>
    /// The note under <see cref="Options_ResyncThreshold"/>.
    /// </summary>
    public static string Options_ResyncNote => Get("Options_ResyncNote");

    /// <summary>
    /// The label over the way XML is compared.
    /// </summary>
    public static string Options_XmlCompareType => Get("Options_XmlCompareType");

    /// <summary>
    /// The option that ignores the order of attributes.
    /// </summary>
    public static string Options_IgnoreAttributeSequence => Get("Options_IgnoreAttributeSequence");

    /// <summary>
    /// The option that ignores namespace definitions.
    /// </summary>
    public static string Options_IgnoreNamespaceDefinition => Get("Options_IgnoreNamespaceDefinition");

    /// <summary>
    /// The option that ignores namespace prefixes.
    /// </summary>
    public static string Options_IgnoreNamespacePrefix => Get("Options_IgnoreNamespacePrefix");

    /// <summary>
    /// The option that ignores XML comments.
    /// </summary>
    public static string Options_IgnoreXmlComments => Get("Options_IgnoreXmlComments");

    /// <summary>
    /// The option that ignores CDATA sections.
    /// </summary>
    public static string Options_IgnoreCData => Get("Options_IgnoreCData");

    /// <summary>
    /// The option that ignores the order of elements.
    /// </summary>
    public static string Options_IgnoreElementSequence => Get("Options_IgnoreElementSequence");

    /// <summary>
    /// The option that parses JavaScript functions.
    /// </summary>
    public static string Options_ParseJsFunctions => Get("Options_ParseJsFunctions");

    /// <summary>
    /// The option that reads JavaScript strictly.
    /// </summary>
    public static string Options_StrictJs => Get("Options_StrictJs");

    /// <summary>
    /// A colour's value.
    /// </summary>
    public static string Colour_Value => Get("Colour_Value");

    /// <summary>
    /// The colour chooser's title.
    /// </summary>
    public static string Colour_Choose => Get("Colour_Choose");

    #endregion

    #region Reports

    /// <summary>
    /// Shown on the report page when there is no report.
    /// </summary>
    public static string Report_Empty => Get("Report_Empty");

    /// <summary>
    /// Asks for an item to be selected for the report.
    /// </summary>
    public static string Report_SelectSourceItem => Get("Report_SelectSourceItem");

    /// <summary>
    /// Shown once a report is loaded.
    /// </summary>
    public static string Report_Loaded => Get("Report_Loaded");

    /// <summary>
    /// The report page's title.
    /// </summary>
    public static string Report_Title => Get("Report_Title");

    /// <summary>
    /// Shown when the report is shown as plain text instead.
    /// </summary>
    public static string Report_PlainTextFallback => Get("Report_PlainTextFallback");

    /// <summary>
    /// The save dialogue's title for a report.
    /// </summary>
    public static string Report_SaveTitle => Get("Report_SaveTitle");

    /// <summary>
    /// The save dialogue's filter for a report.
    /// </summary>
    public static string Report_SaveFilter => Get("Report_SaveFilter");

    /// <summary>
    /// Shown once a report has been saved.
    /// </summary>
    public static string Report_Saved => Get("Report_Saved");

    /// <summary>
    /// Shown when a report could not be saved.
    /// </summary>
    public static string Report_SaveFailed => Get("Report_SaveFailed");

    /// <summary>
    /// The open dialogue's title for a report.
    /// </summary>
    public static string Report_OpenTitle => Get("Report_OpenTitle");

    /// <summary>
    /// The open dialogue's filter for a report.
    /// </summary>
    public static string Report_OpenFilter => Get("Report_OpenFilter");

    /// <summary>
    /// Shown when a report could not be read.
    /// </summary>
    public static string Report_ReadFailed => Get("Report_ReadFailed");

    /// <summary>
    /// Shown when a report's file is missing.
    /// </summary>
    public static string Report_FileMissing => Get("Report_FileMissing");

    /// <summary>
    /// Shown when a report's file is malformed.
    /// </summary>
    public static string Report_Malformed => Get("Report_Malformed");

    /// <summary>
    /// Shown when a file is not a report.
    /// </summary>
    public static string Report_NotAReport => Get("Report_NotAReport");

    /// <summary>
    /// Shown when a report's format is not supported.
    /// </summary>
    public static string Report_UnsupportedSchema => Get("Report_UnsupportedSchema");

    /// <summary>
    /// Shown when a report is of a kind no longer offered.
    /// </summary>
    public static string Report_WithdrawnKind => Get("Report_WithdrawnKind");

    /// <summary>
    /// Shown once a report has been opened.
    /// </summary>
    public static string Report_Opened => Get("Report_Opened");

    /// <summary>
    /// Shown when a report could not be opened.
    /// </summary>
    public static string Report_OpenFailed => Get("Report_OpenFailed");

    /// <summary>
    /// Shown once a report has been printed.
    /// </summary>
    public static string Report_Printed => Get("Report_Printed");

    /// <summary>
    /// Shown when printing was cancelled.
    /// </summary>
    public static string Report_PrintCancelled => Get("Report_PrintCancelled");

    /// <summary>
    /// Shown when printing failed.
    /// </summary>
    public static string Report_PrintFailed => Get("Report_PrintFailed");

    /// <summary>
    /// Shown when there is no printer.
    /// </summary>
    public static string Report_NoPrinter => Get("Report_NoPrinter");

    /// <summary>
    /// The print preview's title.
    /// </summary>
    public static string Report_PreviewTitle => Get("Report_PreviewTitle");

    /// <summary>
    /// The print preview's print button.
    /// </summary>
    public static string Report_PreviewPrint => Get("Report_PreviewPrint");

    /// <summary>
    /// The print preview's close button.
    /// </summary>
    public static string Report_PreviewClose => Get("Report_PreviewClose");

    #endregion

    #region The three-way comparison

    /// <summary>
    /// The three-way comparison's title.
    /// </summary>
    public static string ThreeWay_Title => Get("ThreeWay_Title");

    /// <summary>
    /// Asks for the files to compare.
    /// </summary>
    public static string ThreeWay_ChooseFiles => Get("ThreeWay_ChooseFiles");

    /// <summary>
    /// Shown when no base has been named.
    /// </summary>
    public static string ThreeWay_NeedsBase => Get("ThreeWay_NeedsBase");

    /// <summary>
    /// Shown while the comparison runs.
    /// </summary>
    public static string ThreeWay_Comparing => Get("ThreeWay_Comparing");

    /// <summary>
    /// Shown when the comparison failed.
    /// </summary>
    public static string ThreeWay_CompareFailed => Get("ThreeWay_CompareFailed");

    /// <summary>
    /// The comparison's summary line.
    /// </summary>
    public static string ThreeWay_Summary => Get("ThreeWay_Summary");

    /// <summary>
    /// The summary line when nothing conflicts.
    /// </summary>
    public static string ThreeWay_SummaryClean => Get("ThreeWay_SummaryClean");

    /// <summary>
    /// Shown once changes have been merged automatically.
    /// </summary>
    public static string ThreeWay_AutoMerged => Get("ThreeWay_AutoMerged");

    /// <summary>
    /// Shown once every change has been merged automatically.
    /// </summary>
    public static string ThreeWay_AutoMergedClean => Get("ThreeWay_AutoMergedClean");

    /// <summary>
    /// Shown when saving is asked before a comparison.
    /// </summary>
    public static string ThreeWay_SaveNeedsCompare => Get("ThreeWay_SaveNeedsCompare");

    /// <summary>
    /// Shown when saving was abandoned.
    /// </summary>
    public static string ThreeWay_SaveAbandoned => Get("ThreeWay_SaveAbandoned");

    /// <summary>
    /// Shown when there is nowhere to save to.
    /// </summary>
    public static string ThreeWay_SaveNoTarget => Get("ThreeWay_SaveNoTarget");

    /// <summary>
    /// Shown once the merged file has been saved.
    /// </summary>
    public static string ThreeWay_Saved => Get("ThreeWay_Saved");

    /// <summary>
    /// Shown once the merged file has been saved with warnings.
    /// </summary>
    public static string ThreeWay_SavedWithWarnings => Get("ThreeWay_SavedWithWarnings");

    /// <summary>
    /// Shown when the merged file could not be saved.
    /// </summary>
    public static string ThreeWay_SaveFailed => Get("ThreeWay_SaveFailed");

    /// <summary>
    /// The merged file's default name.
    /// </summary>
    public static string ThreeWay_DefaultFileName => Get("ThreeWay_DefaultFileName");

    /// <summary>
    /// Asks before saving while changes remain.
    /// </summary>
    public static string ThreeWay_ConfirmPartialSave => Get("ThreeWay_ConfirmPartialSave");

    /// <summary>
    /// The save dialogue's title.
    /// </summary>
    public static string ThreeWay_SaveDialogTitle => Get("ThreeWay_SaveDialogTitle");

    /// <summary>
    /// The file dialogues' filter.
    /// </summary>
    public static string ThreeWay_FileFilter => Get("ThreeWay_FileFilter");

    /// <summary>
    /// A kind of change: a conflict.
    /// </summary>
    public static string ThreeWay_KindConflict => Get("ThreeWay_KindConflict");

    /// <summary>
    /// A kind of change: one that merges automatically.
    /// </summary>
    public static string ThreeWay_KindAutoMergeable => Get("ThreeWay_KindAutoMergeable");

    /// <summary>
    /// A kind of change: one already resolved.
    /// </summary>
    public static string ThreeWay_KindResolved => Get("ThreeWay_KindResolved");

    /// <summary>
    /// What a side did: added.
    /// </summary>
    public static string ThreeWay_Added => Get("ThreeWay_Added");

    /// <summary>
    /// What a side did: deleted.
    /// </summary>
    public static string ThreeWay_Deleted => Get("ThreeWay_Deleted");

    /// <summary>
    /// What a side did: changed.
    /// </summary>
    public static string ThreeWay_Changed => Get("ThreeWay_Changed");

    /// <summary>
    /// What a side did: nothing.
    /// </summary>
    public static string ThreeWay_Untouched => Get("ThreeWay_Untouched");

    /// <summary>
    /// A pane's header.
    /// </summary>
    public static string ThreeWay_HeaderFile1 => Get("ThreeWay_HeaderFile1");

    /// <summary>
    /// <see cref="ThreeWay_HeaderFile1"/>.
    /// </summary>
    public static string ThreeWay_HeaderBase => Get("ThreeWay_HeaderBase");

    /// <summary>
    /// <see cref="ThreeWay_HeaderFile1"/>.
    /// </summary>
    public static string ThreeWay_HeaderFile2 => Get("ThreeWay_HeaderFile2");

    /// <summary>
    /// A version's signature stamp.
    /// </summary>
    public static string ThreeWay_SignatureFile1 => Get("ThreeWay_SignatureFile1");

    /// <summary>
    /// <see cref="ThreeWay_SignatureFile1"/>.
    /// </summary>
    public static string ThreeWay_SignatureBase => Get("ThreeWay_SignatureBase");

    /// <summary>
    /// <see cref="ThreeWay_SignatureFile1"/>.
    /// </summary>
    public static string ThreeWay_SignatureFile2 => Get("ThreeWay_SignatureFile2");

    /// <summary>
    /// The pane of the versions.
    /// </summary>
    public static string ThreeWay_VersionsPane => Get("ThreeWay_VersionsPane");

    /// <summary>
    /// The merge target when it is a block.
    /// </summary>
    public static string ThreeWay_MergeTargetBlock => Get("ThreeWay_MergeTargetBlock");

    /// <summary>
    /// The merge target when it is a container.
    /// </summary>
    public static string ThreeWay_MergeTargetContainer => Get("ThreeWay_MergeTargetContainer");

    /// <summary>
    /// Shown once an item has been replaced.
    /// </summary>
    public static string ThreeWay_MergeReplacedItem => Get("ThreeWay_MergeReplacedItem");

    /// <summary>
    /// Shown once blocks have been replaced.
    /// </summary>
    public static string ThreeWay_MergeReplacedBlocks => Get("ThreeWay_MergeReplacedBlocks");

    /// <summary>
    /// Shown when a merge was refused.
    /// </summary>
    public static string ThreeWay_MergeRefused => Get("ThreeWay_MergeRefused");

    /// <summary>
    /// Shown when a remembered comparison's files are missing.
    /// </summary>
    public static string ThreeWay_RememberedMissing => Get("ThreeWay_RememberedMissing");

    /// <summary>
    /// The pane of the merged file.
    /// </summary>
    public static string ThreeWay_MergeTargetPane => Get("ThreeWay_MergeTargetPane");

    /// <summary>
    /// The pane of the actions.
    /// </summary>
    public static string ThreeWay_ActionsPane => Get("ThreeWay_ActionsPane");

    /// <summary>
    /// The label over the base file.
    /// </summary>
    public static string ThreeWay_LabelBase => Get("ThreeWay_LabelBase");

    /// <summary>
    /// The label over the first file.
    /// </summary>
    public static string ThreeWay_LabelFile1 => Get("ThreeWay_LabelFile1");

    /// <summary>
    /// The label over the second file.
    /// </summary>
    public static string ThreeWay_LabelFile2 => Get("ThreeWay_LabelFile2");

    /// <summary>
    /// The column of the version taken.
    /// </summary>
    public static string ThreeWay_ColumnTake => Get("ThreeWay_ColumnTake");

    /// <summary>
    /// The caption of taking the left version.
    /// </summary>
    public static string ThreeWay_TakeCaptionLeft => Get("ThreeWay_TakeCaptionLeft");

    /// <summary>
    /// The caption of keeping the base version.
    /// </summary>
    public static string ThreeWay_TakeCaptionBase => Get("ThreeWay_TakeCaptionBase");

    /// <summary>
    /// The caption of taking the right version.
    /// </summary>
    public static string ThreeWay_TakeCaptionRight => Get("ThreeWay_TakeCaptionRight");

    /// <summary>
    /// Shown once every change is resolved.
    /// </summary>
    public static string ThreeWay_AllResolved => Get("ThreeWay_AllResolved");

    /// <summary>
    /// The count of changes remaining.
    /// </summary>
    public static string ThreeWay_Remaining => Get("ThreeWay_Remaining");

    /// <summary>
    /// A column of the actions table.
    /// </summary>
    public static string ThreeWay_ColumnAction => Get("ThreeWay_ColumnAction");

    /// <summary>
    /// <see cref="ThreeWay_ColumnAction"/>.
    /// </summary>
    public static string ThreeWay_ColumnKind => Get("ThreeWay_ColumnKind");

    /// <summary>
    /// <see cref="ThreeWay_ColumnAction"/>.
    /// </summary>
    public static string ThreeWay_ColumnFile1 => Get("ThreeWay_ColumnFile1");

    /// <summary>
    /// <see cref="ThreeWay_ColumnAction"/>.
    /// </summary>
    public static string ThreeWay_ColumnFile2 => Get("ThreeWay_ColumnFile2");

    /// <summary>
    /// <see cref="ThreeWay_ColumnAction"/>.
    /// </summary>
    public static string ThreeWay_ColumnDescription => Get("ThreeWay_ColumnDescription");

    #endregion

    #region Window messages and recent files

    /// <summary>
    /// Shown in the recent menu when it is empty.
    /// </summary>
    public static string Shell_RecentEmpty => Get("Shell_RecentEmpty");

    /// <summary>
    /// Shown when dropped files are refused.
    /// </summary>
    public static string Shell_DropRejected => Get("Shell_DropRejected");

    /// <summary>
    /// Shown when too many files are dropped.
    /// </summary>
    public static string Shell_DropTooMany => Get("Shell_DropTooMany");

    /// <summary>
    /// The recent folders heading.
    /// </summary>
    public static string Recent_Folders => Get("Recent_Folders");

    /// <summary>
    /// The recent selections heading.
    /// </summary>
    public static string Recent_Selection => Get("Recent_Selection");

    /// <summary>
    /// The recent three-way comparisons heading.
    /// </summary>
    public static string Recent_ThreeWay => Get("Recent_ThreeWay");

    /// <summary>
    /// The tip on a recent pair.
    /// </summary>
    public static string Recent_PairTip => Get("Recent_PairTip");

    /// <summary>
    /// The tip on a recent three-way comparison.
    /// </summary>
    public static string Recent_ThreeWayTip => Get("Recent_ThreeWayTip");

    /// <summary>
    /// The item that clears the recent list.
    /// </summary>
    public static string Recent_Clear => Get("Recent_Clear");

    /// <summary>
    /// Asks before clearing the recent list.
    /// </summary>
    public static string Recent_ConfirmClear => Get("Recent_ConfirmClear");

    /// <summary>
    /// Shown when a file is not a command file.
    /// </summary>
    public static string Shell_NotACommandFile => Get("Shell_NotACommandFile");

    /// <summary>
    /// Shown when a file is not a library.
    /// </summary>
    public static string Shell_NotALibrary => Get("Shell_NotALibrary");

    /// <summary>
    /// Shown when the command line names fewer than two files.
    /// </summary>
    public static string Shell_StartupNeedsTwoFiles => Get("Shell_StartupNeedsTwoFiles");

    /// <summary>
    /// Shown when the command line names no base.
    /// </summary>
    public static string Shell_StartupNeedsBase => Get("Shell_StartupNeedsBase");

    /// <summary>
    /// Shown when the command line names no selection.
    /// </summary>
    public static string Shell_StartupNeedsSelection => Get("Shell_StartupNeedsSelection");

    /// <summary>
    /// Shown when the command line names a folder for a three-way comparison.
    /// </summary>
    public static string Shell_StartupThreeWayFolder => Get("Shell_StartupThreeWayFolder");

    /// <summary>
    /// Shown when a command line value is not valid.
    /// </summary>
    public static string Shell_StartupBadValue => Get("Shell_StartupBadValue");

    /// <summary>
    /// Shown when a command line value is missing.
    /// </summary>
    public static string Shell_StartupMissingValue => Get("Shell_StartupMissingValue");

    /// <summary>
    /// Shown when a command file cannot be read.
    /// </summary>
    public static string Shell_StartupCommandFileUnreadable => Get("Shell_StartupCommandFileUnreadable");

    /// <summary>
    /// Shown when the settings could not be saved.
    /// </summary>
    public static string Shell_SettingsNotSaved => Get("Shell_SettingsNotSaved");

    /// <summary>
    /// Shown when only one document is open.
    /// </summary>
    public static string Shell_SingleDocument => Get("Shell_SingleDocument");

    /// <summary>
    /// Shown when a report's source is not available.
    /// </summary>
    public static string Shell_ReportSourceUnavailable => Get("Shell_ReportSourceUnavailable");

    /// <summary>
    /// Shown when a detail's source is not available.
    /// </summary>
    public static string Shell_DetailSourceUnavailable => Get("Shell_DetailSourceUnavailable");

    /// <summary>
    /// Asks before the application ends.
    /// </summary>
    public static string Shell_ConfirmExit => Get("Shell_ConfirmExit");

    /// <summary>
    /// Asks before an unsaved merge is discarded.
    /// </summary>
    public static string Shell_ConfirmDiscardMerge => Get("Shell_ConfirmDiscardMerge");

    /// <summary>
    /// The open dialogue's title for a selection.
    /// </summary>
    public static string Selection_OpenTitle => Get("Selection_OpenTitle");

    /// <summary>
    /// The open dialogue's filter for a selection.
    /// </summary>
    public static string Selection_OpenFilter => Get("Selection_OpenFilter");

    /// <summary>
    /// Shown when a selection could not be opened.
    /// </summary>
    public static string Selection_OpenFailed => Get("Selection_OpenFailed");

    /// <summary>
    /// Shown when a selection is empty.
    /// </summary>
    public static string Selection_Empty => Get("Selection_Empty");

    /// <summary>
    /// The export folder dialogue's title.
    /// </summary>
    public static string Library_ExportTitle => Get("Library_ExportTitle");

    /// <summary>
    /// Shown when no export folder was chosen.
    /// </summary>
    public static string Library_ExportNoFolder => Get("Library_ExportNoFolder");

    /// <summary>
    /// Shown when there is nothing to export.
    /// </summary>
    public static string Library_ExportNothing => Get("Library_ExportNothing");

    /// <summary>
    /// Shown once the objects have been exported.
    /// </summary>
    public static string Library_Exported => Get("Library_Exported");

    /// <summary>
    /// Shown when the export failed.
    /// </summary>
    public static string Library_ExportFailed => Get("Library_ExportFailed");

    #endregion

    #region The comparison paper

    /// <summary>
    /// The comparison paper's header over its two words panes.
    /// </summary>
    public static string Compare_Find => Get("Compare_Find");

    /// <summary>
    /// Shown in the status line when there is nothing to search.
    /// </summary>
    public static string Compare_FindNothing => Get("Compare_FindNothing");

    /// <summary>
    /// <see cref="Compare_FindNothing"/>.
    /// </summary>
    public static string Compare_FindNoMatch => Get("Compare_FindNoMatch");

    /// <summary>
    /// The status line once a search has found something.
    /// </summary>
    public static string Compare_FindMatch => Get("Compare_FindMatch");

    /// <summary>
    /// Shown when a change is asked to move through but nothing is selected.
    /// </summary>
    public static string Compare_NoCurrentLine => Get("Compare_NoCurrentLine");

    /// <summary>
    /// Shown in the status line once a zoom has been asked for.
    /// </summary>
    public static string Compare_Zoom => Get("Compare_Zoom");

    /// <summary>
    /// <see cref="Compare_Find"/>, over the merged file's pane.
    /// </summary>
    public static string Compare_MergedPane => Get("Compare_MergedPane");

    #region Merging into the file

    /// <summary>
    /// The warnings a merge gave.
    /// </summary>
    public static string Compare_MergeWarnings => Get("Compare_MergeWarnings");

    /// <summary>
    /// The warnings reading the inputs gave.
    /// </summary>
    public static string Compare_InputWarnings => Get("Compare_InputWarnings");

    /// <summary>
    /// One warning reading an input gave.
    /// </summary>
    public static string Compare_InputWarning => Get("Compare_InputWarning");

    /// <summary>
    /// The old side's name.
    /// </summary>
    public static string Compare_SideOld => Get("Compare_SideOld");

    /// <summary>
    /// The new side's name.
    /// </summary>
    public static string Compare_SideNew => Get("Compare_SideNew");

    /// <summary>
    /// Shown when nothing is selected to merge.
    /// </summary>
    public static string Compare_MergeNothingSelected => Get("Compare_MergeNothingSelected");

    /// <summary>
    /// The merge target when it is an item.
    /// </summary>
    public static string Compare_MergeTargetItem => Get("Compare_MergeTargetItem");

    /// <summary>
    /// The merge target when it is a block.
    /// </summary>
    public static string Compare_MergeTargetBlock => Get("Compare_MergeTargetBlock");

    /// <summary>
    /// Shown once a deleted item has been restored.
    /// </summary>
    public static string Compare_MergeDeletedRestored => Get("Compare_MergeDeletedRestored");

    /// <summary>
    /// Shown once a new item has been removed.
    /// </summary>
    public static string Compare_MergeNewRemoved => Get("Compare_MergeNewRemoved");

    /// <summary>
    /// Shown once a modified item has been restored.
    /// </summary>
    public static string Compare_MergeModifiedRestored => Get("Compare_MergeModifiedRestored");

    /// <summary>
    /// Shown once an item has been edited.
    /// </summary>
    public static string Compare_MergeEdited => Get("Compare_MergeEdited");

    /// <summary>
    /// Shown once an item has been partly merged.
    /// </summary>
    public static string Compare_MergePartlyMerged => Get("Compare_MergePartlyMerged");

    /// <summary>
    /// Shown once the new version has been taken.
    /// </summary>
    public static string Compare_MergeTookNew => Get("Compare_MergeTookNew");

    /// <summary>
    /// Shown when a merge changes nothing.
    /// </summary>
    public static string Compare_MergeNothingToChange => Get("Compare_MergeNothingToChange");

    /// <summary>
    /// Shown when a merge replaced an edit.
    /// </summary>
    public static string Compare_MergeReplacedEdit => Get("Compare_MergeReplacedEdit");

    /// <summary>
    /// Shown when the merged file cannot be edited.
    /// </summary>
    public static string Compare_MergeNotEditable => Get("Compare_MergeNotEditable");

    /// <summary>
    /// Shown when a refresh kept the merge.
    /// </summary>
    public static string Compare_RefreshKeptTheMerge => Get("Compare_RefreshKeptTheMerge");

    /// <summary>
    /// Shown when changed options need a refresh.
    /// </summary>
    public static string Compare_OptionsNeedRefresh => Get("Compare_OptionsNeedRefresh");

    /// <summary>
    /// Shown when saving is asked before a comparison.
    /// </summary>
    public static string Compare_MergeSaveNeedsCompare => Get("Compare_MergeSaveNeedsCompare");

    /// <summary>
    /// Shown when there is nowhere to save to.
    /// </summary>
    public static string Compare_MergeSaveNoTarget => Get("Compare_MergeSaveNoTarget");

    /// <summary>
    /// Shown once the merged file has been saved.
    /// </summary>
    public static string Compare_MergeSaved => Get("Compare_MergeSaved");

    /// <summary>
    /// Shown once the merged file has been saved with warnings.
    /// </summary>
    public static string Compare_MergeSavedWithWarnings => Get("Compare_MergeSavedWithWarnings");

    /// <summary>
    /// Shown when the merged file could not be saved.
    /// </summary>
    public static string Compare_MergeSaveFailed => Get("Compare_MergeSaveFailed");

    /// <summary>
    /// The save dialogue's title for the merged file.
    /// </summary>
    public static string Compare_MergeSaveTitle => Get("Compare_MergeSaveTitle");

    #endregion

    #region Information windows

    /// <summary>
    /// The button that closes an information window.
    /// </summary>
    public static string Info_Close => Get("Info_Close");

    /// <summary>
    /// The product's name as the About page's wordmark shows it.
    /// </summary>
    public static string Info_Wordmark => Get("Info_Wordmark");

    /// <summary>
    /// The words before the licence link on the About page.
    /// </summary>
    public static string Info_LicencePrefix => Get("Info_LicencePrefix");

    /// <summary>
    /// The shortcuts window's title.
    /// </summary>
    public static string Info_ShortcutsTitle => Get("Info_ShortcutsTitle");

    /// <summary>
    /// The legend window's title.
    /// </summary>
    public static string Info_LegendTitle => Get("Info_LegendTitle");

    /// <summary>
    /// The About window's title.
    /// </summary>
    public static string Info_AboutTitle => Get("Info_AboutTitle");

    /// <summary>
    /// The About window's text.
    /// </summary>
    public static string Info_AboutBody => Get("Info_AboutBody");

    /// <summary>
    /// A term in the About window.
    /// </summary>
    public static string Info_VersionTerm => Get("Info_VersionTerm");

    /// <summary>
    /// <see cref="Info_VersionTerm"/>.
    /// </summary>
    public static string Info_BuildTerm => Get("Info_BuildTerm");

    /// <summary>
    /// <see cref="Info_VersionTerm"/>.
    /// </summary>
    public static string Info_RuntimeTerm => Get("Info_RuntimeTerm");

    /// <summary>
    /// How the runtime is written in the About window.
    /// </summary>
    public static string Info_RuntimeFormat => Get("Info_RuntimeFormat");

    /// <summary>
    /// <see cref="Info_VersionTerm"/>.
    /// </summary>
    public static string Info_PublisherTerm => Get("Info_PublisherTerm");

    /// <summary>
    /// <see cref="Info_VersionTerm"/>.
    /// </summary>
    public static string Info_CopyrightTerm => Get("Info_CopyrightTerm");

    /// <summary>
    /// The trademark notice in the About window.
    /// </summary>
    public static string Info_TrademarkNotice => Get("Info_TrademarkNotice");

    /// <summary>
    /// A line of the legend.
    /// </summary>
    public static string Legend_New => Get("Legend_New");

    /// <summary>
    /// <see cref="Legend_New"/>.
    /// </summary>
    public static string Legend_NewRemoved => Get("Legend_NewRemoved");

    /// <summary>
    /// <see cref="Legend_New"/>.
    /// </summary>
    public static string Legend_Modified => Get("Legend_Modified");

    /// <summary>
    /// <see cref="Legend_New"/>.
    /// </summary>
    public static string Legend_ModifiedRestored => Get("Legend_ModifiedRestored");

    /// <summary>
    /// <see cref="Legend_New"/>.
    /// </summary>
    public static string Legend_Deleted => Get("Legend_Deleted");

    /// <summary>
    /// <see cref="Legend_New"/>.
    /// </summary>
    public static string Legend_DeletedRestored => Get("Legend_DeletedRestored");

    /// <summary>
    /// <see cref="Legend_New"/>.
    /// </summary>
    public static string Legend_Edited => Get("Legend_Edited");

    /// <summary>
    /// <see cref="Legend_New"/>.
    /// </summary>
    public static string Legend_RenamedUnchanged => Get("Legend_RenamedUnchanged");

    /// <summary>
    /// <see cref="Legend_New"/>.
    /// </summary>
    public static string Legend_RenamedModified => Get("Legend_RenamedModified");

    #endregion

    #region Positions and accessibility

    /// <summary>
    /// Which change of how many is current.
    /// </summary>
    public static string Compare_ChangeOf => Get("Compare_ChangeOf");

    /// <summary>
    /// Which changed item of how many is current.
    /// </summary>
    public static string Compare_ChangedItemOf => Get("Compare_ChangedItemOf");

    /// <summary>
    /// The line standing in for folded lines.
    /// </summary>
    public static string Compare_FoldedLines => Get("Compare_FoldedLines");

    /// <summary>
    /// How a row is named to accessibility tools.
    /// </summary>
    public static string Compare_AutomationRow => Get("Compare_AutomationRow");

    /// <summary>
    /// <see cref="Compare_AutomationRow"/>.
    /// </summary>
    public static string Compare_AutomationLine => Get("Compare_AutomationLine");

    /// <summary>
    /// <see cref="Compare_AutomationRow"/>.
    /// </summary>
    public static string Compare_AutomationNoLine => Get("Compare_AutomationNoLine");

    /// <summary>
    /// <see cref="Compare_AutomationRow"/>.
    /// </summary>
    public static string Compare_AutomationFold => Get("Compare_AutomationFold");

    /// <summary>
    /// <see cref="Compare_AutomationRow"/>.
    /// </summary>
    public static string Compare_AutomationEmpty => Get("Compare_AutomationEmpty");

    /// <summary>
    /// <see cref="Compare_AutomationRow"/>.
    /// </summary>
    public static string Compare_AutomationUnchanged => Get("Compare_AutomationUnchanged");

    /// <summary>
    /// <see cref="Compare_AutomationRow"/>.
    /// </summary>
    public static string Compare_AutomationAdded => Get("Compare_AutomationAdded");

    /// <summary>
    /// <see cref="Compare_AutomationRow"/>.
    /// </summary>
    public static string Compare_AutomationDeleted => Get("Compare_AutomationDeleted");

    /// <summary>
    /// <see cref="Compare_AutomationRow"/>.
    /// </summary>
    public static string Compare_AutomationModified => Get("Compare_AutomationModified");

    /// <summary>
    /// <see cref="Compare_AutomationRow"/>.
    /// </summary>
    public static string Compare_AutomationConflict => Get("Compare_AutomationConflict");

    #endregion

    #region Choosing a library and an object

    /// <summary>
    /// The open dialogue's title for a library.
    /// </summary>
    public static string Library_OpenTitle => Get("Library_OpenTitle");

    /// <summary>
    /// The open dialogue's filter for a library.
    /// </summary>
    public static string Library_Filter => Get("Library_Filter");

    /// <summary>
    /// The object chooser's title.
    /// </summary>
    public static string SelectObject_Title => Get("SelectObject_Title");

    /// <summary>
    /// The label over the library.
    /// </summary>
    public static string SelectObject_LibraryLabel => Get("SelectObject_LibraryLabel");

    /// <summary>
    /// The button that picks a library.
    /// </summary>
    public static string SelectObject_BrowseButton => Get("SelectObject_BrowseButton");

    /// <summary>
    /// The label over the filter.
    /// </summary>
    public static string SelectObject_FilterLabel => Get("SelectObject_FilterLabel");

    /// <summary>
    /// A column of the object list.
    /// </summary>
    public static string SelectObject_ColumnName => Get("SelectObject_ColumnName");

    /// <summary>
    /// <see cref="SelectObject_ColumnName"/>.
    /// </summary>
    public static string SelectObject_ColumnKind => Get("SelectObject_ColumnKind");

    /// <summary>
    /// <see cref="SelectObject_ColumnName"/>.
    /// </summary>
    public static string SelectObject_ColumnType => Get("SelectObject_ColumnType");

    /// <summary>
    /// <see cref="SelectObject_ColumnName"/>.
    /// </summary>
    public static string SelectObject_ColumnSize => Get("SelectObject_ColumnSize");

    /// <summary>
    /// <see cref="SelectObject_ColumnName"/>.
    /// </summary>
    public static string SelectObject_ColumnComment => Get("SelectObject_ColumnComment");

    /// <summary>
    /// The hint about compiled objects.
    /// </summary>
    public static string SelectObject_CompiledHint => Get("SelectObject_CompiledHint");

    /// <summary>
    /// The button that chooses the object.
    /// </summary>
    public static string SelectObject_Choose => Get("SelectObject_Choose");

    /// <summary>
    /// The button that closes without choosing.
    /// </summary>
    public static string SelectObject_Cancel => Get("SelectObject_Cancel");

    /// <summary>
    /// Shown while the library is read.
    /// </summary>
    public static string SelectObject_Reading => Get("SelectObject_Reading");

    /// <summary>
    /// Shown when no library is named.
    /// </summary>
    public static string SelectObject_NoLibrary => Get("SelectObject_NoLibrary");

    /// <summary>
    /// Shown when the library cannot be read.
    /// </summary>
    public static string SelectObject_CannotRead => Get("SelectObject_CannotRead");

    /// <summary>
    /// Shown when the library holds no objects.
    /// </summary>
    public static string SelectObject_Empty => Get("SelectObject_Empty");

    /// <summary>
    /// Shown when no object matches the filter.
    /// </summary>
    public static string SelectObject_NoMatch => Get("SelectObject_NoMatch");

    /// <summary>
    /// Shown when the object cannot be compared.
    /// </summary>
    public static string SelectObject_NotComparable => Get("SelectObject_NotComparable");

    /// <summary>
    /// The counts of objects shown.
    /// </summary>
    public static string SelectObject_Counts => Get("SelectObject_Counts");

    /// <summary>
    /// The three-way comparison's button that picks an object.
    /// </summary>
    public static string ThreeWay_BrowseObjectButton => Get("ThreeWay_BrowseObjectButton");

    /// <summary>
    /// The tip on the new comparison's button that picks an object.
    /// </summary>
    public static string NewComparison_BrowseObjectTip => Get("NewComparison_BrowseObjectTip");

    #endregion

    #region The file selection

    /// <summary>
    /// The command that opens the file selection.
    /// </summary>
    public static string Command_FileSelection => Get("Command_FileSelection");

    /// <summary>
    /// The file selection's title.
    /// </summary>
    public static string Selection_Title => Get("Selection_Title");

    /// <summary>
    /// The file selection's title while it has unsaved changes.
    /// </summary>
    public static string Selection_TitleDirty => Get("Selection_TitleDirty");

    /// <summary>
    /// The old side's heading.
    /// </summary>
    public static string Selection_Old => Get("Selection_Old");

    /// <summary>
    /// The new side's heading.
    /// </summary>
    public static string Selection_New => Get("Selection_New");

    /// <summary>
    /// The counts of files selected.
    /// </summary>
    public static string Selection_Counts => Get("Selection_Counts");

    /// <summary>
    /// The hint shown while nothing is selected.
    /// </summary>
    public static string Selection_Hint => Get("Selection_Hint");

    /// <summary>
    /// The item that removes files.
    /// </summary>
    public static string Selection_Remove => Get("Selection_Remove");

    /// <summary>
    /// The item that moves a file up.
    /// </summary>
    public static string Selection_MoveUp => Get("Selection_MoveUp");

    /// <summary>
    /// The item that moves a file down.
    /// </summary>
    public static string Selection_MoveDown => Get("Selection_MoveDown");

    /// <summary>
    /// The item that exchanges the two sides.
    /// </summary>
    public static string Selection_Swap => Get("Selection_Swap");

    /// <summary>
    /// The item that returns to the start page.
    /// </summary>
    public static string Selection_Return => Get("Selection_Return");

    /// <summary>
    /// The dialogue's title for adding files.
    /// </summary>
    public static string Selection_AddFilesTitle => Get("Selection_AddFilesTitle");

    /// <summary>
    /// The dialogue's title for adding a folder.
    /// </summary>
    public static string Selection_AddFolderTitle => Get("Selection_AddFolderTitle");

    /// <summary>
    /// The filter for adding files.
    /// </summary>
    public static string Selection_AddFilter => Get("Selection_AddFilter");

    /// <summary>
    /// The filter for saving a selection.
    /// </summary>
    public static string Selection_SaveFilter => Get("Selection_SaveFilter");

    /// <summary>
    /// The item that goes back to the current comparison.
    /// </summary>
    public static string Selection_BackToCurrent => Get("Selection_BackToCurrent");

    /// <summary>
    /// The heading over the notes about the selection.
    /// </summary>
    public static string Summary_Notes => Get("Summary_Notes");

    /// <summary>
    /// A note about an entry that names more than one file.
    /// </summary>
    public static string Summary_NoteAmbiguous => Get("Summary_NoteAmbiguous");

    /// <summary>
    /// A note about a missing entry.
    /// </summary>
    public static string Summary_NoteMissing => Get("Summary_NoteMissing");

    /// <summary>
    /// A note about an unreadable entry.
    /// </summary>
    public static string Summary_NoteUnreadable => Get("Summary_NoteUnreadable");

    /// <summary>
    /// A note about an entry that is not a library.
    /// </summary>
    public static string Summary_NoteNotALibrary => Get("Summary_NoteNotALibrary");

    /// <summary>
    /// A note about an entry not in its expected format.
    /// </summary>
    public static string Summary_NoteNotItsFormat => Get("Summary_NoteNotItsFormat");

    /// <summary>
    /// A note about a compiled file beside its source.
    /// </summary>
    public static string Summary_NoteCompiledBesideSource => Get("Summary_NoteCompiledBesideSource");

    /// <summary>
    /// A note about a compiled file set aside.
    /// </summary>
    public static string Summary_NoteCompiledSetAside => Get("Summary_NoteCompiledSetAside");

    /// <summary>
    /// A note about a source control copy.
    /// </summary>
    public static string Summary_NoteSourceControlCopy => Get("Summary_NoteSourceControlCopy");

    /// <summary>
    /// The item that hides the notes.
    /// </summary>
    public static string Summary_NotesHide => Get("Summary_NotesHide");

    /// <summary>
    /// The progress line while files are read.
    /// </summary>
    public static string Summary_ProgressReading => Get("Summary_ProgressReading");

    /// <summary>
    /// The progress line while files are compared.
    /// </summary>
    public static string Summary_ProgressComparing => Get("Summary_ProgressComparing");

    /// <summary>
    /// Shown when the comparison was cancelled.
    /// </summary>
    public static string Summary_CompareCancelled => Get("Summary_CompareCancelled");

    /// <summary>
    /// The window's progress line.
    /// </summary>
    public static string Shell_Progress => Get("Shell_Progress");

    /// <summary>
    /// The button that cancels the running work.
    /// </summary>
    public static string Shell_CancelWork => Get("Shell_CancelWork");

    /// <summary>
    /// The item that shows the notes.
    /// </summary>
    public static string Summary_NotesShow => Get("Summary_NotesShow");

    /// <summary>
    /// A group heading of the notes.
    /// </summary>
    public static string Summary_GroupAmbiguous => Get("Summary_GroupAmbiguous");

    /// <summary>
    /// <see cref="Summary_GroupAmbiguous"/>.
    /// </summary>
    public static string Summary_GroupMissing => Get("Summary_GroupMissing");

    /// <summary>
    /// <see cref="Summary_GroupAmbiguous"/>.
    /// </summary>
    public static string Summary_GroupUnreadable => Get("Summary_GroupUnreadable");

    /// <summary>
    /// <see cref="Summary_GroupAmbiguous"/>.
    /// </summary>
    public static string Summary_GroupNotALibrary => Get("Summary_GroupNotALibrary");

    /// <summary>
    /// <see cref="Summary_GroupAmbiguous"/>.
    /// </summary>
    public static string Summary_GroupNotItsFormat => Get("Summary_GroupNotItsFormat");

    /// <summary>
    /// <see cref="Summary_GroupAmbiguous"/>.
    /// </summary>
    public static string Summary_GroupCompiledBesideSource => Get("Summary_GroupCompiledBesideSource");

    /// <summary>
    /// <see cref="Summary_GroupAmbiguous"/>.
    /// </summary>
    public static string Summary_GroupCompiledSetAside => Get("Summary_GroupCompiledSetAside");

    /// <summary>
    /// <see cref="Summary_GroupAmbiguous"/>.
    /// </summary>
    public static string Summary_GroupSourceControlCopy => Get("Summary_GroupSourceControlCopy");

    /// <summary>
    /// Asks before an unsaved selection is discarded.
    /// </summary>
    public static string Selection_ConfirmDiscard => Get("Selection_ConfirmDiscard");

    #endregion

    #region The library view

    /// <summary>
    /// A column of the library's object list.
    /// </summary>
    public static string Library_ColumnName => Get("Library_ColumnName");

    /// <summary>
    /// <see cref="Library_ColumnName"/>.
    /// </summary>
    public static string Library_ColumnType => Get("Library_ColumnType");

    /// <summary>
    /// <see cref="Library_ColumnName"/>.
    /// </summary>
    public static string Library_ColumnSize => Get("Library_ColumnSize");

    /// <summary>
    /// <see cref="Library_ColumnName"/>.
    /// </summary>
    public static string Library_ColumnModified => Get("Library_ColumnModified");

    /// <summary>
    /// <see cref="Library_ColumnName"/>.
    /// </summary>
    public static string Library_ColumnComment => Get("Library_ColumnComment");

    /// <summary>
    /// Shown while a library opens.
    /// </summary>
    public static string Library_Opening => Get("Library_Opening");

    /// <summary>
    /// Shown when a library could not be opened.
    /// </summary>
    public static string Library_OpenFailed => Get("Library_OpenFailed");

    /// <summary>
    /// The library's summary line.
    /// </summary>
    public static string Library_Summary => Get("Library_Summary");

    /// <summary>
    /// How many objects are shown out of how many.
    /// </summary>
    public static string Library_Showing => Get("Library_Showing");

    /// <summary>
    /// Shown when validation found nothing.
    /// </summary>
    public static string Library_NoFindings => Get("Library_NoFindings");

    /// <summary>
    /// The counts of validation findings.
    /// </summary>
    public static string Library_FindingCounts => Get("Library_FindingCounts");

    /// <summary>
    /// Shown when validation failed.
    /// </summary>
    public static string Library_ValidationFailed => Get("Library_ValidationFailed");

    #endregion

    /// <summary>
    /// The revision comparison's two columns.
    /// </summary>
    public static string Compare_OldPane => Get("Compare_OldPane");

    /// <summary>
    /// <see cref="Compare_OldPane"/>.
    /// </summary>
    public static string Compare_NewPane => Get("Compare_NewPane");

    /// <summary>
    /// The file name above the comparison's older words.
    /// </summary>
    public static string Compare_OldLabel => Get("Compare_OldLabel");

    /// <summary>
    /// <see cref="Compare_OldLabel"/>.
    /// </summary>
    public static string Compare_NewLabel => Get("Compare_NewLabel");

    /// <summary>
    /// A header stamp above the comparison's versions.
    /// </summary>
    public static string Compare_OldSignature => Get("Compare_OldSignature");

    /// <summary>
    /// <see cref="Compare_OldSignature"/>.
    /// </summary>
    public static string Compare_NewSignature => Get("Compare_NewSignature");

    /// <summary>
    /// Shown in a version's signature slot when the row has no text on that side, so a
    /// new, deleted or unmatched row reads unambiguous rather than blank.
    /// </summary>
    public static string Compare_SignatureAbsent => Get("Compare_SignatureAbsent");

    /// <summary>
    /// Shown over the comparison paper while the comparison is still running.
    /// </summary>
    public static string Compare_Comparing => Get("Compare_Comparing");

    /// <summary>
    /// Shown over the comparison paper when neither side of the row has any text.
    /// </summary>
    public static string Compare_Identical => Get("Compare_Identical");

    /// <summary>
    /// Carries the count of added, deleted, and edited lines the comparison paper shows
    /// over its two blank words panes when neither side of the row has any text to compare.
    /// </summary>
    public static string Compare_Counts => Get("Compare_Counts");

    /// <summary>
    /// Shown in place of the comparison when the comparison failed.
    /// </summary>
    public static string Compare_CompareFailed => Get("Compare_CompareFailed");

    /// <summary>
    /// Shown in the status line when the comparison paper is indented but there is
    /// nothing selected to put there.
    /// </summary>
    public static string Compare_CopyNothing => Get("Compare_CopyNothing");

    /// <summary>
    /// Shown in the status line once the comparison paper's selection is on the
    /// clipboard.
    /// </summary>
    public static string Compare_Copied => Get("Compare_Copied");

    /// <summary>
    /// Shown when the comparison paper's copy could not reach the clipboard.
    /// </summary>
    public static string Compare_ClipboardBusy => Get("Compare_ClipboardBusy");

    #endregion

    #region Options

    /// <summary>
    /// The button that opens the Windows colour chooser behind a swatch.
    /// </summary>
    public static string Colour_ChooseButton => Get("Colour_ChooseButton");

    #endregion

    #region Start a new comparison

    /// <summary>
    /// The dialogue that begins a new comparison.
    /// </summary>
    public static string NewComparison_Title => Get("NewComparison_Title");

    /// <summary>
    /// A comparison of two versions.
    /// </summary>
    public static string NewComparison_TwoWay => Get("NewComparison_TwoWay");

    /// <summary>
    /// A comparison of three versions, with the old and new sides reconciled against a common
    /// ancestor.
    /// </summary>
    public static string NewComparison_ThreeWay => Get("NewComparison_ThreeWay");

    /// <summary>
    /// The older of the two versions a two-way comparison reviews.
    /// </summary>
    public static string NewComparison_Old => Get("NewComparison_Old");

    /// <summary>
    /// The newer of the two versions a two-way comparison reviews.
    /// </summary>
    public static string NewComparison_New => Get("NewComparison_New");

    /// <summary>
    /// The first of the three sides of a three-way comparison.
    /// </summary>
    public static string NewComparison_File1 => Get("NewComparison_File1");

    /// <summary>
    /// The second of the three sides of a three-way comparison.
    /// </summary>
    public static string NewComparison_File2 => Get("NewComparison_File2");

    /// <summary>
    /// The common ancestor a three-way comparison reconciles both sides against.
    /// </summary>
    public static string NewComparison_Base => Get("NewComparison_Base");

    /// <summary>
    /// Opens the system file dialogue to pick a library by hand.
    /// </summary>
    public static string NewComparison_Browse => Get("NewComparison_Browse");

    /// <summary>
    /// Swaps the two libraries' places.
    /// </summary>
    public static string NewComparison_Swap => Get("NewComparison_Swap");

    /// <summary>
    /// Swaps the first library with the common base.
    /// </summary>
    public static string NewComparison_SwapFirstWithBase => Get("NewComparison_SwapFirstWithBase");

    /// <summary>
    /// Swaps the common base with the second library.
    /// </summary>
    public static string NewComparison_SwapBaseWithSecond => Get("NewComparison_SwapBaseWithSecond");

    /// <summary>
    /// A list to choose a library from, last opened first.
    /// </summary>
    public static string NewComparison_Recent => Get("NewComparison_Recent");

    /// <summary>
    /// The button that begins the comparison.
    /// </summary>
    public static string NewComparison_Compare => Get("NewComparison_Compare");

    /// <summary>
    /// The button that closes the dialogue without beginning one, which leaves the
    /// comparison already showing untouched.
    /// </summary>
    public static string NewComparison_Cancel => Get("NewComparison_Cancel");

    /// <summary>
    /// The prompt putting the <c>-old</c> library on the clipboard.
    /// </summary>
    public static string NewComparison_ChooseOld => Get("NewComparison_ChooseOld");

    /// <summary>
    /// <see cref="NewComparison_ChooseOld"/>.
    /// </summary>
    public static string NewComparison_ChooseNew => Get("NewComparison_ChooseNew");

    /// <summary>
    /// <see cref="NewComparison_ChooseOld"/>.
    /// </summary>
    public static string NewComparison_ChooseBase => Get("NewComparison_ChooseBase");

    /// <summary>
    /// The filter on the library picker, which offers the library and source-export formats
    /// rather than some other kind of file, so a library is not chased for among files it is
    /// not.
    /// </summary>
    public static string NewComparison_LibraryFilter => Get("NewComparison_LibraryFilter");

    /// <summary>
    /// <see cref="NewComparison_LibraryFilter"/>.
    /// </summary>
    public static string NewComparison_AnyFilter => Get("NewComparison_AnyFilter");

    /// <summary>
    /// Shown when the <c>-new</c> box names nothing at all, because a blank one reads as an
    /// oversight to put right rather than a differently worded failure below it.
    /// </summary>
    public static string NewComparison_NoFile => Get("NewComparison_NoFile");

    /// <summary>
    /// Shown when the <c>-new</c> named file cannot be opened as a library at all.
    /// </summary>
    public static string NewComparison_NotALibrary => Get("NewComparison_NotALibrary");

    /// <summary>
    /// <see cref="NewComparison_Title"/>, when the two named files are not the same kind.
    /// </summary>
    public static string NewComparison_MixedTypes => Get("NewComparison_MixedTypes");

    /// <summary>
    /// <see cref="NewComparison_Title"/>, when a source set is compared against a library it was
    /// not produced from, or from what appears to be none at all.
    /// </summary>
    public static string NewComparison_MixedOrigins => Get("NewComparison_MixedOrigins");

    /// <summary>
    /// The title above the filtered, ticked-down list of the library's objects.
    /// </summary>
    public static string NewComparison_SelectObject => Get("NewComparison_SelectObject");

    #endregion

    #region Zooming the comparison display

    /// <summary>
    /// The comparison display zooms by configurable Ctrl+= keys.
    /// </summary>
    public static string Shortcut_ZoomIn => Get("Shortcut_ZoomIn");

    /// <summary>
    /// The comparison display zooms by configurable Ctrl+- keys.
    /// </summary>
    public static string Shortcut_ZoomOut => Get("Shortcut_ZoomOut");

    /// <summary>
    /// The comparison display zooms by configurable Ctrl+0 keys.
    /// </summary>
    public static string Shortcut_ZoomReset => Get("Shortcut_ZoomReset");

    #endregion

    #region Declaring a rename

    /// <summary>
    /// The tip on the summary's button that declares its two selected rows to be one
    /// object before and after a rename. The summary carries no indication that
    /// selecting a row populates the button's two box, so the tip has to say so.
    /// </summary>
    public static string Summary_PairRenameTip => Get("Summary_PairRenameTip");

    /// <summary>
    /// The tip on the summary's button that takes its rename off its tab again, shown
    /// when every pending rename has been declared.
    /// </summary>
    public static string Summary_RemoveRenamePairingTip => Get("Summary_RemoveRenamePairingTip");

    #endregion

    #region Using the viewer from source control

    /// <summary>
    /// Commands cannot be nested under one heading, so the two source-control setup commands are
    /// top-level entries named by what each one is for.
    /// </summary>
    public static string Command_SetUpTortoiseGit => Get("Command_SetUpTortoiseGit");

    /// <summary>
    /// <see cref="Command_SetUpTortoiseGit"/>.
    /// </summary>
    public static string Command_SetUpTortoiseSvn => Get("Command_SetUpTortoiseSvn");

    /// <summary>
    /// The source control setup window's title.
    /// </summary>
    public static string SourceControl_Title => Get("SourceControl_Title");

    /// <summary>
    /// Opens the source control setup window explaining itself.
    /// </summary>
    public static string SourceControl_Intro => Get("SourceControl_Intro");

    /// <summary>
    /// The window's note when the tool it finds in use is one this window configures.
    /// </summary>
    public static string SourceControl_Found => Get("SourceControl_Found");

    /// <summary>
    /// The window's note when the tool it finds in use is one this version's setup does not
    /// reach, so the window adds the viewer only as another tool to choose rather than as the
    /// one tool that carries out the diffs and merges.
    /// </summary>
    public static string SourceControl_FoundSettingsOnly => Get("SourceControl_FoundSettingsOnly");

    /// <summary>
    /// The window's note when no tool can be found at all.
    /// </summary>
    public static string SourceControl_NotFound => Get("SourceControl_NotFound");

    /// <summary>
    /// Columns of the table of the tool's commands.
    /// </summary>
    public static string SourceControl_ColumnApply => Get("SourceControl_ColumnApply");

    /// <summary>
    /// <see cref="SourceControl_ColumnApply"/>.
    /// </summary>
    public static string SourceControl_ColumnKind => Get("SourceControl_ColumnKind");

    /// <summary>
    /// <see cref="SourceControl_ColumnApply"/>.
    /// </summary>
    public static string SourceControl_ColumnExtension => Get("SourceControl_ColumnExtension");

    /// <summary>
    /// <see cref="SourceControl_ColumnApply"/>.
    /// </summary>
    public static string SourceControl_ColumnState => Get("SourceControl_ColumnState");

    /// <summary>
    /// <see cref="SourceControl_ColumnApply"/>.
    /// </summary>
    public static string SourceControl_ColumnCommand => Get("SourceControl_ColumnCommand");

    /// <summary>
    /// <see cref="SourceControl_ColumnApply"/>.
    /// </summary>
    public static string SourceControl_KindDiff => Get("SourceControl_KindDiff");

    /// <summary>
    /// <see cref="SourceControl_ColumnApply"/>.
    /// </summary>
    public static string SourceControl_KindMerge => Get("SourceControl_KindMerge");

    /// <summary>
    /// <see cref="SourceControl_ColumnApply"/>.
    /// </summary>
    public static string SourceControl_StateUnset => Get("SourceControl_StateUnset");

    /// <summary>
    /// <see cref="SourceControl_ColumnApply"/>.
    /// </summary>
    public static string SourceControl_StateCurrent => Get("SourceControl_StateCurrent");

    /// <summary>
    /// <see cref="SourceControl_ColumnApply"/>.
    /// </summary>
    public static string SourceControl_StateStale => Get("SourceControl_StateStale");

    /// <summary>
    /// <see cref="SourceControl_ColumnApply"/>.
    /// </summary>
    public static string SourceControl_StateOther => Get("SourceControl_StateOther");

    /// <summary>
    /// Puts the selected commands into the tool.
    /// </summary>
    public static string SourceControl_Apply => Get("SourceControl_Apply");

    /// <summary>
    /// Takes the selected commands back out.
    /// </summary>
    public static string SourceControl_Remove => Get("SourceControl_Remove");

    /// <summary>
    /// Closes the window. In Windows this has to have its own caption: Cancel reads as leaving,
    /// which is what closing does here, rather than as undoing anything.
    /// </summary>
    public static string SourceControl_Close => Get("SourceControl_Close");

    /// <summary>
    /// Opens the page below it in the viewer's own help, where the table is explained.
    /// </summary>
    public static string SourceControl_Help => Get("SourceControl_Help");

    /// <summary>
    /// The window's note once the selected commands are in the tool.
    /// </summary>
    public static string SourceControl_Applied => Get("SourceControl_Applied");

    /// <summary>
    /// The window's note once the selected commands are out of it.
    /// </summary>
    public static string SourceControl_Removed => Get("SourceControl_Removed");

    /// <summary>
    /// The window's note when neither button has anything to act on.
    /// </summary>
    public static string SourceControl_NothingSelected => Get("SourceControl_NothingSelected");

    /// <summary>
    /// The window's note when the tool's file cannot be read or written.
    /// </summary>
    public static string SourceControl_Failed => Get("SourceControl_Failed");

    /// <summary>
    /// Points at Tools, Record use in the main window once commands are in the tool, for the
    /// extensions the commands cannot put in by themselves.
    /// </summary>
    public static string SourceControl_RecordNote => Get("SourceControl_RecordNote");

    #endregion

    #region Toolbar buttons

    /// <summary>
    /// The toolbar button that compares the two current selections again from the start,
    /// which this viewer never does on its own.
    /// </summary>
    public static string Toolbar_Refresh => Get("Toolbar_Refresh");

    /// <summary>
    /// The toolbar button that puts the comparison on the clipboard as a unified diff.
    /// </summary>
    public static string Toolbar_CopyDiff => Get("Toolbar_CopyDiff");

    /// <summary>
    /// The toolbar button that resolves the current change with the first version,
    /// mine, of the file.
    /// </summary>
    public static string Toolbar_TakeOld => Get("Toolbar_TakeOld");

    /// <summary>
    /// The toolbar button that resolves the current change with the second version,
    /// theirs, of the file.
    /// </summary>
    public static string Toolbar_TakeNew => Get("Toolbar_TakeNew");

    /// <summary>
    /// The toolbar button that jumps to the first change of the pane that shows it, or, with
    /// nothing merged, of both panes in turn.
    /// </summary>
    public static string Toolbar_First => Get("Toolbar_First");

    /// <summary>
    /// The toolbar button that jumps to the change before the one selected. The Windows toolbar
    /// puts First in its own cluster ahead of this, Previous and Next together, Last after them.
    /// </summary>
    public static string Toolbar_Previous => Get("Toolbar_Previous");

    /// <summary>
    /// The toolbar button that jumps to the change after the one selected.
    /// </summary>
    public static string Toolbar_Next => Get("Toolbar_Next");

    /// <summary>
    /// The toolbar button that jumps to the last change of the pane that shows it, or, with
    /// nothing merged, of both panes in turn.
    /// </summary>
    public static string Toolbar_Last => Get("Toolbar_Last");

    /// <summary>
    /// The toolbar button that checks a library file's own structure.
    /// </summary>
    public static string Toolbar_Validate => Get("Toolbar_Validate");

    /// <summary>
    /// The toolbar button that writes the library's objects out as .sr source files,
    /// one folder per version compared.
    /// </summary>
    public static string Toolbar_Export => Get("Toolbar_Export");

    /// <summary>
    /// A line of the Windows comparison guide naming the guide's own button, once the
    /// old and new selections are of the same kind of library file and ready to go.
    /// </summary>
    public static string Toolbar_Compare => Get("Toolbar_Compare");

    /// <summary>
    /// The toolbar button that puts a group of files into the old selection. Windows has no
    /// "old (mine)" and "new (theirs)" phrasing, those being this viewer's own: Old and New
    /// name the two sides of the comparison.
    /// </summary>
    /// <remarks>
    /// The viewer compares among its three roles: <c>old</c> and <c>new</c> always, plus a third,
    /// <c>base</c>, the file every change is measured against, which turns the comparison
    /// three-way and is the starting point the displayed file is built from. Windows derives each
    /// role from the number and order of the paths on the command line, so the toolbar's "+ old"
    /// still replaces the whole old selection (a three-tuple contributes two, a pair one, a
    /// single file one or none).
    /// </remarks>
    public static string Toolbar_OldFiles => Get("Toolbar_OldFiles");

    /// <summary>
    /// The toolbar button that puts a folder's files into the old selection.
    /// </summary>
    public static string Toolbar_OldFolder => Get("Toolbar_OldFolder");

    /// <summary>
    /// As <see cref="Toolbar_OldFiles"/>, for the new selection.
    /// </summary>
    public static string Toolbar_NewFiles => Get("Toolbar_NewFiles");

    /// <summary>
    /// As <see cref="Toolbar_OldFolder"/>, for the new selection.
    /// </summary>
    public static string Toolbar_NewFolder => Get("Toolbar_NewFolder");

    /// <summary>
    /// The toolbar button that takes the files under the cursor back out of the
    /// selections, rather than clearing a selection all at once.
    /// </summary>
    public static string Toolbar_Remove => Get("Toolbar_Remove");

    /// <summary>
    /// The toolbar button that moves the file under the cursor up one row in its own selection,
    /// reordering it without taking it back out.
    /// </summary>
    public static string Toolbar_MoveUp => Get("Toolbar_MoveUp");

    /// <summary>
    /// The toolbar button that moves the file under the cursor down one row in its own selection.
    /// </summary>
    public static string Toolbar_MoveDown => Get("Toolbar_MoveDown");

    /// <summary>
    /// The toolbar button that exchanges the two selections' files, rather than one row.
    /// </summary>
    public static string Toolbar_Swap => Get("Toolbar_Swap");

    #endregion

    #region Choosing what to do about each change

    /// <summary>
    /// The toolbar button, and the menu item, that merges the two selections'
    /// automatically mergeable changes into one file.
    /// </summary>
    public static string Toolbar_AutoMerge => Get("Toolbar_AutoMerge");

    /// <summary>
    /// The toolbar button that resolves every change by taking the first selection's version.
    /// </summary>
    public static string Toolbar_TakeLeft => Get("Toolbar_TakeLeft");

    /// <summary>
    /// The toolbar button that resolves every change by taking the ancestor's version.
    /// </summary>
    public static string Toolbar_KeepBase => Get("Toolbar_KeepBase");

    /// <summary>
    /// The toolbar button that resolves every change by taking the second selection's version.
    /// </summary>
    public static string Toolbar_TakeRight => Get("Toolbar_TakeRight");

    /// <summary>
    /// The toolbar button that puts the two lines it asks for on the comparison paper.
    /// </summary>
    /// <remarks>
    /// Naming a column here ("first pane's…") says nothing about which selection that
    /// pane shows, and a pane names its selection differently again: the panel names
    /// <see cref="Toolbar_TakeLeft"/>'s own words. The selection line above each pane is
    /// the one place that mapping is settled, so the prompt lines up the two words that
    /// are the same there.
    /// <para>
    /// Paste and Paste-and-compare are two commands rather than one with a checkbox: the
    /// one thing only this viewer can do is a comparison with nothing from disk or version
    /// control in it at all, and a control option would never say that as plainly as the
    /// item that does it does.
    /// </para>
    /// </remarks>
    public static string Toolbar_PasteOld => Get("Toolbar_PasteOld");

    /// <summary>
    /// <see cref="Toolbar_PasteOld"/>.
    /// </summary>
    public static string Toolbar_PasteNew => Get("Toolbar_PasteNew");

    /// <summary>
    /// The toolbar button that saves the file from its own tab.
    /// </summary>
    public static string Toolbar_SaveAs => Get("Toolbar_SaveAs");

    /// <summary>
    /// The toolbar button that sends the report to the printer.
    /// </summary>
    public static string Toolbar_Print => Get("Toolbar_Print");

    /// <summary>
    /// The toolbar button that shows the report as it would print.
    /// </summary>
    public static string Toolbar_Preview => Get("Toolbar_Preview");

    /// <summary>
    /// Shows the report page in the user's web browser, where it can be printed at full-size type
    /// rather than clipped by a page's edges.
    /// </summary>
    public static string Toolbar_Browser => Get("Toolbar_Browser");

    #endregion

    #region Tooltips

    /// <summary>
    /// Its tip: begins a new comparison from a library or several files.
    /// </summary>
    public static string Tip_NewComparison => Get("Tip_NewComparison");

    /// <summary>
    /// Its tip: opens a library without beginning a new comparison from it.
    /// </summary>
    public static string Tip_OpenLibrary => Get("Tip_OpenLibrary");

    /// <summary>
    /// Its tip: compares the two current selections again from the start.
    /// </summary>
    public static string Tip_Refresh => Get("Tip_Refresh");

    /// <summary>
    /// Its tip: puts the whole comparison on the clipboard, one page after another.
    /// </summary>
    public static string Tip_CopyUnifiedDiff => Get("Tip_CopyUnifiedDiff");

    /// <summary>
    /// Its tip: the toolbar button, and the merge menu item, that resolves the current change
    /// with the first version of the file.
    /// </summary>
    public static string Tip_MergeTakeOld => Get("Tip_MergeTakeOld");

    /// <summary>
    /// <see cref="Tip_MergeTakeOld"/>.
    /// </summary>
    public static string Tip_MergeTakeNew => Get("Tip_MergeTakeNew");

    /// <summary>
    /// Its tip: jumps to the first change of the pane that shows it.
    /// </summary>
    public static string Tip_FirstChange => Get("Tip_FirstChange");

    /// <summary>
    /// Its tip: jumps to the change before the one selected.
    /// </summary>
    public static string Tip_PreviousChange => Get("Tip_PreviousChange");

    /// <summary>
    /// Its tip: jumps to the change after the one selected.
    /// </summary>
    public static string Tip_NextChange => Get("Tip_NextChange");

    /// <summary>
    /// Its tip: jumps to the last change of the pane that shows it.
    /// </summary>
    public static string Tip_LastChange => Get("Tip_LastChange");

    /// <summary>
    /// The toggle that shows only the items that differ.
    /// </summary>
    public static string Tip_OnlyChangedItems => Get("Tip_OnlyChangedItems");

    /// <summary>
    /// The toggle that lists only the objects whose changed lines show in the detail.
    /// </summary>
    public static string Tip_OnlyChangedLines => Get("Tip_OnlyChangedLines");

    /// <summary>
    /// Its tip: checks a library file's own structure.
    /// </summary>
    public static string Tip_ValidateLibrary => Get("Tip_ValidateLibrary");

    /// <summary>
    /// Its tip: writes the library's objects out as .sr source files, one folder per
    /// version compared.
    /// </summary>
    public static string Tip_ExportObjects => Get("Tip_ExportObjects");

    /// <summary>
    /// The label the guide shows in place of naming the button, where no ready-made
    /// button's caption is given, because a pair that failed to compare is shown the
    /// guide only to name which other command settles it.
    /// </summary>
    public static string Tip_SelectionCompare => Get("Tip_SelectionCompare");

    /// <summary>
    /// Its tip: puts files into the old selection.
    /// </summary>
    public static string Tip_AddFilesToOld => Get("Tip_AddFilesToOld");

    /// <summary>
    /// <see cref="Tip_AddFilesToOld"/>.
    /// </summary>
    public static string Tip_AddFolderToOld => Get("Tip_AddFolderToOld");

    /// <summary>
    /// <see cref="Tip_AddFilesToOld"/>.
    /// </summary>
    public static string Tip_AddFilesToNew => Get("Tip_AddFilesToNew");

    /// <summary>
    /// <see cref="Tip_AddFilesToOld"/>.
    /// </summary>
    public static string Tip_AddFolderToNew => Get("Tip_AddFolderToNew");

    /// <summary>
    /// Its tip: returns to the start page.
    /// </summary>
    public static string Tip_SelectionReturn => Get("Tip_SelectionReturn");

    /// <summary>
    /// Its tip: merges the two selections' automatically mergeable changes into one file,
    /// saved to a file chosen after.
    /// </summary>
    public static string Tip_AutoMerge => Get("Tip_AutoMerge");

    /// <summary>
    /// Its tip: resolves every remaining change by taking the first selection's version.
    /// </summary>
    public static string Tip_TakeFromLeft => Get("Tip_TakeFromLeft");

    /// <summary>
    /// Its tip: resolves every remaining change by taking the ancestor's version.
    /// </summary>
    public static string Tip_KeepBase => Get("Tip_KeepBase");

    /// <summary>
    /// Its tip: resolves every remaining change by taking the second selection's version.
    /// </summary>
    public static string Tip_TakeFromRight => Get("Tip_TakeFromRight");

    /// <summary>
    /// Its tip: saves the file as it stands now, without waiting for the last change.
    /// </summary>
    public static string Tip_SaveMerge => Get("Tip_SaveMerge");

    /// <summary>
    /// Its tip: lines the selected lines of the two panes up on the same rows.
    /// </summary>
    public static string Tip_LineCompare => Get("Tip_LineCompare");

    /// <summary>
    /// Its tip: compares the two lines the clipboard holds.
    /// </summary>
    public static string Tip_ClipboardCompare => Get("Tip_ClipboardCompare");

    /// <summary>
    /// The tip for the first-version paste button. Its name does not say which
    /// file it opens, while <see cref="Tip_PasteNew"/>'s does, so the two are not twins.
    /// </summary>
    public static string Tip_PasteOld => Get("Tip_PasteOld");

    /// <summary>
    /// <see cref="Tip_PasteOld"/>.
    /// </summary>
    public static string Tip_PasteNew => Get("Tip_PasteNew");

    /// <summary>
    /// Its tip: saves the open report or comparison as an HTML report.
    /// </summary>
    public static string Tip_SaveReport => Get("Tip_SaveReport");

    /// <summary>
    /// The tooltip on the print button.
    /// </summary>
    public static string Tip_Print => Get("Tip_Print");

    /// <summary>
    /// The tooltip on the preview button.
    /// </summary>
    public static string Tip_PrintPreview => Get("Tip_PrintPreview");

    /// <summary>
    /// The tooltip on the open-in-browser button.
    /// </summary>
    public static string Tip_OpenInBrowser => Get("Tip_OpenInBrowser");

    /// <summary>
    /// The tip on a row's take-current action.
    /// </summary>
    public static string ThreeWay_RowTakeLeftTip => Get("ThreeWay_RowTakeLeftTip");

    /// <summary>
    /// The tip on the ancestor-version choice.
    /// </summary>
    public static string ThreeWay_RowKeepBaseTip => Get("ThreeWay_RowKeepBaseTip");

    /// <summary>
    /// The tip on a row's take-incoming action.
    /// </summary>
    public static string ThreeWay_RowTakeRightTip => Get("ThreeWay_RowTakeRightTip");

    #endregion

    #region Counted words

    /// <summary>
    /// A plural count, as "N changes". English is the only product language today, so
    /// naming the plural inline reads more clearly than a "({0} change{1})" shortcut that
    /// writes "change(s)".
    /// </summary>
    public static string Count_Changes => Get("Count_Changes");

    /// <summary>
    /// <see cref="Count_Changes"/>.
    /// </summary>
    public static string Count_Changes_One => Get("Count_Changes_One");

    #endregion

    #region The three-way merge's guide

    /// <summary>
    /// Points at Compare and merge: left across, right across once every change on both
    /// sides is either joint or one sided.
    /// </summary>
    public static string ThreeWay_GuideAuto => Get("ThreeWay_GuideAuto");

    /// <summary>
    /// Points down the detail's placed changes and the merge pane's remaining ones.
    /// </summary>
    public static string ThreeWay_GuideConflicts => Get("ThreeWay_GuideConflicts");

    /// <summary>
    /// Points at Save once the merged file has no remaining changes.
    /// </summary>
    public static string ThreeWay_GuideSave => Get("ThreeWay_GuideSave");

    #endregion

    #region Other plural counts

    /// <summary>
    /// Forms a plural count, as "N items". Prefers the two-argument Culture overload so
    /// the formatting matches the user's locale.
    /// </summary>
    public static string Counted(int count, string one, string other)
    {
        // Picks the one or other template by the count alone: exactly 1 takes one, and every other
        // count, 0 and negatives included, takes other. With one as "{0} item" and other as "{0}
        // items", a count of 1 gives "1 item", 0 gives "0 items" and 3 gives "3 items". The count
        // fills placeholder {0} only, so a template that reaches for {1} or beyond makes
        // string.Format throw a FormatException. A template with no placeholder at all is returned
        // unchanged, which lets a one-form such as "One change" drop the number. The number is
        // written in Culture when one has been set and in the thread's current culture otherwise,
        // so grouping follows that culture: 1234 reads "1,234" under en-US. Both templates have to
        // be non-null, because string.Format throws on a null format.
        return string.Format(Culture ?? CultureInfo.CurrentCulture, count == 1 ? one : other, count);
    }

    /// <summary>
    /// The plural spelling of "N days left".
    /// </summary>
    public static string Count_DaysLeft => Get("Count_DaysLeft");

    /// <summary>
    /// <see cref="Count_DaysLeft"/>.
    /// </summary>
    public static string Count_DaysLeft_One => Get("Count_DaysLeft_One");

    /// <summary>
    /// The plural spelling of "N actions".
    /// </summary>
    public static string Count_Actions => Get("Count_Actions");

    /// <summary>
    /// <see cref="Count_Actions"/>.
    /// </summary>
    public static string Count_Actions_One => Get("Count_Actions_One");

    /// <summary>
    /// The plural spelling of "N conflicts", used in the file counts before any merging.
    /// </summary>
    public static string Count_Conflicts => Get("Count_Conflicts");

    /// <summary>
    /// <see cref="Count_Conflicts"/>.
    /// </summary>
    public static string Count_Conflicts_One => Get("Count_Conflicts_One");

    /// <summary>
    /// The plural spelling of "N warnings", as after a merge under -automerge-conflicts.
    /// </summary>
    public static string Count_Warnings => Get("Count_Warnings");

    /// <summary>
    /// <see cref="Count_Warnings"/>.
    /// </summary>
    public static string Count_Warnings_One => Get("Count_Warnings_One");

    /// <summary>
    /// The plural spelling of "N errors".
    /// </summary>
    public static string Count_Errors => Get("Count_Errors");

    /// <summary>
    /// <see cref="Count_Errors"/>.
    /// </summary>
    public static string Count_Errors_One => Get("Count_Errors_One");

    /// <summary>
    /// The plural spelling of "N sections".
    /// </summary>
    public static string Count_Sections => Get("Count_Sections");

    /// <summary>
    /// <see cref="Count_Sections"/>.
    /// </summary>
    public static string Count_Sections_One => Get("Count_Sections_One");

    /// <summary>
    /// The plural spelling of "N objects".
    /// </summary>
    public static string Count_Objects => Get("Count_Objects");

    /// <summary>
    /// <see cref="Count_Objects"/>.
    /// </summary>
    public static string Count_Objects_One => Get("Count_Objects_One");

    /// <summary>
    /// The plural spelling of "N entries".
    /// </summary>
    public static string Count_Entries => Get("Count_Entries");

    /// <summary>
    /// <see cref="Count_Entries"/>.
    /// </summary>
    public static string Count_Entries_One => Get("Count_Entries_One");

    /// <summary>
    /// The plural spelling of "N settings".
    /// </summary>
    public static string Count_Settings => Get("Count_Settings");

    /// <summary>
    /// <see cref="Count_Settings"/>.
    /// </summary>
    public static string Count_Settings_One => Get("Count_Settings_One");

    /// <summary>
    /// The plural spelling of "N unchanged lines".
    /// </summary>
    public static string Count_UnchangedLines => Get("Count_UnchangedLines");

    /// <summary>
    /// <see cref="Count_UnchangedLines"/>.
    /// </summary>
    public static string Count_UnchangedLines_One => Get("Count_UnchangedLines_One");

    #endregion

    #region The licence window

    /// <summary>
    /// The command that opens the window.
    /// </summary>
    public static string Command_Licence => Get("Command_Licence");

    /// <summary>
    /// The command that asks whether a newer build is out.
    /// </summary>
    public static string Command_CheckForUpdates => Get("Command_CheckForUpdates");

    /// <summary>
    /// The window's title.
    /// </summary>
    public static string Licence_Title => Get("Licence_Title");

    /// <summary>
    /// Says whether this machine is licensed.
    /// </summary>
    public static string Licence_StateValid => Get("Licence_StateValid");

    /// <summary>
    /// <see cref="Licence_StateValid"/>.
    /// </summary>
    public static string Licence_StateNone => Get("Licence_StateNone");

    /// <summary>
    /// <see cref="Licence_StateValid"/>.
    /// </summary>
    public static string Licence_StateExpired => Get("Licence_StateExpired");

    /// <summary>
    /// <see cref="Licence_StateValid"/>, where the proof dates nothing. Different in
    /// kind from an expiry date that has passed: nothing here has lapsed, because what
    /// the machine holds was never dated.
    /// </summary>
    public static string Licence_StateExpiredUndated => Get("Licence_StateExpiredUndated");

    /// <summary>
    /// <see cref="Licence_StateValid"/>.
    /// </summary>
    public static string Licence_StateSuspended => Get("Licence_StateSuspended");

    /// <summary>
    /// <see cref="Licence_StateValid"/>, naming where the key moved to, which this version
    /// does not act on.
    /// </summary>
    public static string Licence_StateMovedTo => Get("Licence_StateMovedTo");

    /// <summary>
    /// <see cref="Licence_StateValid"/>, where the proof carries no replacement location.
    /// </summary>
    public static string Licence_StateMoved => Get("Licence_StateMoved");

    /// <summary>
    /// <see cref="Licence_StateValid"/>, where no proof is held but lookups are being
    /// refused for a reason.
    /// </summary>
    public static string Licence_StateUnverified => Get("Licence_StateUnverified");

    /// <summary>
    /// <see cref="Licence_StateValid"/>, where another computer is the one activated.
    /// </summary>
    public static string Licence_StateOtherMachine => Get("Licence_StateOtherMachine");

    /// <summary>
    /// <see cref="Licence_StateValid"/>: the computer's own clock and the service disagree.
    /// Routes to Licence_ClockDiffers, the detail window's reading of the same proof.
    /// </summary>
    public static string Licence_StateClock => Get("Licence_StateClock");

    /// <summary>
    /// <see cref="Licence_StateValid"/>.
    /// </summary>
    public static string Licence_StateInvalid => Get("Licence_StateInvalid");

    /// <summary>
    /// The label over the name and email the key was issued to.
    /// </summary>
    public static string Licence_HolderLabel => Get("Licence_HolderLabel");

    /// <summary>
    /// The label over what the key allows.
    /// </summary>
    public static string Licence_KindLabel => Get("Licence_KindLabel");

    /// <summary>
    /// The label over when the permission ends.
    /// </summary>
    public static string Licence_ExpiresLabel => Get("Licence_ExpiresLabel");

    /// <summary>
    /// The label over the fingerprint this key was issued for. Shown so a mismatch
    /// named on the page can be checked against something.
    /// </summary>
    public static string Licence_MachineLabel => Get("Licence_MachineLabel");

    /// <summary>
    /// The label over the address a lookup went to.
    /// </summary>
    public static string Licence_ServiceLabel => Get("Licence_ServiceLabel");

    /// <summary>
    /// The kind a key names.
    /// </summary>
    public static string Licence_KindSubscription => Get("Licence_KindSubscription");

    /// <summary>
    /// <see cref="Licence_KindSubscription"/>.
    /// </summary>
    public static string Licence_KindTrial => Get("Licence_KindTrial");

    /// <summary>
    /// <see cref="Licence_KindSubscription"/>.
    /// </summary>
    public static string Licence_KindInternal => Get("Licence_KindInternal");

    /// <summary>
    /// <see cref="Licence_KindSubscription"/>.
    /// </summary>
    public static string Licence_KindBeta => Get("Licence_KindBeta");

    /// <summary>
    /// <see cref="Licence_KindSubscription"/>, where the permission has no end date.
    /// </summary>
    public static string Licence_KindBetaUndated => Get("Licence_KindBetaUndated");

    /// <summary>
    /// <see cref="Licence_KindSubscription"/>.
    /// </summary>
    public static string Licence_KindCi => Get("Licence_KindCi");

    /// <summary>
    /// <see cref="Licence_KindSubscription"/>: the word another version's key named, for which
    /// this one names no meaning.
    /// </summary>
    public static string Licence_KindUnknown => Get("Licence_KindUnknown");

    /// <summary>
    /// Shown beside the fingerprint once a machine the service has seen is recorded.
    /// </summary>
    public static string Licence_MachineVerified => Get("Licence_MachineVerified");

    /// <summary>
    /// The table's empty-cell text for a machine with no label.
    /// </summary>
    public static string Licence_NoLabel => Get("Licence_NoLabel");

    /// <summary>
    /// What using a continuous integration key means for renewing it. Spells out that it is
    /// tracked under a quota rather than allowed separately, because that is the only reason
    /// two keys can "activate" the same fingerprint without either being a duplicate.
    /// </summary>
    public static string Licence_CiNote => Get("Licence_CiNote");

    /// <summary>
    /// The key box's label.
    /// </summary>
    public static string Licence_KeyLabel => Get("Licence_KeyLabel");

    /// <summary>
    /// The label over the box a person may tell the service a machine by.
    /// </summary>
    public static string Licence_LabelLabel => Get("Licence_LabelLabel");

    /// <summary>
    /// That the text is chosen by the person having the key and is how the table names the
    /// computer, not a check on it.
    /// </summary>
    public static string Licence_LabelHint => Get("Licence_LabelHint");

    /// <summary>
    /// The button that proves a key to the service and takes a proof for this machine.
    /// </summary>
    public static string Licence_Activate => Get("Licence_Activate");

    /// <summary>
    /// The button that gives up this machine's place under its key.
    /// </summary>
    public static string Licence_Deactivate => Get("Licence_Deactivate");

    /// <summary>
    /// The button that goes to the service again without changing anything held.
    /// </summary>
    public static string Licence_CheckNow => Get("Licence_CheckNow");

    /// <summary>
    /// The button that opens the companion page, licence.html.
    /// </summary>
    public static string Licence_Help => Get("Licence_Help");

    /// <summary>
    /// The button that closes the window.
    /// </summary>
    public static string Licence_Close => Get("Licence_Close");

    /// <summary>
    /// The outcome line while a lookup is in flight.
    /// </summary>
    public static string Licence_Working => Get("Licence_Working");

    /// <summary>
    /// One of the outcome lines after an activation. The state word the key then reads as
    /// is named either way, so this says only that it happened.
    /// </summary>
    public static string Licence_Activated => Get("Licence_Activated");

    /// <summary>
    /// One of the outcome lines after an activation.
    /// </summary>
    public static string Licence_UnknownKey => Get("Licence_UnknownKey");

    /// <summary>
    /// An outcome line naming a state rather than a cause.
    /// </summary>
    public static string Licence_ActivationSuspended => Get("Licence_ActivationSuspended");

    /// <summary>
    /// An outcome line naming a state rather than a cause.
    /// </summary>
    public static string Licence_ActivationExpired => Get("Licence_ActivationExpired");

    /// <summary>
    /// An outcome line.
    /// </summary>
    public static string Licence_TrialUsed => Get("Licence_TrialUsed");

    /// <summary>
    /// An outcome line.
    /// </summary>
    public static string Licence_NoFingerprint => Get("Licence_NoFingerprint");

    /// <summary>
    /// The single line shown when the service itself could not be reached.
    /// </summary>
    public static string Licence_Unreachable => Get("Licence_Unreachable");

    /// <summary>
    /// The single line shown when the service is reached and refuses something it is
    /// asked about: a rate limit, a payment run out, or a fault of its own. What it
    /// refused is what shows on the page, rather than being headed Licence_StateInvalid,
    /// which names the key as refused and went from the application to the service only.
    /// </summary>
    public static string Licence_Refused => Get("Licence_Refused");

    /// <summary>
    /// The outcome line while the service's reply is waiting on the person being asked which
    /// machine replaced the one holding it. Names what the person is asked, and leaves the
    /// choice between Move this machine and Use the other one.
    /// </summary>
    public static string Licence_MoveQuestion => Get("Licence_MoveQuestion");

    /// <summary>
    /// The outcome line when the person takes the Use the other one choice, so the key is not
    /// placed on this machine and keeps running where it was activated.
    /// </summary>
    public static string Licence_MoveDeclined => Get("Licence_MoveDeclined");

    /// <summary>
    /// How one line of the other machine's table names a machine, each with the second a
    /// computer's own name, so a key in CI can be traced to the runner it went to.
    /// </summary>
    public static string Licence_OtherLabelled => Get("Licence_OtherLabelled");

    /// <summary>
    /// Used where the other machine's table is a machine with no label.
    /// </summary>
    public static string Licence_OtherUnlabelled => Get("Licence_OtherUnlabelled");

    /// <summary>
    /// Added beside a row's name once the service has seen that machine itself.
    /// </summary>
    public static string Licence_OtherVerified => Get("Licence_OtherVerified");

    /// <summary>
    /// The outcome line once the person answers yes to deactivating.
    /// </summary>
    public static string Licence_DeactivateQuestion => Get("Licence_DeactivateQuestion");

    /// <summary>
    /// The outcome line.
    /// </summary>
    public static string Licence_Deactivated => Get("Licence_Deactivated");

    /// <summary>
    /// An outcome line.
    /// </summary>
    public static string Licence_NotActivated => Get("Licence_NotActivated");

    /// <summary>
    /// An outcome line after a lookup, which carries on to say what the answer was.
    /// </summary>
    public static string Licence_Verified => Get("Licence_Verified");

    /// <summary>
    /// An outcome line.
    /// </summary>
    public static string Licence_NotReached => Get("Licence_NotReached");

    /// <summary>
    /// The outcome line after a refused proof. Refused is the service's word for a state:
    /// one reading of this proof ends in it, and so does a key naming a secret this build
    /// does not hold.
    /// </summary>
    public static string Licence_RequiredStatus => Get("Licence_RequiredStatus");

    /// <summary>
    /// The message box shown when a state removes the right to use the viewer, on the
    /// way out of it.
    /// </summary>
    public static string Licence_StartupRefused => Get("Licence_StartupRefused");

    /// <summary>
    /// Names the version found against the one in use.
    /// </summary>
    public static string Update_Available => Get("Update_Available");

    /// <summary>
    /// Said when the service's newest build is the one in use.
    /// </summary>
    public static string Update_UpToDate => Get("Update_UpToDate");

    /// <summary>
    /// Said when the check cannot be made.
    /// </summary>
    public static string Update_Unreachable => Get("Update_Unreachable");

    /// <summary>
    /// Said where there is no licence to make the check with.
    /// </summary>
    public static string Update_NotLicensed => Get("Update_NotLicensed");

    /// <summary>
    /// Asks the user to choose a download for the channel they chose at activation.
    /// The link still opens the releases page.
    /// </summary>
    public static string Update_ReleasesOnly => Get("Update_ReleasesOnly");

    /// <summary>
    /// The status heading when the computer's clock and the service's disagree badly enough
    /// that a fresh proof cannot be confirmed, and does not replace the held one.
    /// </summary>
    public static string Update_ClockDiffers => Get("Update_ClockDiffers");

    /// <summary>
    /// The body paragraph beside <see cref="Update_ClockDiffers"/>, naming that nothing has
    /// been lost, that the computer's clock is the cause, and that setting it right lets a
    /// check go on. Same text the pair viewer holds under the same key.
    /// </summary>
    public static string Licence_ClockDiffers => Get("Licence_ClockDiffers");

    /// <summary>
    /// The status heading for a valid licence. Named for the state a purchased licence or
    /// any other valid kind both land in, ahead of the clock check, so the same labels
    /// Licence_ClockDiffers already uses for the trial card apply to the window as well.
    /// </summary>
    public static string Licence_ValidStatus => Get("Licence_ValidStatus");

    /// <summary>
    /// The subject heading on a trial card ("a trial is running").
    /// </summary>
    public static string Licence_StateTrial => Get("Licence_StateTrial");

    /// <summary>
    /// The subject heading on a trial card once the window has ended.
    /// </summary>
    public static string Licence_StateTrialExpired => Get("Licence_StateTrialExpired");

    /// <summary>
    /// The same once the end date is one the computer's date has reached, which leaves
    /// the viewer turned away on its next start.
    /// </summary>
    public static string Licence_StateTrialExpiredUndated => Get("Licence_StateTrialExpiredUndated");

    /// <summary>
    /// The label over when the trial began.
    /// </summary>
    public static string Licence_StartedWithLabel => Get("Licence_StartedWithLabel");

    /// <summary>
    /// The label over how long the viewer will run unlicensed.
    /// </summary>
    public static string Licence_TrialEndsLabel => Get("Licence_TrialEndsLabel");

    /// <summary>
    /// The trial's remaining length, read through a count so the day words are not spelt at
    /// each place a length is shown.
    /// </summary>
    public static string Licence_DaysLeft => Get("Licence_DaysLeft");

    /// <summary>
    /// The trial's final day, given its own words rather than "0 days left", which reads as
    /// if a further day might still be counted.
    /// </summary>
    public static string Licence_LastDay => Get("Licence_LastDay");

    /// <summary>
    /// The button that starts a trial from what the fields hold.
    /// </summary>
    public static string Licence_StartTrial => Get("Licence_StartTrial");

    /// <summary>
    /// The button that carries the filled-in form over to Licence and opens it, because a
    /// trial cannot start where a licence is held already.
    /// </summary>
    public static string Licence_EnterKey => Get("Licence_EnterKey");

    /// <summary>
    /// The button that opens the page a licence is bought from.
    /// </summary>
    public static string Licence_Buy => Get("Licence_Buy");

    /// <summary>
    /// The section's one line of orientation.
    /// </summary>
    public static string Licence_TrialIntro => Get("Licence_TrialIntro");

    /// <summary>
    /// The email field's label.
    /// </summary>
    public static string Licence_EmailLabel => Get("Licence_EmailLabel");

    /// <summary>
    /// The given names field's label.
    /// </summary>
    public static string Licence_FirstNameLabel => Get("Licence_FirstNameLabel");

    /// <summary>
    /// The surname field's label.
    /// </summary>
    public static string Licence_LastNameLabel => Get("Licence_LastNameLabel");

    /// <summary>
    /// The company field's label, optional.
    /// </summary>
    public static string Licence_CompanyLabel => Get("Licence_CompanyLabel");

    /// <summary>
    /// The country field's label, optional.
    /// </summary>
    public static string Licence_CountryLabel => Get("Licence_CountryLabel");

    /// <summary>
    /// The left column's heading, ahead of the five fields.
    /// </summary>
    public static string Licence_TrialDetailsHeading => Get("Licence_TrialDetailsHeading");

    /// <summary>
    /// The right column's heading.
    /// </summary>
    public static string Licence_TrialTermsHeading => Get("Licence_TrialTermsHeading");

    /// <summary>
    /// The button that ends the edit without starting anything, wherever it is reached
    /// from.
    /// </summary>
    public static string Licence_TrialCancel => Get("Licence_TrialCancel");

    /// <summary>
    /// The confirmation on the trial form: the person has read the texts below that
    /// concern them. Unticked by default.
    /// </summary>
    public static string Licence_AcceptTerms => Get("Licence_AcceptTerms");

    /// <summary>
    /// One of the composed terms' references a buy link takes its text from, in a higher
    /// service version.
    /// </summary>
    public static string Licence_TermsLink => Get("Licence_TermsLink");

    /// <summary>
    /// The buy link that offers a key's upgrade path in a higher service version.
    /// </summary>
    public static string Licence_PrivacyLink => Get("Licence_PrivacyLink");

    /// <summary>
    /// The small line above the button: that what is filled in here is only sent when
    /// the button is pressed, and that declining is never what cost does.
    /// </summary>
    public static string Licence_TrialDataNote => Get("Licence_TrialDataNote");

    /// <summary>
    /// The caption on the button that sends the form to the trial service.
    /// </summary>
    public static string Licence_StartTrialButton => Get("Licence_StartTrialButton");

    /// <summary>
    /// The outcome line after a newly opened trial, naming when it ends where some end
    /// date exists, so what began can be seen against the clock.
    /// </summary>
    public static string Licence_TrialStarted => Get("Licence_TrialStarted");

    /// <summary>
    /// The same, where the trial is dated from the start, and so has no end date.
    /// </summary>
    public static string Licence_TrialStartedUndated => Get("Licence_TrialStartedUndated");

    /// <summary>
    /// The outcome line when the service turned the email field's value away.
    /// </summary>
    public static string Licence_TrialInvalidEmail => Get("Licence_TrialInvalidEmail");

    /// <summary>
    /// The outcome line when one of the remaining fields' values was turned away.
    /// </summary>
    public static string Licence_TrialInvalidDetails => Get("Licence_TrialInvalidDetails");

    /// <summary>
    /// The outcome line when that address has opened a trial already.
    /// </summary>
    public static string Licence_TrialEmailUsed => Get("Licence_TrialEmailUsed");

    /// <summary>
    /// The outcome line when this computer has opened a trial already.
    /// </summary>
    public static string Licence_TrialMachineUsed => Get("Licence_TrialMachineUsed");

    /// <summary>
    /// The outcome line when the terms changed under the composition, including the
    /// first sitting past an update, where the noted version is empty.
    /// </summary>
    public static string Licence_TrialTermsChanged => Get("Licence_TrialTermsChanged");

    /// <summary>
    /// One replacement's reading of its key, beside which the clause numbers are shown.
    /// </summary>
    public static string Licence_Clause => Get("Licence_Clause");

    /// <summary>
    /// The outcome line when the service holds different terms than the ones noted.
    /// </summary>
    public static string Licence_TermsNewVersion => Get("Licence_TermsNewVersion");

    /// <summary>
    /// The button that notes the version the service now holds.
    /// </summary>
    public static string Licence_ApproveButton => Get("Licence_ApproveButton");

    /// <summary>
    /// The outcome line when no terms have been noted yet.
    /// </summary>
    public static string Licence_ApproveFirst => Get("Licence_ApproveFirst");

    /// <summary>
    /// The outcome line after the terms have been fetched, when what the service now
    /// holds are new ones, naming how many replacements they carry over and how many are
    /// new. The note has been corrected; the software has not been.
    /// </summary>
    public static string Licence_TermsChanged => Get("Licence_TermsChanged");

    /// <summary>
    /// The outcome line after approving, once the service has been asked and answered.
    /// </summary>
    public static string Licence_TermsApproved => Get("Licence_TermsApproved");

    /// <summary>
    /// The outcome line after approving while the service could not be reached.
    /// </summary>
    public static string Licence_TermsApprovedOffline => Get("Licence_TermsApprovedOffline");

    /// <summary>
    /// The small line under the outcome after a successful approval.
    /// </summary>
    public static string Licence_ApprovalRecordNote => Get("Licence_ApprovalRecordNote");

    /// <summary>
    /// The outcome line for a throttled trial request.
    /// </summary>
    public static string Licence_TrialRateLimited => Get("Licence_TrialRateLimited");

    /// <summary>
    /// The outcome line when the request never reached the service.
    /// </summary>
    public static string Licence_TrialUnreachable => Get("Licence_TrialUnreachable");

    #endregion

    #region Unexpected errors

    /// <summary>
    /// Shown when an operation fails with an error the viewer did not expect, naming the
    /// diagnostics file the detail was written to so it can be found rather than replaced by
    /// the process ending without a word.
    /// </summary>
    public static string Shell_UnexpectedError => Get("Shell_UnexpectedError");

    #endregion

    #region Verifying libraries

    /// <summary>
    /// The command that verifies libraries and their files, for more than one library file at
    /// a time.
    /// </summary>
    public static string Command_VerifyLibraries => Get("Command_VerifyLibraries");

    /// <summary>
    /// Shown while library verification is running.
    /// </summary>
    public static string Library_Validating => Get("Library_Validating");

    /// <summary>
    /// The state name an <c>Severity</c> is shown as.
    /// </summary>
    public static string Severity_Error => Get("Severity_Error");

    /// <summary>
    /// The state name an <c>Severity</c> is shown as.
    /// </summary>
    public static string Severity_Warning => Get("Severity_Warning");

    /// <summary>
    /// The state name an <c>Severity</c> is shown as.
    /// </summary>
    public static string Severity_Info => Get("Severity_Info");

    /// <summary>
    /// The label a finding's location takes when it names a byte offset rather than
    /// an object or a setting.
    /// </summary>
    public static string Finding_Offset => Get("Finding_Offset");

    /// <summary>
    /// Column header for library verification results.
    /// </summary>
    public static string Finding_ColumnSeverity => Get("Finding_ColumnSeverity");

    /// <summary>
    /// Column header for library verification results.
    /// </summary>
    public static string Finding_ColumnCode => Get("Finding_ColumnCode");

    /// <summary>
    /// Column header for library verification results.
    /// </summary>
    public static string Finding_ColumnEntry => Get("Finding_ColumnEntry");

    /// <summary>
    /// Column header for library verification results.
    /// </summary>
    public static string Finding_ColumnOffset => Get("Finding_ColumnOffset");

    /// <summary>
    /// Column header for library verification results.
    /// </summary>
    public static string Finding_ColumnMessage => Get("Finding_ColumnMessage");

    /// <summary>
    /// A plural count, as "N libraries". English has no genuine numeral agreement; the
    /// inline "One library"/"N libraries" form matches the convention used elsewhere.
    /// </summary>
    public static string Count_Libraries => Get("Count_Libraries");

    /// <summary>
    /// <see cref="Count_Libraries"/>.
    /// </summary>
    public static string Count_Libraries_One => Get("Count_Libraries_One");

    /// <summary>
    /// Introduces the per-library list of findings.
    /// </summary>
    public static string Verification_Title => Get("Verification_Title");

    /// <summary>
    /// Introduces the per-library verification report as it opens, naming
    /// which library it is about.
    /// </summary>
    public static string Verification_TitleOf => Get("Verification_TitleOf");

    /// <summary>
    /// Shown where a verification finds nothing to report. Distinct from
    /// <see cref="Verification_NothingToVerify"/>, which is about a selection that named
    /// nothing.
    /// </summary>
    public static string Verification_Empty => Get("Verification_Empty");

    /// <summary>
    /// Shown in place of a report when the selection names no library at all.
    /// </summary>
    public static string Verification_NothingToVerify => Get("Verification_NothingToVerify");

    /// <summary>
    /// The progress line shown once the set of libraries is known.
    /// </summary>
    public static string Verification_Planning => Get("Verification_Planning");

    /// <summary>
    /// The progress line name-template: "Verifying {0} ({1} of {2})".
    /// </summary>
    public static string Verification_Progress => Get("Verification_Progress");

    /// <summary>
    /// The body shown in place of a report when verifying could not be allowed to continue.
    /// </summary>
    public static string Verification_Stopped => Get("Verification_Stopped");

    /// <summary>
    /// The body shown when the user ends the run.
    /// </summary>
    public static string Verification_Cancelled => Get("Verification_Cancelled");

    /// <summary>
    /// The line shown when no findings clear the filter.
    /// </summary>
    public static string Verification_NoLibraries => Get("Verification_NoLibraries");

    /// <summary>
    /// The summary line for a run that could not complete.
    /// </summary>
    public static string Verification_Failed => Get("Verification_Failed");

    /// <summary>
    /// The count-line name-template, under the library list.
    /// </summary>
    public static string Verification_Input => Get("Verification_Input");

    /// <summary>
    /// The note line, naming where the read and the compare stop: a clean library
    /// say-so here is a claim about the file's structure and nothing about whether
    /// the objects inside it hold what their kind expects.
    /// </summary>
    public static string Verification_Counts => Get("Verification_Counts");

    /// <summary>
    /// The note shown where the list holds entries other than libraries, so a
    /// file the verification passed over is not lost quietly.
    /// </summary>
    public static string Verification_Notes => Get("Verification_Notes");

    /// <summary>
    /// The note shown where the source control system declines to put up a selection.
    /// </summary>
    public static string Verification_NoteRefused => Get("Verification_NoteRefused");

    /// <summary>
    /// The note shown where an entry matches nothing.
    /// </summary>
    public static string Verification_NoteNotThere => Get("Verification_NoteNotThere");

    /// <summary>
    /// The note shown where the selection names no folder with a library in it.
    /// </summary>
    public static string Verification_NoteNoLibraries => Get("Verification_NoteNoLibraries");

    /// <summary>
    /// The note shown where a folder could not be listed.
    /// </summary>
    public static string Verification_NoteUnreadableFolder => Get("Verification_NoteUnreadableFolder");

    /// <summary>
    /// The note shown where a name carries a source-control copy's marker.
    /// </summary>
    public static string Verification_NoteSourceControlCopy => Get("Verification_NoteSourceControlCopy");

    /// <summary>
    /// The note shown where the verification lists the libraries an export folder's
    /// export file holds and finds any of those files missing.
    /// </summary>
    public static string Verification_NoteMissingList => Get("Verification_NoteMissingList");

    /// <summary>
    /// The note shown where the verification lists the libraries an export folder's
    /// export file holds and cannot open some of those files.
    /// </summary>
    public static string Verification_NoteUnreadableList => Get("Verification_NoteUnreadableList");

    /// <summary>
    /// The note shown where the selection holds a source library folder, so the
    /// verification never reads that library's own source. Say-so about names taken
    /// from the folder's own file, which nothing here checks: the same note is added
    /// for every folder of the kind, so the same text can be shown any number of
    /// times.
    /// </summary>
    public static string Verification_NoteSourceLibraryFolder => Get("Verification_NoteSourceLibraryFolder");

    /// <summary>
    /// The per-library report says state words via these resources so a library with
    /// errors is never shown as if it were passing.
    /// </summary>
    public static string Verification_StateValid => Get("Verification_StateValid");

    /// <summary>
    /// <see cref="Verification_StateValid"/>.
    /// </summary>
    public static string Verification_StateWarnings => Get("Verification_StateWarnings");

    /// <summary>
    /// <see cref="Verification_StateValid"/>.
    /// </summary>
    public static string Verification_StateDamaged => Get("Verification_StateDamaged");

    /// <summary>
    /// <see cref="Verification_StateValid"/>.
    /// </summary>
    public static string Verification_StateUnreadable => Get("Verification_StateUnreadable");

    /// <summary>
    /// <see cref="Verification_StateValid"/>.
    /// </summary>
    public static string Verification_StateMissing => Get("Verification_StateMissing");

    /// <summary>
    /// The end of a finding's "offset {0} in {1}", naming the library it is about.
    /// </summary>
    public static string Verification_CodeIn => Get("Verification_CodeIn");

    /// <summary>
    /// "{0} ({1} findings)" — the library's file name, as named, beside its count.
    /// </summary>
    public static string Verification_NamedBy => Get("Verification_NamedBy");

    /// <summary>
    /// Shown under a folder whose export file names libraries the folder does not hold,
    /// ahead of the file-by-file report explaining each one.
    /// </summary>
    public static string Verification_NotThere => Get("Verification_NotThere");

    /// <summary>
    /// Introduces the roll-up table.
    /// </summary>
    public static string Verification_HeadingFindings => Get("Verification_HeadingFindings");

    /// <summary>
    /// Lists libraries with no findings, grouped at the end rather than
    /// interleaved with the problems, so a mostly-clean set stays readable.
    /// </summary>
    public static string Verification_HeadingClean => Get("Verification_HeadingClean");

    /// <summary>
    /// Lists libraries the process could not read, grouped last and plainly unresolved.
    /// </summary>
    public static string Verification_HeadingUnreadable => Get("Verification_HeadingUnreadable");

    /// <summary>
    /// Lists libraries named more than once in the selection. They are not verified a second
    /// time, so their state is Not Checked and no count of their findings appears.
    /// </summary>
    public static string Verification_HeadingMissing => Get("Verification_HeadingMissing");

    /// <summary>
    /// The MissingListed state's word once the source control system has been
    /// closed down without acknowledgement has been observed first.
    /// </summary>
    public static string Verification_HeadingMissingListed => Get("Verification_HeadingMissingListed");

    /// <summary>
    /// Shown with exactly one event: the second boundary answer arrives after the run has
    /// finished, so the question is never shown again and is taken as refused.
    /// </summary>
    public static string Verification_Automation => Get("Verification_Automation");

    #endregion

    #region Library verification dialogue

    /// <summary>
    /// Column header for the roll-up table of the per-library report.
    /// </summary>
    public static string Verification_ColumnState => Get("Verification_ColumnState");

    /// <summary>
    /// Column header for the roll-up table of the per-library report.
    /// </summary>
    public static string Verification_ColumnLibrary => Get("Verification_ColumnLibrary");

    /// <summary>
    /// Column header for the roll-up table of the per-library report.
    /// </summary>
    public static string Verification_ColumnFolder => Get("Verification_ColumnFolder");

    /// <summary>
    /// Column header for the roll-up table of the per-library report.
    /// </summary>
    public static string Verification_ColumnErrors => Get("Verification_ColumnErrors");

    /// <summary>
    /// Column header for the roll-up table of the per-library report.
    /// </summary>
    public static string Verification_ColumnWarnings => Get("Verification_ColumnWarnings");

    /// <summary>
    /// Column header for the roll-up table of the per-library report.
    /// </summary>
    public static string Verification_ColumnFirstFinding => Get("Verification_ColumnFirstFinding");

    /// <summary>
    /// The tip over the libraries box, on the verification dialogue's page.
    /// </summary>
    public static string Verification_LibrariesName => Get("Verification_LibrariesName");

    /// <summary>
    /// The tip over the findings box, on the verification dialogue's page.
    /// </summary>
    public static string Verification_FindingsName => Get("Verification_FindingsName");

    /// <summary>
    /// The file dialogue's title for adding libraries.
    /// </summary>
    public static string Verification_AddFilesTitle => Get("Verification_AddFilesTitle");

    /// <summary>
    /// The file dialogue's filter, matching the one beside it.
    /// </summary>
    public static string Verification_Filter => Get("Verification_Filter");

    /// <summary>
    /// The file dialogue's title for adding a folder's files.
    /// </summary>
    public static string Verification_AddFolderTitle => Get("Verification_AddFolderTitle");

    /// <summary>
    /// The save dialogue's title for the report file.
    /// </summary>
    public static string Verification_SaveTitle => Get("Verification_SaveTitle");

    /// <summary>
    /// The save dialogue's filter for the report file.
    /// </summary>
    public static string Verification_SaveFilter => Get("Verification_SaveFilter");

    /// <summary>
    /// Shown once a report has been written and nothing about the work failed.
    /// </summary>
    public static string Verification_Saved => Get("Verification_Saved");

    /// <summary>
    /// Shown when the report could not be written. Findings written beside a
    /// verification are repeated work, so the failure stays and names what went
    /// wrong rather than being written over.
    /// </summary>
    public static string Verification_SaveFailed => Get("Verification_SaveFailed");

    /// <summary>
    /// The panel listing the libraries a run would verify, ticking each
    /// one off as it finishes.
    /// </summary>
    public static string Toolbar_AddFiles => Get("Toolbar_AddFiles");

    /// <summary>
    /// <see cref="Toolbar_AddFiles"/>.
    /// </summary>
    public static string Toolbar_AddFolder => Get("Toolbar_AddFolder");

    /// <summary>
    /// Begins, or retries, the library verification from
    /// the libraries already gathered.
    /// </summary>
    public static string Toolbar_Verify => Get("Toolbar_Verify");

    /// <summary>
    /// Ends the run without carrying its first problem as a fault.
    /// </summary>
    public static string Toolbar_Stop => Get("Toolbar_Stop");

    /// <summary>
    /// Opens one with a written list of findings, such as one this dialogue had saved,
    /// or one an earlier version of the program wrote.
    /// </summary>
    public static string Toolbar_OpenLibrary => Get("Toolbar_OpenLibrary");

    /// <summary>
    /// Writes the findings, or the per-library report, as an HTML file.
    /// </summary>
    public static string Toolbar_SaveReport => Get("Toolbar_SaveReport");

    /// <summary>
    /// Its tip: a shared window for trying the run against any number of libraries' files.
    /// </summary>
    public static string Toolbar_ProblemsOnly => Get("Toolbar_ProblemsOnly");

    /// <summary>
    /// The run-one-library panel's verify button, which names what the dialogue is: the same
    /// library-file check the whole-selection run uses, but one per file added rather than one
    /// over everything added.
    /// </summary>
    public static string Toolbar_VerifyLibraries => Get("Toolbar_VerifyLibraries");

    /// <summary>
    /// Tip for the add-libraries button.
    /// </summary>
    public static string Tip_VerificationAddFiles => Get("Tip_VerificationAddFiles");

    /// <summary>
    /// Its tip.
    /// </summary>
    public static string Tip_VerificationAddFolder => Get("Tip_VerificationAddFolder");

    /// <summary>
    /// Its tip.
    /// </summary>
    public static string Tip_VerificationVerify => Get("Tip_VerificationVerify");

    /// <summary>
    /// Its tip.
    /// </summary>
    public static string Tip_VerificationStop => Get("Tip_VerificationStop");

    /// <summary>
    /// Its tip.
    /// </summary>
    public static string Tip_VerificationOpenLibrary => Get("Tip_VerificationOpenLibrary");

    /// <summary>
    /// Its tip.
    /// </summary>
    public static string Tip_VerificationSaveReport => Get("Tip_VerificationSaveReport");

    /// <summary>
    /// Its tip: the changes summary's own Verify button names what is to be verified, with
    /// both boxes filed.
    /// </summary>
    public static string Tip_SelectionVerify => Get("Tip_SelectionVerify");

    /// <summary>
    /// The summary line for an entry the program could read no file behind. Its state
    /// cannot be Not a library, since this one of the three causes says only that the
    /// file was not read.
    /// </summary>
    public static string Summary_GroupUnreadableEntry => Get("Summary_GroupUnreadableEntry");

    /// <summary>
    /// The long note for an entry the program could read no file behind. Deliberately
    /// says nothing about what caused the read to fail, which is the point of this state.
    /// </summary>
    public static string Summary_NoteUnreadableEntry => Get("Summary_NoteUnreadableEntry");

    /// <summary>
    /// The tip on the button that is disabled while a verification runs.
    /// </summary>
    public static string Verification_Busy => Get("Verification_Busy");

    #endregion

    #region Support

    /// <summary>
    /// The menu item that opens the support window.
    /// </summary>
    public static string Command_ReportProblem => Get("Command_ReportProblem");

    /// <summary>
    /// The window's title.
    /// </summary>
    public static string Support_Title => Get("Support_Title");

    /// <summary>
    /// Shown at the top: that the report goes to a person, with the files attached, and
    /// what else is attached is seen below before anything is sent.
    /// </summary>
    public static string Support_Intro => Get("Support_Intro");

    /// <summary>
    /// Shown in place of sending when no licence is held, with the support address to
    /// write to by mail instead.
    /// </summary>
    public static string Support_NeedsLicence => Get("Support_NeedsLicence");

    /// <summary>
    /// The subject line's label.
    /// </summary>
    public static string Support_SubjectLabel => Get("Support_SubjectLabel");

    /// <summary>
    /// The description box's label.
    /// </summary>
    public static string Support_DescriptionLabel => Get("Support_DescriptionLabel");

    /// <summary>
    /// The contact field's label.
    /// </summary>
    public static string Support_ContactLabel => Get("Support_ContactLabel");

    /// <summary>
    /// Shown where words in the contact field do not look like an address, on its own.
    /// Trying to send with that refuses the same way as with nothing there at all.
    /// </summary>
    public static string Support_ContactInvalid => Get("Support_ContactInvalid");

    /// <summary>
    /// The line under the contact field, that an address means a reply can reach them.
    /// </summary>
    public static string Support_ContactNote => Get("Support_ContactNote");

    /// <summary>
    /// The same, where a licence is held and the address doubles as its email rather than only
    /// an email being required there.
    /// </summary>
    public static string Support_ContactNoteLicence => Get("Support_ContactNoteLicence");

    /// <summary>
    /// The list of what is attached beyond the files added by hand, heading the library sizes
    /// already shown above it.
    /// </summary>
    public static string Support_AddedLabel => Get("Support_AddedLabel");

    /// <summary>
    /// Renders the version fact line.
    /// </summary>
    public static string Support_FactVersion => Get("Support_FactVersion");

    /// <summary>
    /// The commit fact line, absent where the build carries no commit.
    /// </summary>
    public static string Support_FactCommit => Get("Support_FactCommit");

    /// <summary>
    /// The channel fact line.
    /// </summary>
    public static string Support_FactChannel => Get("Support_FactChannel");

    /// <summary>
    /// The fact line holding the OS string.
    /// </summary>
    public static string Support_FactWindows => Get("Support_FactWindows");

    /// <summary>
    /// The licence state fact line.
    /// </summary>
    public static string Support_FactLicence => Get("Support_FactLicence");

    /// <summary>
    /// Renders the no-commit variant of the commit fact line.
    /// </summary>
    public static string Support_FactNoCommit => Get("Support_FactNoCommit");

    /// <summary>
    /// The option that includes diagnostics with the report.
    /// </summary>
    public static string Support_IncludeDiagnostics => Get("Support_IncludeDiagnostics");

    /// <summary>
    /// The note under <see cref="Support_IncludeDiagnostics"/>.
    /// </summary>
    public static string Support_DiagnosticsNote => Get("Support_DiagnosticsNote");

    /// <summary>
    /// The per-library start and success lines, naming which library is being run and, on
    /// success, how many of its versions were read from it. The first placeholder names the
    /// library and the second the versions, so both may appear at once.
    /// </summary>
    public static string Support_AddLibrary => Get("Support_AddLibrary");

    /// <summary>
    /// The folder-trawl entry, next to the single-library one above it.
    /// </summary>
    public static string Support_AddFolder => Get("Support_AddFolder");

    /// <summary>
    /// The library file dialogue's title: what the top entry in the support window's Add
    /// menu names, as opposed to the trawl below it, which asks for a folder instead.
    /// </summary>
    public static string Support_AddLibraryTitle => Get("Support_AddLibraryTitle");

    /// <summary>
    /// The folder dialogue's title, for the same menu's trawl entry.
    /// </summary>
    public static string Support_AddFolderTitle => Get("Support_AddFolderTitle");

    /// <summary>
    /// The same filter every other library chooser here offers.
    /// </summary>
    public static string Support_LibraryFilter => Get("Support_LibraryFilter");

    /// <summary>
    /// The support window's stop button, which stays enabled while a pass runs so the
    /// person can end it without waiting out the version chain's end.
    /// </summary>
    public static string Support_StopDiagnostics => Get("Support_StopDiagnostics");

    /// <summary>
    /// The support window's remove button, which takes the file highlighted in the list out
    /// of the attached set rather than every file at once.
    /// </summary>
    public static string Support_RemoveLibrary => Get("Support_RemoveLibrary");

    /// <summary>
    /// Diagnostics for more than one library running in turn, each on the same background
    /// stat the changes summary's library rows carry.
    /// </summary>
    public static string Support_LibraryRunning => Get("Support_LibraryRunning");

    /// <summary>
    /// A library whose versions were read, shown bold when the count squeezed none of a
    /// type out and carrying a breakdown on its own.
    /// </summary>
    public static string Support_LibraryDone => Get("Support_LibraryDone");

    /// <summary>
    /// The per-library lines, each naming why no summary was gathered for one of the files.
    /// A library file carries no version summary table of its own, so 'No summary' names a
    /// sibling the maintainer should not expect this to have.
    /// </summary>
    public static string Support_LibraryToolMissing => Get("Support_LibraryToolMissing");

    /// <summary>
    /// <see cref="Support_LibraryToolMissing"/>.
    /// </summary>
    public static string Support_LibraryTimedOut => Get("Support_LibraryTimedOut");

    /// <summary>
    /// <see cref="Support_LibraryToolMissing"/>.
    /// </summary>
    public static string Support_LibraryFailed => Get("Support_LibraryFailed");

    /// <summary>
    /// <see cref="Support_LibraryToolMissing"/>.
    /// </summary>
    public static string Support_LibraryCanceled => Get("Support_LibraryCanceled");

    /// <summary>
    /// The status line once the attachment set is full.
    /// </summary>
    public static string Support_TooMany => Get("Support_TooMany");

    /// <summary>
    /// The status line for a file too large to attach.
    /// </summary>
    public static string Support_TooLarge => Get("Support_TooLarge");

    /// <summary>
    /// Shown when sending is asked before the library passes have all finished.
    /// </summary>
    public static string Support_WaitForDiagnostics => Get("Support_WaitForDiagnostics");

    /// <summary>
    /// The trailing suffix appended to a library's line when the pass was stopped before
    /// every one of the library's versions has been summarised, so the counts shown are
    /// whatever has been gathered so far rather than any library's whole version chain.
    /// </summary>
    public static string Support_Incomplete => Get("Support_Incomplete");

    /// <summary>
    /// The preview's heading above the files it names.
    /// </summary>
    public static string Support_PreviewHeader => Get("Support_PreviewHeader");

    /// <summary>
    /// Renders the "attached with a different name" line.
    /// </summary>
    public static string Support_KeyShownAs => Get("Support_KeyShownAs");

    /// <summary>
    /// Why the names differ from the files'.
    /// </summary>
    public static string Support_PreviewKeyNote => Get("Support_PreviewKeyNote");

    /// <summary>
    /// Where the attachments go and who may read them.
    /// </summary>
    public static string Support_SecurityNote => Get("Support_SecurityNote");

    /// <summary>
    /// The button that sends.
    /// </summary>
    public static string Support_Send => Get("Support_Send");

    /// <summary>
    /// The button that shuts the window, which is the one that abandons what was gathered.
    /// "Cancel" would read here as leaving rather than as abandoning, and the work stays on
    /// disk either way.
    /// </summary>
    public static string Support_Close => Get("Support_Close");

    /// <summary>
    /// The button that opens the viewer's own Bug report help page, where what to include
    /// with a report is set out for filling in by hand.
    /// </summary>
    public static string Support_Help => Get("Support_Help");

    /// <summary>
    /// The connecting line while the request is in flight.
    /// </summary>
    public static string Support_Sending => Get("Support_Sending");

    /// <summary>
    /// Renders the accepted line with its reference number.
    /// </summary>
    public static string Support_Sent => Get("Support_Sent");

    /// <summary>
    /// The accepted line when the number did not survive the reply.
    /// </summary>
    public static string Support_SentNoNumber => Get("Support_SentNoNumber");

    /// <summary>
    /// Shown when the service found the request itself malformed.
    /// </summary>
    public static string Support_BadRequest => Get("Support_BadRequest");

    /// <summary>
    /// The refusal that says the licence check did not hold.
    /// </summary>
    public static string Support_NotActivated => Get("Support_NotActivated");

    /// <summary>
    /// The refusal over the attachments' total size.
    /// </summary>
    public static string Support_TooLargeRefused => Get("Support_TooLargeRefused");

    /// <summary>
    /// The informational line over the service's limits.
    /// </summary>
    public static string Support_RateLimited => Get("Support_RateLimited");

    /// <summary>
    /// The line when the service could not be reached or did not reply.
    /// </summary>
    public static string Support_Unavailable => Get("Support_Unavailable");

    #endregion

    /// <summary>
    /// Looks a string up by name in the chosen culture, or gives the name itself when the
    /// resources do not hold it.
    /// </summary>
    private static string Get(string name)
    {
        // Culture is passed as it stands, null included. ResourceManager reads a null culture as
        // the thread's current UI culture, which is not the CurrentCulture that Counted falls back
        // to, so the two can differ when only one of them has been changed. A lookup that finds
        // nothing in the chosen culture falls back through its parents to the neutral resources.
        // Only when no level holds the key does GetString return null, and the key is then
        // returned as the text itself, so a string missing from the .resx shows on screen as, say,
        // "Command_Exit" rather than as blank. A key that exists but holds an empty value is
        // returned empty, not as its name. A resource stored under the key that is not a string
        // makes GetString throw an InvalidOperationException, which this method does not catch.
        return Manager.GetString(name, Culture) ?? name;
    }
}
