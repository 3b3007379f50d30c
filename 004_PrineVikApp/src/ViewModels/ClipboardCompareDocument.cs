using System;
using System.Globalization;
using System.Windows;
using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.Core.Settings;

namespace PrineVik.App.ViewModels;

/// <summary>
/// A pasted text compare: the old and the new text are pasted on demand from the clipboard,
/// and no file is read.
/// </summary>
public sealed class ClipboardCompareDocument : LineCompareDocument {
	/// <summary>Creates an empty clipboard compare.</summary>
	public ClipboardCompareDocument(PrineVikSettings settings) : base(settings, null, null, "text") {
		Title = Strings.ClipboardCompare_Title;
		StatusText = Strings.ClipboardCompare_Prompt;
		PasteOldCommand = new RelayCommand(() => PasteFromClipboard(Side.Old));
		PasteNewCommand = new RelayCommand(() => PasteFromClipboard(Side.New));
	}

	/// <inheritdoc />
	public override string IconKey => "Icon.ClipboardCompare";

	/// <inheritdoc />
	public override string HelpTopic => "clipboard-compare";

	/// <summary>Pastes the old text from the clipboard.</summary>
	public RelayCommand PasteOldCommand { get; }

	/// <summary>Pastes the new text from the clipboard.</summary>
	public RelayCommand PasteNewCommand { get; }

	/// <summary>
	/// Sets one side of the compare to the given text and runs the compare. With
	/// <see cref="Side.Next"/> the text goes to whichever side is still empty — the old one
	/// first.
	/// </summary>
	/// <exception cref="ArgumentNullException"><paramref name="text"/> is <see langword="null"/>.</exception>
	public void Paste(string text, Side side = Side.Next) {
		ArgumentNullException.ThrowIfNull(text);
		// For Next, with both sides empty or both filled, the old side is chosen; with only the
		// old filled, the new one. For example, a third paste replaces the old text and keeps the
		// new.
		Side target = side is Side.Old or Side.New
			? side
			: OldText.Length == 0 ? Side.Old : NewText.Length == 0 ? Side.New : Side.Old;
		if (target == Side.Old) {
			OldText = text;
		} else {
			NewText = text;
		}
		// The compare runs after each paste, even while one side is still empty.
		Compare();
		// The paste message is shown only while a side is still empty; once both are filled the
		// compare's own status is kept.
		if (OldText.Length == 0 || NewText.Length == 0) {
			StatusText = string.Format(CultureInfo.CurrentCulture, Strings.ClipboardCompare_Pasted,
				target == Side.Old ? Strings.LineCompare_Old : Strings.LineCompare_New);
		}
	}

	/// <summary>Pastes the clipboard text; reports an empty or unreadable clipboard instead.</summary>
	public void PasteFromClipboard(Side side = Side.Next) {
		try {
			// A clipboard with no text sets the status and leaves both sides as they are.
			if (!Clipboard.ContainsText()) {
				StatusText = Strings.ClipboardCompare_Empty;
				return;
			}
			// An empty clipboard text still goes through Paste and can clear a side.
			Paste(Clipboard.GetText(), side);
		} catch (System.Runtime.InteropServices.COMException) {
			// Another program holds the clipboard; the user tries again.
			StatusText = Strings.ClipboardCompare_Unavailable;
		}
	}

	/// <summary>Which side a paste fills.</summary>
	public enum Side {
		/// <summary>The old side, or the new one if the old is already filled.</summary>
		Next,

		/// <summary>The old side.</summary>
		Old,

		/// <summary>The new side.</summary>
		New,
	}
}
