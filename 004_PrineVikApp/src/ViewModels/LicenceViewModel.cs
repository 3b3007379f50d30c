namespace PrineVik.App.ViewModels;

using PrineVik.App.Mvvm;
using PrineVik.App.Resources;
using PrineVik.App.Shell;
using PrineVik.Licensing;

/// <summary>
/// The licence window: what is on this machine, trial or key entry, approving the
/// terms, and the methods a commercial key needs (deactivate, check now).
/// </summary>
public sealed partial class LicenceViewModel : ObservableObject, IDisposable
{
    private const string Contact = "info@vendor.example";

    private readonly IAppLicence _licence;
    private readonly Func<string, bool> _ask;
    private readonly TimeProvider _clock;
    private Panel _panel;
    private LicenceTerms? _terms;
    private bool _termsAsked;
    private TermsApproval? _approval;
    private string _email = string.Empty, _firstName = string.Empty, _lastName = string.Empty, _company = string.Empty;
    private string? _country;
    private bool _acceptTerms, _consent;
    private DateTimeOffset? _acceptedAt;
    private string _key = string.Empty, _label = string.Empty;
    private bool _approveClauses;
    private DateTimeOffset? _approvedAt;
    private string? _outcome;
    private bool _busy;
    private bool _disposed;

    /// <summary>What the window is showing: its actions, or one of the two steps of a choice.</summary>
    public enum Panel
    {
        Actions,
        Trial,
        Key,
        Approval,
    }

    internal LicenceViewModel(
        IAppLicence licence,
        Func<string, bool> ask,
        TimeProvider? clock = null,
        LicenceTerms? termsToApprove = null)
    {
        ArgumentNullException.ThrowIfNull(licence);
        ArgumentNullException.ThrowIfNull(ask);
        _licence = licence;
        _ask = ask;
        _clock = clock ?? TimeProvider.System;
        _approval = licence.Approval;
        if (termsToApprove is not null)
        {
            _terms = termsToApprove;
            // Terms handed in are treated as already fetched, so OpenedAsync and ActivateAsync do
            // not fetch them a second time.
            _termsAsked = true;
            _panel = Panel.Approval;
        }
        else
        {
            // With no licence here and no trial on offer, entering a key is the only thing left to
            // do, so the window opens straight on the key panel.
            _panel = !IsValid && !OffersTrial ? Panel.Key : Panel.Actions;
        }
        // Dispose unsubscribes this handler. Without that, the licence would keep the window alive
        // and keep raising its properties after it has closed.
        licence.Changed += OnLicenceChanged;
    }

    private void OnLicenceChanged(object? sender, EventArgs e) => Refresh();

    /// <summary>
    /// Stop listening and drop the key that was typed, which is a secret.
    /// </summary>
    public void Dispose()
    {
        // Dispose may be called more than once, and only the first call does anything.
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        _licence.Changed -= OnLicenceChanged;
        // The key is cleared after _disposed is set, so the raised CanActivate is false and
        // Refresh stays quiet.
        LicenceKey = string.Empty;
    }

    // ---- the licence on this machine ---------------------------------------

    private LicenceStatus Status => _licence.Status;

    private LicenceDetails? Details => Status.Details;

    /// <summary>True when some licence is on this machine right now.</summary>
    public bool IsValid => Status.IsValid;

    /// <summary>True when the licence on this machine is a trial.</summary>
    public bool IsTrial => Details?.Kind == LicenceKind.Trial;

    /// <summary>What the licence on this machine is, said plainly.</summary>
    public string Headline => Status.State switch
    {
        LicenceState.Valid => IsTrial ? Strings.Licence_StateTrial : Strings.Licence_StateValid,
        LicenceState.None => Strings.Licence_StateNone,
        LicenceState.Expired => IsTrial ? TrialRunOut() : RunOut(),
        LicenceState.Suspended => Strings.Licence_StateSuspended,
        LicenceState.Moved when Status.MovedTo is { } host => Format(Strings.Licence_StateMovedTo, host),
        LicenceState.Moved => Strings.Licence_StateMoved,
        LicenceState.Unverified => Strings.Licence_StateUnverified,
        _ => Status.Problem switch
        {
            LicenceProblem.IssuedInFuture => Strings.Licence_StateClock,
            LicenceProblem.OtherMachine => Strings.Licence_StateOtherMachine,
            _ => Strings.Licence_StateInvalid,
        },
    };

    private string RunOut() => Details?.Expiry is { } expiry ? Format(Strings.Licence_StateExpired, Date(expiry)) : Strings.Licence_StateExpiredUndated;

    private string TrialRunOut() =>
        Details?.Expiry is { } expiry ? Format(Strings.Licence_StateTrialExpired, Date(expiry)) : Strings.Licence_StateTrialExpiredUndated;

    /// <summary>Who the licence covers; null when that is not given.</summary>
    public string? Holder
    {
        get
        {
            var holder = Details?.Holder;
            // An empty holder is treated like a missing one, so the label over it can be hidden.
            return holder is { Length: > 0 } ? holder : null;
        }
    }

    /// <summary>The heading over <see cref="Holder"/>, which differs for a trial.</summary>
    public string HolderLabel => IsTrial ? Strings.Licence_StartedWithLabel : Strings.Licence_HolderLabel;

    /// <summary>The heading over <see cref="Expires"/> - a trial ends, a licence runs out on.</summary>
    public string ExpiresLabel => IsTrial ? Strings.Licence_TrialEndsLabel : Strings.Licence_ExpiresLabel;

    /// <summary>What kind of licence it is, in words.</summary>
    public string? Kind => Details?.Kind switch
    {
        null => null,
        LicenceKind.Subscription => Strings.Licence_KindSubscription,
        LicenceKind.Trial => Strings.Licence_KindTrial,
        LicenceKind.Internal => Strings.Licence_KindInternal,
        LicenceKind.Beta when Details.Expiry is { } expiry => Format(Strings.Licence_KindBeta, Date(expiry)),
        LicenceKind.Beta => Strings.Licence_KindBetaUndated,
        LicenceKind.Ci => Strings.Licence_KindCi,
        _ => Strings.Licence_KindUnknown,
    };

    /// <summary>The date it runs out on, with the days left while a trial is valid.</summary>
    public string? Expires
    {
        get
        {
            if (Details?.Expiry is not { } expiry)
            {
                return null;
            }
            // An expired trial or any other kind of licence shows just the date, with no count of
            // days left.
            if (!IsTrial || !IsValid)
            {
                return Date(expiry);
            }
            var localNow = _clock.GetLocalNow();
            // Days are counted between local calendar dates, not between instants. For example, an
            // expiry at 01:00 on the 12th, seen at 23:00 on the 10th, gives 2 days even though
            // only 26 hours remain.
            var local = TimeZoneInfo.ConvertTime(expiry, _clock.LocalTimeZone).Date;
            var days = (local - localNow.Date).Days;
            // Zero days, or fewer, still shows the last-day wording as long as the trial counts as
            // valid.
            return days > 0
                ? Format(Strings.Licence_DaysLeft, Date(expiry), Strings.Counted(days, Strings.Count_DaysLeft_One, Strings.Count_DaysLeft))
                : Format(Strings.Licence_LastDay, Date(expiry));
        }
    }

    /// <summary>The machine a key is activated on, with when it was issued and how long it holds.</summary>
    public string? Machine
    {
        get
        {
            // Only a licence activated with a key has a machine, so a trial or no licence gives
            // null.
            if (Details is not { MachineId: not null } details)
            {
                return null;
            }
            return Format(
                Strings.Licence_MachineVerified,
                details.MachineLabel ?? Strings.Licence_NoLabel,
                Moment(details.Issued),
                details.ValidUntil is { } until ? Moment(until) : string.Empty);
        }
    }

    /// <summary>The host of the licensing service.</summary>
    public string? Service => _licence.ServiceHost;

    /// <summary>The note explaining the greyed-out actions; null when there is nothing to explain.</summary>
    public string? CiNote => _licence.CiLicenceGiven ? Strings.Licence_CiNote : null;

    // ---- choosing what to do -----------------------------------------------

    /// <summary>True when a trial can still be started here.</summary>
    public bool OffersTrial => Status.State == LicenceState.None && !_licence.CiLicenceGiven;

    /// <summary>True when a key can be entered here.</summary>
    public bool OffersKey => !IsValid || IsTrial;

    /// <summary>True when more licences can be bought from here.</summary>
    public bool OffersBuy => !IsValid || IsTrial;

    /// <summary>The shop page.</summary>
    public Uri BuyPage => Shop.BuyPage;

    /// <summary>Shows either step of a choice.</summary>
    public Panel Showing
    {
        get => _panel;
        private set
        {
            // SetProperty returns false when the value is unchanged, and nothing is re-raised
            // then.
            if (!SetProperty(ref _panel, value))
            {
                return;
            }
            // Approval is needed on either step and on its own, and a trial also
            // needs the contact details - so the decisions derived from those
            // each apply in several panels.
            RaiseTerms();
        }
    }

    /// <summary>Goes to entering a key, fetches the terms behind <see cref="NeedsApproval"/> and clears the last answer.</summary>
    public async Task ChooseKeyAsync()
    {
        if (!OffersKey || IsBusy)
        {
            return;
        }
        Outcome = null;
        // The panel must already be Key before OpenedAsync runs, since that method checks _panel.
        Showing = Panel.Key;
        await OpenedAsync();
    }

    /// <summary>Fetches the terms when the key panel is showing and they have not been asked for yet.</summary>
    public async Task OpenedAsync()
    {
        // The IsBusy check keeps a second fetch from starting while one is in flight.
        if (_panel == Panel.Key && !_termsAsked && !IsBusy)
        {
            await LoadTermsAsync(forTrial: false);
        }
    }

    /// <summary>Backs out of the trial.</summary>
    public void CloseTrial()
    {
        if (_panel != Panel.Trial)
        {
            return;
        }
        Outcome = null;
        Showing = Panel.Actions;
    }

    /// <summary>
    /// Goes to starting a trial, fetching the terms when they are not here yet.
    /// </summary>
    public async Task ChooseTrialAsync()
    {
        if (!OffersTrial || IsBusy)
        {
            return;
        }
        Outcome = null;
        Showing = Panel.Trial;
        // Terms already fetched for the key panel or the approval panel are reused.
        if (_terms is null)
        {
            await LoadTermsAsync(forTrial: true);
        }
    }

    private async Task LoadTermsAsync(bool forTrial)
    {
        IsBusy = true;
        Outcome = Strings.Licence_Working;
        try
        {
            Terms = await _licence.TermsAsync();
            // This is marked as asked even when the service returned nothing, so opening the key
            // panel does not fetch again.
            _termsAsked = true;
            // Only a trial cannot go ahead without terms, so only a trial reports the service as
            // unreachable here.
            Outcome = Terms is null && forTrial ? Format(Strings.Licence_TrialUnreachable, Contact) : null;
        }
        finally
        {
            IsBusy = false;
            // This is raised in the finally block as well, because IsBusy and Terms may not
            // change, and then nothing else would re-raise the decisions.
            RaiseTerms();
        }
    }

    // The decisions that combine the licence, the terms and what was ticked.

    private void RaiseTerms()
    {
        foreach (var name in new[]
                 {
                     nameof(ShowsActivation),
                     nameof(ShowsTrial),
                     nameof(ShowsApproval),
                     nameof(ShowsKeyApproval),
                     nameof(ShowsApprovalPrompt),
                     nameof(ShowsTermsLinks),
                     nameof(ShowsApprovalRecordNote),
                     nameof(ApprovalPrompt),
                     nameof(CanActivate),
                     nameof(CanStartTrial),
                     nameof(CanApprove),
                     nameof(NeedsApproval),
                 })
        {
            Raise(name);
        }
    }

    /// <summary>True while a trial is being chosen and there is something to show.</summary>
    public bool ShowsTrial => !_disposed && _panel == Panel.Trial && OffersTrial && _terms is not null;

    // ---- the terms a trial is taken on -------------------------------------

    /// <summary>What <see cref="ConsentText"/> and <see cref="NoticeText"/> are read from.</summary>
    public LicenceTerms? Terms
    {
        get => _terms;
        private set
        {
            if (!SetProperty(ref _terms, value))
            {
                return;
            }
            Raise(nameof(ConsentText));
            Raise(nameof(NoticeText));
            Raise(nameof(Countries));
            Raise(nameof(ApprovalText));
            Raise(nameof(Clauses));
            RaiseTerms();
        }
    }

    /// <summary>The consent wording; null when the licensing service could not be reached.</summary>
    public string? ConsentText => _terms?.ConsentText;

    /// <summary>The notice wording; null when the licensing service could not be reached.</summary>
    public string? NoticeText => _terms?.NoticeText;

    /// <summary>The supported countries; empty when they could not be reached.</summary>
    public IReadOnlyList<TrialCountry> Countries => _terms?.Countries ?? Array.Empty<TrialCountry>();

    /// <summary>The approval paragraph, above the numbered clauses; null when the terms could not be reached.</summary>
    public string? ApprovalText => _terms?.ApprovalText;

    /// <summary>The numbered clauses being approved, in order, as "1. Title" lines; empty when the terms could not be reached.</summary>
    public IReadOnlyList<string> Clauses => _terms?.Clauses.Select(c => Format(Strings.Licence_Clause, c.Number, c.Title)).ToList() ?? [];

    // ---- the terms again: a terms version changed after this licence was taken

    /// <summary>True when the terms on offer are not the version already approved.</summary>
    public bool NeedsApproval => _terms is { } terms && _approval?.TermsVersion != terms.TermsVersion;

    /// <summary>True when both ticks are given: the terms accepted and the clauses approved.</summary>
    public bool ApprovalGiven => _acceptedAt is not null && _approvedAt is not null;

    /// <summary>True on the page where the change is put to the licensee, and on a trial or activation waiting for that change to be approved first.</summary>
    public bool ShowsApproval => !_disposed && NeedsApproval && (ShowsTrial || ShowsActivation || _panel == Panel.Approval);

    /// <summary>True on an activation waiting for the change to be approved first; a trial carries both checks at once instead.</summary>
    public bool ShowsKeyApproval => ShowsApproval && !ShowsTrial;

    /// <summary>True on the page where nothing is being taken and only the change is being approved.</summary>
    public bool ShowsApprovalPrompt => !_disposed && _panel == Panel.Approval && _terms is not null;

    /// <summary>The change, stated: what is being approved, above the paragraph and the numbered clauses it covers.</summary>
    public string? ApprovalPrompt => _terms is { } terms ? Format(Strings.Licence_TermsNewVersion, terms.TermsVersion) : null;

    /// <summary>True when the note under the approval tick is shown on its own, outside a trial.</summary>
    public bool ShowsApprovalRecordNote => ShowsApproval && !ShowsTrial;

    /// <summary>True when there is terms wording to link: the panels that show a tick leading to it.</summary>
    public bool ShowsTermsLinks => ShowsTrial || ShowsApproval;

    /// <summary>Whether the terms are accepted; the moment it is ticked is noted.</summary>
    public bool AcceptTerms
    {
        get => _acceptTerms;
        set
        {
            if (!SetProperty(ref _acceptTerms, value))
            {
                return;
            }
            // Unticking clears the noted moment, so an approval is always dated by the latest tick
            // and never by an earlier one.
            _acceptedAt = value ? _clock.GetUtcNow() : null;
            RaiseTerms();
        }
    }

    /// <summary>Whether the numbered clauses are approved; the moment it is ticked is noted.</summary>
    public bool ApproveClauses
    {
        get => _approveClauses;
        set
        {
            if (!SetProperty(ref _approveClauses, value))
            {
                return;
            }
            _approvedAt = value ? _clock.GetUtcNow() : null;
            RaiseTerms();
        }
    }

    /// <summary>What action would be taken with these terms, if any is being taken with them.</summary>
    private TermsApproval? CurrentApproval =>
        _terms is { } terms
            ? NeedsApproval
                ? ApprovalGiven ? new(terms.TermsVersion, _acceptedAt!.Value, _approvedAt!.Value) : null
                : _approval
            : null;

    /// <summary>
    /// Drops the ticks, so that terms that changed need a fresh decision.
    /// </summary>
    private void ForgetTicks()
    {
        AcceptTerms = false;
        ApproveClauses = false;
    }

    // ---- a trial -----------------------------------------------------------

    /// <summary>The email address the trial would be issued to.</summary>
    public string Email
    {
        get => _email;
        set
        {
            if (SetProperty(ref _email, value ?? string.Empty))
            {
                Raise(nameof(CanStartTrial));
            }
        }
    }

    /// <summary>The first name the trial would be in.</summary>
    public string FirstName
    {
        get => _firstName;
        set
        {
            if (SetProperty(ref _firstName, value ?? string.Empty))
            {
                Raise(nameof(CanStartTrial));
            }
        }
    }

    /// <summary>The last name the trial would be in.</summary>
    public string LastName
    {
        get => _lastName;
        set
        {
            if (SetProperty(ref _lastName, value ?? string.Empty))
            {
                Raise(nameof(CanStartTrial));
            }
        }
    }

    /// <summary>The company the trial would be in.</summary>
    public string Company
    {
        get => _company;
        set
        {
            if (SetProperty(ref _company, value ?? string.Empty))
            {
                Raise(nameof(CanStartTrial));
            }
        }
    }

    /// <summary>The country the trial would be in, one of <see cref="Countries"/>.</summary>
    public string? Country
    {
        get => _country;
        set
        {
            if (SetProperty(ref _country, value))
            {
                Raise(nameof(CanStartTrial));
            }
        }
    }

    /// <summary>
    /// This stays null until terms are here, because the details are checked against them, for
    /// example against the countries they list.
    /// </summary>
    private TrialDetails? GivenDetails =>
        _terms is null
            ? null
            : new TrialDetails(_firstName, _lastName, _company, _country ?? string.Empty).Checked(_terms);

    /// <summary>Whether the consent wording has been agreed to.</summary>
    public bool Consent
    {
        get => _consent;
        set => SetProperty(ref _consent, value);
    }

    /// <summary>True when the trial can be started.</summary>
    public bool CanStartTrial => ShowsTrial && !IsBusy && CurrentApproval is not null && TrialEmail.IsValid(_email) && GivenDetails is not null;

    /// <summary>Asks the licensing service for a trial licence.</summary>
    public async Task StartTrialAsync()
    {
        if (!CanStartTrial
            || _terms is not { } terms
            || CurrentApproval is not { } approval
            || GivenDetails is not { } details)
        {
            return;
        }
        IsBusy = true;
        Outcome = Strings.Licence_Working;
        TrialResult result;
        try
        {
            result = await _licence.StartTrialAsync(Email, details, terms, approval, Consent);
        }
        finally
        {
            IsBusy = false;
            // This is re-read in the finally block so that NeedsApproval reflects whatever the
            // licence recorded, even when the call throws.
            _approval = _licence.Approval;
        }
        if (result.Outcome == TrialOutcome.TermsOutdated)
        {
            // The ticks were given for the old terms; the new ones are fetched and
            // need a fresh decision.
            ForgetTicks();
            // Clearing Terms first makes ShowsTrial false while the fetch is in flight, so the old
            // wording cannot be ticked again.
            Terms = null;
            await LoadTermsAsync(forTrial: true);
            // When the fetch fails, LoadTermsAsync has already set the unreachable message, and it
            // is kept.
            if (Terms is not null)
            {
                Outcome = Strings.Licence_TrialTermsChanged;
            }
            Refresh();
            return;
        }
        var signalled = result.Outcome switch
        {
            TrialOutcome.Started => result.Status.Details?.Expiry is { } ends
                ? Format(Strings.Licence_TrialStarted, Date(ends))
                : Strings.Licence_TrialStartedUndated,
            TrialOutcome.InvalidEmail => Strings.Licence_TrialInvalidEmail,
            TrialOutcome.InvalidDetails => Strings.Licence_TrialInvalidDetails,
            TrialOutcome.EmailUsed => Format(Strings.Licence_TrialEmailUsed, Contact),
            TrialOutcome.MachineUsed => Format(Strings.Licence_TrialMachineUsed, Contact),
            TrialOutcome.RateLimited => Format(Strings.Licence_TrialRateLimited, Contact),
            TrialOutcome.NoFingerprint => Strings.Licence_NoFingerprint,
            TrialOutcome.Refused => Format(Strings.Licence_Refused, result.Detail ?? string.Empty),
            _ => Format(Strings.Licence_TrialUnreachable, Contact),
        };
        Outcome = signalled;
        if (result.Outcome == TrialOutcome.Started)
        {
            // Only a started trial leaves the trial panel. Every refusal stays put so the details
            // can be corrected.
            Showing = Panel.Actions;
        }
        Refresh();
    }

    // ---- entering a key ----------------------------------------------------

    /// <summary>The key the licensee typed.</summary>
    public string LicenceKey
    {
        get => _key;
        set
        {
            if (SetProperty(ref _key, value ?? string.Empty))
            {
                Raise(nameof(CanActivate));
            }
        }
    }

    /// <summary>The machine's name.</summary>
    public string MachineLabel
    {
        get => _label;
        set => SetProperty(ref _label, value ?? string.Empty);
    }

    /// <summary>What happened the last time something was attempted; null while nothing has been.</summary>
    public string? Outcome
    {
        get => _outcome;
        private set => SetProperty(ref _outcome, value);
    }

    /// <summary>True while a request to the licensing service is in flight.</summary>
    public bool IsBusy
    {
        get => _busy;
        private set
        {
            if (!SetProperty(ref _busy, value))
            {
                return;
            }
            Raise(nameof(CanActivate));
            Raise(nameof(CanDeactivate));
            Raise(nameof(CanCheckNow));
            Raise(nameof(CanStartTrial));
            Raise(nameof(CanApprove));
        }
    }

    /// <summary>True while a key is being entered and a key can be entered here.</summary>
    public bool ShowsActivation => !_disposed && _panel == Panel.Key && OffersKey;

    /// <summary>True when the licence on this machine is activated with a key.</summary>
    public bool HasActivation => Details?.MachineId is not null;

    /// <summary>True when a key is typed and, where the terms changed, they have been approved.</summary>
    public bool CanActivate => !_disposed && !IsBusy && !string.IsNullOrWhiteSpace(LicenceKey) && (!NeedsApproval || ApprovalGiven);

    /// <summary>True only when the licence on this machine has a key to take off.</summary>
    public bool CanDeactivate => !_disposed && !IsBusy && Details?.MachineId is not null;

    /// <summary>True when a checkin has something to check.</summary>
    public bool CanCheckNow => !_disposed && !IsBusy && Details?.MachineId is not null;

    /// <summary>Puts the key in the box on this machine, moving the licence if another holds it.</summary>
    public async Task ActivateAsync()
    {
        if (!CanActivate)
        {
            return;
        }
        // Fetch the terms first when they have not been asked for, so a change
        // that needs approval is not sent without it.
        if (!_termsAsked)
        {
            // After this fetch, approval is checked here once, because the earlier CanActivate
            // check ran before the terms were known.
            await LoadTermsAsync(forTrial: false);
            if (NeedsApproval && !ApprovalGiven)
            {
                Outcome = Strings.Licence_ApproveFirst;
                return;
            }
        }
        // No approval is sent when the terms on record already match. CurrentApproval would
        // otherwise hand back the recorded one.
        var approval = NeedsApproval ? CurrentApproval : null;
        IsBusy = true;
        Outcome = Strings.Licence_Working;
        try
        {
            // A blank label is sent as null rather than as whitespace.
            var label = string.IsNullOrWhiteSpace(MachineLabel) ? null : MachineLabel;
            var result = await _licence.ActivateAsync(LicenceKey, label, takeOver: false, approval);
            // Once the window is closed, nobody is asked about a move.
            if (!_disposed && result.Outcome == ActivationOutcome.ActiveElsewhere && result.Other is { } other)
            {
                // Declining returns from inside the try, so the finally block still clears IsBusy
                // and refreshes.
                if (!_ask(Format(Strings.Licence_MoveQuestion, Describe(other))))
                {
                    Outcome = Strings.Licence_MoveDeclined;
                    return;
                }
                Outcome = Strings.Licence_Working;
                // The second attempt reuses the same label and approval, so a move carries the
                // same terms decision as the first try.
                result = await _licence.ActivateAsync(LicenceKey, label, takeOver: true, approval);
            }
            if (result.Outcome == ActivationOutcome.Activated)
            {
                // A key that is in use is not kept in the window.
                LicenceKey = string.Empty;
                Showing = Panel.Actions;
            }
            Outcome = Describe(result);
        }
        finally
        {
            IsBusy = false;
            // This is read before Refresh, so the terms decisions raised by Refresh see the
            // approval just recorded.
            _approval = _licence.Approval;
            Refresh();
        }
    }

    // ---- approving the terms on their own ----------------------------------

    /// <summary>True while the change is waiting to be approved on its own.</summary>
    public bool CanApprove => !_disposed && !IsBusy && _panel == Panel.Approval && NeedsApproval && ApprovalGiven;

    /// <summary>Records approval of the terms on offer without taking a trial or a key.</summary>
    public async Task ApproveAsync()
    {
        if (!CanApprove || _terms is null || CurrentApproval is not { } approval)
        {
            return;
        }
        IsBusy = true;
        Outcome = Strings.Licence_Working;
        ApprovalOutcome outcome;
        try
        {
            outcome = await _licence.ApproveTermsAsync(approval);
        }
        finally
        {
            IsBusy = false;
            // This is read before the outcome is looked at, so NeedsApproval below compares
            // against the approval the licence now holds.
            _approval = _licence.Approval;
        }
        if (outcome == ApprovalOutcome.TermsOutdated)
        {
            // As on a trial: the ticks were given for the old terms.
            ForgetTicks();
            Terms = null;
            await LoadTermsAsync(forTrial: false);
            // Here the unreachable wording is set explicitly, because LoadTermsAsync only sets it
            // for a trial.
            Outcome = Terms is null ? Strings.Licence_Unreachable : Strings.Licence_TermsChanged;
            Refresh();
            return;
        }
        // Nothing to record counts as recorded too. Every other outcome is reported as noted offline.
        var noted = outcome is ApprovalOutcome.Recorded or ApprovalOutcome.NothingToRecord;
        Outcome = noted
            ? Format(Strings.Licence_TermsApproved, approval.TermsVersion)
            : Strings.Licence_TermsApprovedOffline;
        // The window leaves the approval panel whatever the service said. Only a terms change
        // keeps it there.
        Showing = Panel.Actions;
        Refresh();
    }

    /// <summary>Returns this machine's seat the key allows.</summary>
    /// <remarks>Asks first, like a move does.</remarks>
    public async Task DeactivateAsync()
    {
        // The question is only asked when deactivating is possible, and a refusal leaves
        // everything untouched.
        if (!CanDeactivate || !_ask(Strings.Licence_DeactivateQuestion))
        {
            return;
        }
        IsBusy = true;
        Outcome = Strings.Licence_Working;
        try
        {
            var result = await _licence.DeactivateAsync();
            Outcome = result switch
            {
                DeactivationOutcome.Deactivated => Strings.Licence_Deactivated,
                DeactivationOutcome.Unreachable => NotReached(Strings.Licence_Unreachable),
                _ => Strings.Licence_NotActivated,
            };
        }
        finally
        {
            IsBusy = false;
            Refresh();
        }
    }

    /// <summary>Checks the key with the licensing service now.</summary>
    public async Task CheckNowAsync()
    {
        if (!CanCheckNow)
        {
            return;
        }
        IsBusy = true;
        Outcome = Strings.Licence_Working;
        try
        {
            // Only whether the checkin reached the service is used. The status comes back through
            // the Changed event and Refresh.
            var (_, checkedIn) = await _licence.CheckNowAsync();
            Outcome = checkedIn ? Strings.Licence_Verified : NotReached(Strings.Licence_NotReached);
        }
        finally
        {
            IsBusy = false;
            Refresh();
        }
    }

    private void Refresh()
    {
        // The window tolerates being reachable after it has gone: a click already
        // landed before the window closed finishes here, with nothing left to tell.
        if (_disposed)
        {
            return;
        }
        foreach (var name in new[]
                 {
                     nameof(IsValid),
                     nameof(IsTrial),
                     nameof(Headline),
                     nameof(Holder),
                     nameof(HolderLabel),
                     nameof(Kind),
                     nameof(Expires),
                     nameof(ExpiresLabel),
                     nameof(Machine),
                     nameof(CiNote),
                     nameof(CanDeactivate),
                     nameof(CanCheckNow),
                     nameof(OffersTrial),
                     nameof(OffersKey),
                     nameof(OffersBuy),
                     nameof(ShowsActivation),
                     nameof(ShowsTrial),
            nameof(CanActivate),
            nameof(CanStartTrial),
            nameof(HasActivation),
                 })
        {
            Raise(name);
        }
        RaiseTerms();
        // A licence that has taken a key has nothing left to choose between. Without a
        // licence and without a trial on offer, a key is the only way left.
        if (IsValid && !IsTrial && _panel is Panel.Trial or Panel.Key)
        {
            Showing = Panel.Actions;
            return;
        }
        // This only moves off the trial panel; a key panel or the approval panel is left where it
        // is.
        if (!IsValid && !OffersTrial && _panel == Panel.Trial)
        {
            Showing = Panel.Key;
        }
    }

    /// <summary>
    /// A clock that differs from the service's takes precedence over the given message, since that
    /// is the more likely cause.
    /// </summary>
    private string NotReached(string otherwise) =>
        _licence.ClockDiffers ? Strings.Licence_ClockDiffers : otherwise;

    private string Describe(ActivationResult result) => result.Outcome switch
    {
        ActivationOutcome.Activated => Strings.Licence_Activated,
        ActivationOutcome.UnknownKey => Strings.Licence_UnknownKey,
        ActivationOutcome.Suspended => Strings.Licence_ActivationSuspended,
        ActivationOutcome.Expired => Strings.Licence_ActivationExpired,
        ActivationOutcome.TrialUsed => Strings.Licence_TrialUsed,
        ActivationOutcome.NoFingerprint => Strings.Licence_NoFingerprint,
        ActivationOutcome.Unreachable => NotReached(Strings.Licence_Unreachable),
        _ => Format(Strings.Licence_Refused, result.Detail ?? string.Empty),
    };

    internal static string Describe(OtherMachine machine)
    {
        var first = machine.Label is { } label
            ? Format(Strings.Licence_OtherLabelled, label, Date(machine.Activated))
            : Format(Strings.Licence_OtherUnlabelled, Date(machine.Activated));
        // The last-verified part is appended to the first sentence only when the service gave it.
        return machine.LastVerified is { } verified ? first + Format(Strings.Licence_OtherVerified, Moment(verified)) : first;
    }

    /// <summary>
    /// "d" is the short date of the current culture, shown in the local time zone.
    /// </summary>
    private static string Date(DateTimeOffset value) => value.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// "g" is the short date with the short time, also shown in local time.
    /// </summary>
    private static string Moment(DateTimeOffset value) => value.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>A format string read under this thread's culture.</summary>
    private static string Format(string format, params object[] arguments) => string.Format(System.Globalization.CultureInfo.CurrentCulture, format, arguments);
}
