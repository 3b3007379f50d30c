using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PrineVik.App.Mvvm;
using PrineVik.App.Shell;
using PrineVik.Core.Syntax;
using PrineVik.Licensing;

namespace PrineVik.App.ViewModels;

/// <summary>One token class and the colour it renders in, which the user can overrule
/// without waiting for a theme of their own (ADR 0028).</summary>
public sealed class SyntaxColourOverride : ObservableObject
{
	private bool isOverridden;
	private string value;
	private string themeColour;

	public SyntaxColourOverride(TokenClass token, string themeColour)
	{
		ArgumentException.ThrowIfNullOrEmpty(themeColour);

		Token = token;
		// This defaults to the enum name but can be reassigned, so saved settings need not follow
		// a renamed member.
		SettingsKey = token.ToString();
		this.themeColour = themeColour;
		value = themeColour;
	}

	/// <summary>The token class being coloured.</summary>
	public TokenClass Token { get; }

	/// <summary>Its display name: the enum's name.</summary>
	public string Name => Token.ToString();

	public string SettingsKey { get; set; }

	/// <summary>The colour the active theme gives this token class.</summary>
	public string ThemeColour
	{
		get => themeColour;
		set => SetProperty(ref themeColour, value);
	}

	/// <summary>Whether this colour overrides the theme.</summary>
	public bool IsOverridden
	{
		get => isOverridden;
		set
		{
			if (!SetProperty(ref isOverridden, value))
			{
				return;
			}

			// Turning the override off returns the colour to the theme's.
			if (!value)
			{
				Value = ThemeColour;
			}
		}
	}

	/// <summary>The colour itself. Turning the override off resets it to the theme's.</summary>
	public string Value
	{
		get => value;
		// Null is stored as empty, so Value is never null for bindings.
		set => SetProperty(ref this.value, value ?? string.Empty);
	}
}

/// <summary>
/// One window's entry on the Windows page: its caption, and whether it has been put back.
/// </summary>
public sealed class ResetWindow : ObservableObject
{
	private bool wasReset;

	public ResetWindow(RememberedWindow window)
	{
		ArgumentNullException.ThrowIfNull(window);

		Window = window;
		Command = new RelayCommand(Reset);
	}

	/// <summary>The window this entry puts back.</summary>
	public RememberedWindow Window { get; }

	public RelayCommand Command { get; }

	/// <summary>The caption.</summary>
	public string Caption => wasReset
		? string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Strings.Options_WindowReset, Window.Caption)
		: string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Strings.Options_ResetWindow, Window.Caption);

	/// <summary>Whether this window has been put back.</summary>
	public bool WasReset => wasReset;

	private void Reset()
	{
		// Nothing stops Reset running again. The caption simply stays in its reset form.
		WindowMemory.Reset(Window);

		wasReset = true;
		Raise(nameof(WasReset));
		Raise(nameof(Caption));
	}
}

/// <summary>
/// The Report a problem page: what goes to support, shown before it is sent.
///
/// The report holds the subject and description the person writes, the address support
/// writes back to, facts about the product, and optionally the diagnostics of up to three
/// libraries. The licence key is never part of it.
/// </summary>
public sealed class ReportProblemViewModel : ObservableObject, IDisposable
{
	private readonly IAppLicence licence;
	private readonly ILibraryDiagnostics diagnostics;
	private readonly SupportProduct product;
	private readonly bool contactIsTheLicences;

	private string contact;
	private bool include;
	private string libraryNote;
	private string outcome;
	private bool showsContacts;
	private bool busy;
	private bool sent;
	private bool disposed;

	private string subject = string.Empty;
	private string description = string.Empty;
	private string? preview;
	private CancellationTokenSource running = new();

	/// <summary>Up to three libraries, each with where it currently stands.</summary>
	public ObservableCollection<LibraryEntry> Libraries { get; } = [];

	internal ReportProblemViewModel(
		IAppLicence licence,
		ILibraryDiagnostics diagnostics,
		string version,
		string? commit,
		string channel,
		string windows)
	{
		ArgumentNullException.ThrowIfNull(licence);
		ArgumentNullException.ThrowIfNull(diagnostics);

		this.licence = licence;
		this.diagnostics = diagnostics;

		LicenceDetails? details = licence.Status.Details;
		product = new SupportProduct(
			version,
			commit,
			channel,
			windows,
			Support.KindName(details?.Kind ?? LicenceKind.Trial));

		// A registered person is writing to support about their own licence, so the address
		// on the licence is the address. Otherwise the holder is used when it is a valid
		// address, and the person types one when it is not.
		string? licensed = details is null
			? null
			: details.Contact ?? (TrialEmail.IsValid(details.Holder)
				? details.Holder.Trim()
				: null);

		// This is fixed at construction. A licence that changes later does not unlock or lock the
		// address box.
		contactIsTheLicences = licensed is not null;
		contact = licensed ?? string.Empty;
		// Before any send, the direct addresses show only when support cannot be reached at all.
		showsContacts = !IsAvailable;

		// A library may be added or removed at any moment, and the report itself changes
		// with it, so the panel is told rather than left to ask.
		Libraries.CollectionChanged += (_, _) => RaiseReport();
	}

	public void Dispose()
	{
		if (disposed)
		{
			return;
		}

		disposed = true;

		// The window is gone, and any worker still being read is reported to nobody:
		// cancelling is what keeps a closed window from filling itself in afterwards.
		running.Cancel();
		running.Dispose();
	}

	/// <summary>
	/// Whether support can be reached at all: a valid licence from file that has been
	/// activated on a machine.
	/// </summary>
	public bool IsAvailable
	{
		get
		{
			LicenceStatus status = licence.Status;

			return status is { IsValid: true, Source: LicenceSource.Machine, Details.MachineId: not null };
		}
	}

	/// <summary>The opposite of IsAvailable, bound to the page's first note.</summary>
	public bool NeedsActivation => !IsAvailable;

	/// <summary>Text shown in place of the form when support is not available.</summary>
	public string NeedsLicence => Format(
		Resources.Strings.Support_NeedsLicence,
		"support@helpdesk.example",
		Portal.AbsoluteUri);

	/// <summary>The customer portal on the licence's support host.</summary>
	public Uri Portal => new($"https://{licence.SupportHost}/");

	/// <summary>Where the question goes, shown on the form itself.</summary>
	public string SupportAddress => "support@helpdesk.example";

	/// <summary>Where a vulnerability is reported instead.</summary>
	public string SecurityAddress => "security@helpdesk.example";

	/// <summary>Which address a vulnerability goes to, shown on the page itself rather than
	/// behind its own link, so support need not be mailed to ask.</summary>
	public string SecurityNote => Format(
		Resources.Strings.Support_SecurityNote,
		"security@helpdesk.example");

	/// <summary>The one-line subject the person is asked to write first.</summary>
	public string Subject
	{
		get => subject;
		set
		{
			if (SetProperty(ref subject, value ?? string.Empty))
			{
				RaiseReport();
			}
		}
	}

	/// <summary>What happened and what was expected instead.</summary>
	public string Description
	{
		get => description;
		set
		{
			if (SetProperty(ref description, value ?? string.Empty))
			{
				RaiseReport();
			}
		}
	}

	/// <summary>Where support writes back. Fixed when it is the licence's own address, and
	/// typed by the person otherwise.</summary>
	public string Contact
	{
		get => contact;
		set
		{
			// A licence address cannot be overwritten from the form. Setting the same text again
			// also raises nothing.
			if (contactIsTheLicences || !SetProperty(ref contact, value ?? string.Empty))
			{
				return;
			}

			Raise(nameof(ContactError));
			RaiseReport();
		}
	}

	/// <summary>Whether the address above is the licence's own, and so not for the person
	/// to type. Bound, so the two cases read as what they are rather than the same empty
	/// box.</summary>
	public bool ContactIsTheLicences => contactIsTheLicences;

	/// <summary>Said under the address: which it is, and why it is what it is.</summary>
	public string ContactNote => contactIsTheLicences
		? Format(Resources.Strings.Support_ContactNoteLicence, "support@helpdesk.example")
		: Resources.Strings.Support_ContactNote;

	/// <summary>Why the address above cannot be sent, said before the button is. Empty
	/// while it is blank or valid.</summary>
	public string? ContactError =>
		contact.Trim().Length > 0 && !TrialEmail.IsValid(contact)
			? Resources.Strings.Support_ContactInvalid
			: null;

	/// <summary>
	/// The facts the report adds about the product itself, shown apart from the libraries'
	/// diagnostics and before them.
	/// </summary>
	public IReadOnlyList<Fact> Facts =>
	[
		new Fact(Resources.Strings.Support_FactVersion, product.Version),
		new Fact(Resources.Strings.Support_FactCommit, product.Commit ?? Resources.Strings.Support_FactNoCommit),
		new Fact(Resources.Strings.Support_FactChannel, product.Channel),
		new Fact(Resources.Strings.Support_FactWindows, product.Windows),
		new Fact(Resources.Strings.Support_FactLicence, product.LicenceKind),
	];

	/// <summary>A fact to show on its own line, in the order they are built rather than
	/// sorted, which is the order they appear in the report itself.</summary>
	public sealed record Fact(string Label, string Value);

	/// <summary>Whether library diagnostics accompany the report at all. Off, the report is
	/// the subject and description alone.</summary>
	public bool IncludeDiagnostics
	{
		get => include;
		set
		{
			if (!SetProperty(ref include, value))
			{
				return;
			}

			Raise(nameof(CanAddLibrary));
			RaiseReport();
		}
	}

	/// <summary>Whether another library can be asked about, up to three.</summary>
	public bool CanAddLibrary => IsAvailable && include && !sent && !busy && Libraries.Count < 3;

	/// <summary>Whether any library is still being checked, which holds the report back.</summary>
	public bool IsRunningDiagnostics => Libraries.Any(l => l.IsRunning);

	/// <summary>Said when an add is refused because there are already three libraries.</summary>
	public string? LibraryNote
	{
		get => libraryNote;
		private set => SetProperty(ref libraryNote, value);
	}

	/// <summary>
	/// Asks a library about itself. The check is started in the background and its result
	/// is put in when it finishes; the report refuses to send until it has.
	/// </summary>
	public async Task AddLibraryAsync(string path)
	{
		ArgumentException.ThrowIfNullOrEmpty(path);

		if (!CanAddLibrary)
		{
			// Only the count limit gets an explanation. Refusals because diagnostics are off, a
			// report is sent or pending, or support is unavailable stay silent.
			if (Libraries.Count >= 3)
			{
				LibraryNote = Resources.Strings.Support_TooMany;
			}

			return;
		}

		// The same path differing only in case is treated as already listed, and adding it is
		// silently ignored.
		if (Libraries.Any(l => string.Equals(l.Path, path, StringComparison.OrdinalIgnoreCase)))
		{
			return;
		}

		LibraryNote = null;

		// Listed first, so the person sees what they added rather than the button sitting
		// there as though nothing happened; the state follows when the check answers.
		LibraryEntry entry = new(path, Resources.Strings.Support_LibraryRunning);
		Libraries.Add(entry);
		RaiseDiagnostics();

		// This is read after the entry is listed. A StopDiagnostics between the two cannot reach
		// this check, which takes the fresh source.
		CancellationToken cancel = running.Token;

		// The token is captured before the await, so a StopDiagnostics while this check runs
		// cancels this check and leaves later ones on the new source. CancellationToken.None lets
		// the run itself decide how a cancellation ends, and it reports that through Problem
		// rather than by throwing here.
		DiagnosticsRun run = await Task.Run(() => diagnostics.RunAsync(path, cancel), CancellationToken.None);
		// After Dispose the entry and the bindings are left alone. A check that answers after
		// StopDiagnostics still gets its state filled in, with the Canceled sentence.
		if (disposed)
		{
			return;
		}

		entry.IsRunning = false;
		entry.Diagnostics = run.Diagnostics;
		entry.State = run.Problem switch
		{
			DiagnosticsProblem.None => Resources.Strings.Support_LibraryDone,
			DiagnosticsProblem.ToolMissing => Format(Resources.Strings.Support_LibraryToolMissing, "prinevik-ci.exe"),
			// One sentence per reason.
			DiagnosticsProblem.TimedOut => Resources.Strings.Support_LibraryTimedOut,
			DiagnosticsProblem.Canceled => Resources.Strings.Support_LibraryCanceled,
			_ => Resources.Strings.Support_LibraryFailed,
		};

		RaiseDiagnostics();
	}

	/// <summary>
	/// Cancels every check that has not answered, and renews the token so the libraries
	/// added afterwards can still be asked about.
	/// </summary>
	public void StopDiagnostics()
	{
		// Checks already waiting keep the old token, so cancelling before renewing is what reaches
		// them. Disposing the old source does not disturb the tokens they already hold.
		running.Cancel();
		running.Dispose();

		running = new CancellationTokenSource();
	}

	/// <summary>Removes one of the libraries. Only while nothing has been sent and nothing
	/// is pending.</summary>
	public void RemoveLibrary(LibraryEntry entry)
	{
		if (sent || busy)
		{
			return;
		}

		// An entry not in the list is ignored by Remove, but the note is still cleared.
		Libraries.Remove(entry);
		LibraryNote = null;

		RaiseDiagnostics();
	}

	private void RaiseDiagnostics()
	{
		Raise(nameof(IsRunningDiagnostics));
		Raise(nameof(CanAddLibrary));
		RaiseReport();
	}

	/// <summary>One library on its way to, or in, the report.</summary>
	public sealed class LibraryEntry : ObservableObject
	{
		private string state;
		private bool running;

		internal LibraryEntry(string path, string state)
		{
			Path = path;
			this.state = state;
			running = true;
		}

		/// <summary>Its path, as the person browsed to it.</summary>
		public string Path { get; }

		/// <summary>Its name without the directory, which is what is readable in a list of
		/// several.</summary>
		public string Name => System.IO.Path.GetFileName(Path.TrimEnd('\\', '/'));

		/// <summary>Where its check stands, as shown beside it.</summary>
		public string State
		{
			get => state;
			internal set => SetProperty(ref state, value);
		}

		/// <summary>Whether it is still being checked.</summary>
		public bool IsRunning
		{
			get => running;
			internal set => SetProperty(ref running, value);
		}

		/// <summary>What the report includes for it; null while the check has not answered,
		/// which is what keeps this library out of the report.</summary>
		internal SupportDiagnostics? Diagnostics { get; set; }
	}

	/// <summary>
	/// The report exactly as it stands, which is what sending it sends.
	///
	/// Only libraries whose check returned diagnostics are included, and none at all while
	/// diagnostics are off.
	/// </summary>
	internal SupportReport Report
	{
		get
		{
			// The contact is trimmed here but validated untrimmed in IsComplete and ContactError.
			string address = contact.Trim();
			string head = Clean(subject);
			string body = description;

			// Entries whose check has not answered have null diagnostics and are skipped, so a
			// report is never built with a half-finished library.
			IReadOnlyList<SupportDiagnostics> databases = include
				? Libraries.Where(l => l.Diagnostics is not null).Select(l => l.Diagnostics!).ToArray()
				: [];

			return new SupportReport(address, head, body, product, databases);
		}
	}

	/// <summary>
	/// What the report shows of the licence key instead of the key.
	/// </summary>
	public string KeyShownAs => Resources.Strings.Support_KeyShownAs;

	/// <summary>
	/// The report as it will be sent, word for word, with <see cref="KeyShownAs"/> where the
	/// key would be. Built when first asked for and kept until the report changes; empty
	/// while support is not available.
	/// </summary>
	public string Preview
	{
		get
		{
			// The kept preview is cleared by RaiseReport, so every change to subject, description,
			// contact, diagnostics or the library list rebuilds it on the next read. A null from
			// the licence becomes an empty string, and the empty string is kept too.
			return preview ??= IsAvailable
				? licence.ReportPreview(Report, KeyShownAs) ?? string.Empty
				: string.Empty;
		}
	}

	/// <summary>Said over the preview's own scroll area: what stands where a key would be.
	/// The text itself is the thing being judged, so nothing else is added around it.</summary>
	public string PreviewNote => Format(Resources.Strings.Support_PreviewKeyNote, KeyShownAs);

	/// <summary>
	/// Whether the report is too large to send, shown rather than found out after Send is
	/// pressed. The key marker is left out of the count, and an allowance of 256 bytes is
	/// added to it.
	/// </summary>
	public bool IsTooLarge
	{
		// Worked example: a preview of 524,000 bytes with a 20-byte key marker counts as 524,000 -
		// 20 + 256 = 524,236, which exceeds 524,288 only once the preview passes 524,052 bytes.
		get => Encoding.UTF8.GetByteCount(Preview) - Encoding.UTF8.GetByteCount(KeyShownAs) + 256 > 524288;
	}

	/// <summary>
	/// Said above the button while it cannot be pressed and a reason is worth giving.
	/// </summary>
	public string? Hint => IsAvailable && !sent && !busy
		? IsTooLarge
			? Resources.Strings.Support_TooLarge
			: IsRunningDiagnostics
				? Resources.Strings.Support_WaitForDiagnostics
				: IsComplete
					? null
					: Resources.Strings.Support_Incomplete
		: null;

	/// <summary>
	/// The subject is checked after Clean, which is the same form the report carries. The
	/// description is checked as typed.
	/// </summary>
	private bool IsComplete => Support.IsValidSubject(Clean(subject))
		&& Support.IsValidDescription(description)
		&& TrialEmail.IsValid(contact);

	public bool CanSend => IsAvailable && IsComplete && !busy && !sent && !IsRunningDiagnostics && !IsTooLarge;

	/// <summary>
	/// Whether the form can be changed at all. A sent report is the one the person was
	/// shown, so editing after it went would leave a "sent" message describing something
	/// else; it takes another Report a problem to say anything differently.
	/// </summary>
	public bool CanEdit => IsAvailable && !busy && !sent;

	/// <summary>True while the send is in flight, which keeps Send disabled.</summary>
	public bool IsBusy
	{
		get => busy;
		private set
		{
			if (!SetProperty(ref busy, value))
			{
				return;
			}

			RaiseState();
		}
	}

	/// <summary>
	/// What came of the send, announced so a screen reader says it without the person
	/// having to look: this is text that appears after a network call finishes, which is
	/// exactly the change nobody is told about otherwise.
	/// </summary>
	public string? Outcome
	{
		get => outcome;
		private set => SetProperty(ref outcome, value);
	}

	/// <summary>Whether the outcome is one the direct contacts matter for.</summary>
	public bool ShowsContacts
	{
		get => showsContacts;
		private set => SetProperty(ref showsContacts, value);
	}

	public async Task SendAsync()
	{
		if (!CanSend)
		{
			return;
		}

		// The report is taken once before the send, so the contact named in the outcome is the one
		// that was sent even if the bindings change meanwhile.
		SupportReport report = Report;

		IsBusy = true;
		Outcome = Resources.Strings.Support_Sending;

		SupportResult result;

		try
		{
			// An exception from the send still clears IsBusy in the finally, but it skips the
			// outcome below, so Outcome stays on the sending text.
			result = await licence.SendReportAsync(report);
		}
		finally
		{
			IsBusy = false;
		}

		// Only an accepted report blocks a second one: a refused one and an unreachable
		// service both leave the person free to try again, and to change something first.
		if (result.Outcome == SupportOutcome.Sent)
		{
			// This is set before the outcome and RaiseState, so CanSend, CanEdit and CanAddLibrary
			// all turn off in the same notification.
			sent = true;
		}

		Outcome = result.Outcome switch
		{
			SupportOutcome.Sent when result.Ticket is not null
				=> Format(Resources.Strings.Support_Sent, result.Ticket, report.Contact),
			SupportOutcome.Sent => Format(Resources.Strings.Support_SentNoNumber, report.Contact),
			SupportOutcome.BadRequest => Resources.Strings.Support_BadRequest,
			SupportOutcome.NotActivated => Format(Resources.Strings.Support_NotActivated, "support@helpdesk.example"),
			SupportOutcome.TooLarge => Resources.Strings.Support_TooLargeRefused,
			SupportOutcome.RateLimited => Format(Resources.Strings.Support_RateLimited, "support@helpdesk.example"),
			_ => Format(Resources.Strings.Support_Unavailable, "support@helpdesk.example"),
		};

		// The direct addresses are for when the service cannot be reached or will not take
		// a report from this machine at all.
		ShowsContacts = result.Outcome is SupportOutcome.NotActivated or SupportOutcome.RateLimited
			or SupportOutcome.Unavailable;

		RaiseState();
	}

	// Anything that changes the report drops the kept preview and tells the bindings.
	private void RaiseReport()
	{
		// Clearing the kept preview first means the raised Preview and IsTooLarge are recomputed
		// rather than served stale.
		preview = null;

		Raise(nameof(Preview));
		Raise(nameof(IsTooLarge));
		RaiseState();
	}

	private void RaiseState()
	{
		Raise(nameof(CanSend));
		Raise(nameof(CanEdit));
		Raise(nameof(CanAddLibrary));
		Raise(nameof(Hint));
	}

	// Control characters are not printable, so one of them in a heading is a mistake
	// rather than a way to write it: each becomes a space.
	private static string Clean(string text) => new string([.. text
		.Select(c => char.IsControl(c) ? ' ' : c)]).Trim();

	/// <summary>
	/// Current culture is used because these strings are shown to the person rather than parsed.
	/// </summary>
	private static string Format(string format, params object[] arguments) =>
		string.Format(System.Globalization.CultureInfo.CurrentCulture, format, arguments);
}
