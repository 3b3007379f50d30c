using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace PrineVik.Licensing;

// The client. It owns no rules: signature, product, expiry and renewal are the certificate's, as the
// issuer wrote them (Certificates). Environment variable names are read by shipped binaries and must
// not change.
//
// Never blocks a diff. Every method answers; an answer the network could not give is stored as
// nothing and the licence stays as believed. Only a refusal the service gave, about the certificate
// it was given for, may stand where a licence stood.
public sealed partial class LicenceService
{
   // Setting the variable at all, to anything except empty, IS CI mode. A value that fails
   // verification is an invalid licence: it never falls back to the machine's licence.
   public const string LicenceVariable = "PRINEVIK_LICENSE";
   // The path to a file holding one.
   public const string LicenceFileVariable = "PRINEVIK_LICENSE_FILE";

   private readonly LicenceStore _store;
   private readonly TimeProvider _clock;
   private readonly Func<string?> _fingerprint;
   private readonly Func<string, string?> _environment;
   private readonly CertificateVerifier _certificates;
   private readonly KeygenClient _client;
   private readonly TrialClient _trial;
   private readonly SupportClient _support;

   public LicenceService(LicensingInstance instance, LicenceStore store, TimeProvider clock,
      HttpMessageInvoker http, Func<string?> fingerprint, Func<string, string?> environment)
   {
      ArgumentNullException.ThrowIfNull(instance);
      ArgumentNullException.ThrowIfNull(store);
      ArgumentNullException.ThrowIfNull(clock);
      ArgumentNullException.ThrowIfNull(http);
      ArgumentNullException.ThrowIfNull(fingerprint);
      ArgumentNullException.ThrowIfNull(environment);

      Instance = instance;
      _store = store;
      _clock = clock;
      _fingerprint = fingerprint;
      _environment = environment;

      _certificates = new CertificateVerifier(instance, clock);
      _client = new KeygenClient(instance, http, clock);
      _trial = new TrialClient(instance, http);
      _support = new SupportClient(instance, http);
   }

   // The live licence:
   private CachedActivation _cache = new(null, new LicenceStatus(LicenceState.None, LicenceSource.None,
      LicenceProblem.None, null, null));

   // Whether the last reply was refused for being stale, i.e. this machine's clock differs from
   // the service's.
   public bool ClockDiffers => _client.LastProblem == ResponseProblem.Stale;

   public static LicenceService ForThisMachine()
   {
      // No cookies and no automatic redirects: the service's certificates travel in response bodies
      // only.
      HttpClient http = new(new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = false });

      return new LicenceService(
         LicensingInstance.Current,
         LicenceStore.ForThisUser(),
         System.TimeProvider.System,
         http,
         MachineFingerprint.ForCurrentMachine,
         Environment.GetEnvironmentVariable);
   }

   public LicensingInstance Instance { get; }

   // Whether CI mode is set, by either variable.
   public bool CiLicenceGiven
   {
      get
      {
         // Either variable set to a non-empty value means CI mode, whatever its content.
         string? ci = _environment(LicenceVariable);

         if (ci is { Length: > 0 })
            return true;

         string? path = _environment(LicenceFileVariable);

         return path is { Length: > 0 };
      }
   }

   // The licence as this machine stands now: CI mode wins, then the machine's file. Never a network
   // round trip: this is asked on every run, and a run must not wait for one.
   public LicenceStatus Status(CancellationToken cancel = default)
   {
      try
      {
         // The machine file is read only outside CI mode. The cached certificate is then null in
         // CI mode, which keys the cache to "no machine file".
         string? certificate = CiLicenceGiven ? null : _store.ReadMachineFile(cancel);
         LicenceStatus status = CiLicenceGiven ? CiLicenceStatus() : MachineStatus(certificate, cancel);

         // The status is cached with the certificate it was computed from, so the fallback below
         // can tell whether the held verdict still applies.
         _cache = new CachedActivation(certificate, status);
         return status;
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         // The file could not be read just now. Say what the last reading said.
         CachedActivation cached = _cache;
         InMemoryVerdict? memory = _inMemoryVerdict;

         // A held verdict that is about the certificate last read is applied again to that
         // certificate, so a refusal rendered earlier in this run still stands while the file
         // cannot be read. Any other verdict is ignored and the last computed status is returned
         // unchanged.
         return memory is not null && memory.Certificate == cached.Certificate
            ? MachineStatus(cached.Certificate, cancel)
            : cached.Status;
      }
   }

   // A certificate the verifier refuses is an invalid licence, and invalid is not none. Where a
   // licence stood, a stored verdict of the service overrides it only when it was rendered about
   // the same licence and is not older than the certificate.
   private LicenceStatus MachineStatus(string? certificate, CancellationToken cancel = default)
   {
      // The verdict held in memory is used while it is about this very certificate.
      InMemoryVerdict? held = _inMemoryVerdict;
      // The verdict in memory is used in preference to the stored one only while it is about the
      // very certificate being judged. It may exist when the store could not be written.
      LicenceVerdict? verdict = held is not null && held.Certificate == certificate
         ? held.Verdict
         : _store.ReadVerdict(cancel);
      CertificateCheck machine;

      // With no file, a Moved verdict is the one thing left to report, and it names where the seat
      // went. Every other case here is None, not Invalid.
      if (certificate is null)
         return verdict is { State: LicenceState.Moved }
            ? new LicenceStatus(LicenceState.Moved, LicenceSource.Machine, LicenceProblem.None, null, verdict.MovedTo)
            : new LicenceStatus(LicenceState.None, LicenceSource.None, LicenceProblem.None, null, null);

      string? fingerprint = _fingerprint();

      // Without a fingerprint the file cannot be tied to this machine, so the licence is reported
      // as invalid for another machine rather than as absent.
      if (fingerprint is null)
         return new LicenceStatus(LicenceState.Invalid, LicenceSource.Machine, LicenceProblem.OtherMachine, null, null);

      machine = _certificates.VerifyMachineFile(certificate, fingerprint);

      LicenceDetails? details = machine.Details;
      // A verdict is upheld only when it names this certificate's licence and the certificate was
      // issued no later than the verdict's Overrules instant. A certificate issued after the
      // refusal, for example one renewed or reactivated later, is never overruled by it.
      bool upheld = verdict is not null
         && details is not null
         && verdict.LicenceId == details.LicenceId
         && details.Issued <= verdict.Overrules;

      // Only Suspended and Expired replace a verifying certificate's state. A Moved verdict never
      // applies while a certificate is present; it is read only when there is no file.
      if (upheld && verdict!.State is LicenceState.Suspended or LicenceState.Expired)
         return new LicenceStatus(verdict.State, LicenceSource.Machine, machine.Problem, details, null);

      // A verdict it does not uphold is not an answer this certificate has: the licence stands as
      // the certificate says.
      return new LicenceStatus(LicenceStatus.StateOf(machine.Problem), LicenceSource.Machine, machine.Problem, machine.Details, null);
   }

   // The renewal check, done at most once per `maxAge`. It never stops a run and only ever changes
   // what `Status` would say next.
   public Task<LicenceStatus> RenewIfDueAsync(TimeSpan maxAge, CancellationToken cancel = default) =>
      RenewWhenAsync(maxAge, cancel);

   // The deliberate version of the same check, asked for by the user: not rate-limited.
   public Task<LicenceStatus> CheckNowAsync(CancellationToken cancel = default) =>
      RenewWhenAsync(maxAge: null, cancel);

   // Whether the last renewal reached the service.
   public bool? LastRenewalReachedService { get; private set; }

   // Activation and transfer: a free seat is taken, and only when the licence is full does the
   // question of whether to move arise, which `takeOver` answers.
   //
   // The typed key is trimmed (copy/paste).
   public Task<ActivationResult> ActivateAsync(string key, string? label, bool takeOver,
      CancellationToken cancel = default) => ActivateAsync(key, label, takeOver, approval: null, cancel);

   public async Task<ActivationResult> ActivateAsync(string key, string? label, bool takeOver,
      TermsApproval? approval, CancellationToken cancel = default)
   {
      ArgumentException.ThrowIfNullOrWhiteSpace(key);

      // The approval is recorded before the key is spent: the record is on the machine whether
      // or not the activation completes.
      LicenceStatus before = Status(cancel);

      try
      {
         // The approval is written before the key is used. A failed write ends in Unreachable, and
         // no activation is attempted.
         if (approval is not null)
            _store.WriteApproval(approval, licenceId: null, cancel);

         ActivationResult result = await ActivateCoreAsync(key, label, takeOver, cancel).ConfigureAwait(false);

         // The approval is sent to the service only after a successful activation, against the
         // licence that now stands.
         if (result.Outcome == ActivationOutcome.Activated)
            await RecordApprovalAsync(cancel).ConfigureAwait(false);

         return result;
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         // The status returned is the one read before the attempt, because what happened part-way
         // cannot be known.
         return new ActivationResult(ActivationOutcome.Unreachable, before, null, null);
      }
   }

   private async Task<ActivationResult> ActivateCoreAsync(string key, string? label, bool takeOver, CancellationToken cancel)
   {
      key = key.Trim();
      label = string.IsNullOrWhiteSpace(label) ? null : label.Trim();

      string? fingerprint = _fingerprint();

      if (fingerprint is null)
         return Activation(ActivationOutcome.NoFingerprint);

      using Reply validation = await _client.ValidateKeyAsync(key, fingerprint, cancel).ConfigureAwait(false);

      // An unbelieved reply or a missing body is never taken as a refusal. The licence stays as it
      // was.
      if (!validation.Believed || validation.Body is null)
         return Activation(ActivationOutcome.Unreachable);

      string? outcome = ValidationCode(validation.Body);

      switch (outcome)
      {
         case "NOT_FOUND":
            return Activation(ActivationOutcome.UnknownKey);

         case "SUSPENDED":
         case "BANNED":
            return Activation(ActivationOutcome.Suspended);

         case "EXPIRED":
            return Activation(ActivationOutcome.Expired);
      }

      // One answer says this machine is already in, three that it is not: anything else is a
      // refusal.
      if (outcome is not ("VALID" or "NO_MACHINE" or "NO_MACHINES" or "FINGERPRINT_SCOPE_MISMATCH"))
         return Activation(ActivationOutcome.Refused, detail: outcome);

      // The body is parsed only for an answer that goes on: a refusal need not carry an
      // identifier at all.
      JsonElement data = ServiceJson.Member(validation.Body.RootElement, "data");
      JsonElement attributes = ServiceJson.Member(data, "attributes");
      string? licenceId = ServiceJson.Text(data, "id");

      // A continuing answer without a licence id or an attributes object cannot be acted on, and
      // counts as no answer.
      if (licenceId is not { Length: > 0 } || attributes.ValueKind != JsonValueKind.Object)
         return Activation(ActivationOutcome.Unreachable);

      JsonElement max = ServiceJson.Member(attributes, "maxMachines");
      int maxMachines = 1;

      // A limit the service did not report is a single machine; a limit it did report must be a
      // whole number of at least one.
      if (max.ValueKind != JsonValueKind.Undefined
         && (max.ValueKind != JsonValueKind.Number || !max.TryGetInt32(out maxMachines) || maxMachines < 1))
         return Activation(ActivationOutcome.Unreachable);

      // VALID means this machine is already on the licence. Its machine id is looked up by
      // fingerprint and a fresh certificate is checked out. Failing to find it is reported as
      // unreachable.
      if (outcome == "VALID")
      {
         (bool listed, string? fingerprint) held =
            await FindMachineAsync(key, licenceId, fingerprint, cancel).ConfigureAwait(false);

         // This machine is already on the licence: its certificate is checked out again.
         return held.fingerprint is null
            ? Activation(ActivationOutcome.Unreachable)
            : await CheckOutAndStoreAsync(key, held.fingerprint, cancel).ConfigureAwait(false);
      }

      // No record of this machine on the licence: an activation. `MACHINE_LIMIT_EXCEEDED` is
      // answered once by vacating a seat, then the activation is tried again.
      for (int attempt = 0; attempt < 2; attempt++)
      {
         // Each pass disposes its reply before the next one. A second `MACHINE_LIMIT_EXCEEDED`, on
         // attempt 1, does not match the vacating case and falls to the default refusal.
         using (Reply created = await _client.CreateMachineAsync(key, licenceId, fingerprint, label, cancel)
            .ConfigureAwait(false))
         {
            if (!created.Believed)
               return Activation(ActivationOutcome.Unreachable);

            if (created.Status is >= 200 and < 300 && created.Body is { } creation)
            {
               // A machine that could not be identified is not an activation.
               string? machineId = ServiceJson.Text(ServiceJson.Member(creation.RootElement, "data"), "id");

               return machineId is { Length: > 0 }
                  ? await CheckOutAndStoreAsync(key, machineId, cancel).ConfigureAwait(false)
                  : Activation(ActivationOutcome.Unreachable);
            }

            switch (created.ErrorCode)
            {
               case "FINGERPRINT_TAKEN":
               {
                  // Already on this licence: its record is checked out; a fingerprint taken
                  // elsewhere means a trial already used on this machine.
                  (bool listed, string? fingerprint) held =
                     await FindMachineAsync(key, licenceId, fingerprint, cancel).ConfigureAwait(false);

                  // An unlisted result means the list could not be read, not that the machine is
                  // absent. It is reported as unreachable rather than as a used trial.
                  if (!held.listed)
                     return Activation(ActivationOutcome.Unreachable);

                  // The fingerprint is taken but not listed on this licence, so it is held by
                  // another licence. This is reported as the trial already used here.
                  return held.fingerprint is { } heldId
                     ? await CheckOutAndStoreAsync(key, heldId, cancel).ConfigureAwait(false)
                     : Activation(ActivationOutcome.TrialUsed);
               }

               // This case matches only on the first attempt, so at most one round of seat
               // vacating happens before the final retry.
               case "MACHINE_LIMIT_EXCEEDED" when attempt == 0:
               {
                  // A full licence.
                  List<OtherMachine>? others = await OtherMachinesAsync(key, licenceId, cancel).ConfigureAwait(false);

                  if (others is null)
                     return Activation(ActivationOutcome.Unreachable);

                  if (others.Count != 0)
                  {
                     IEnumerable<OtherMachine> vacate;

                     // On a licence with several seats, exactly one seat is vacated without
                     // asking, regardless of `takeOver`. On a single-seat licence, every other
                     // machine is removed, and only with `takeOver`.
                     if (maxMachines > 1)
                        // Of several seats, the one whose machine was last heard from longest ago.
                        vacate = new[] { others.OrderBy(m => m.LastVerified ?? m.Activated).First() };
                     else if (takeOver)
                        vacate = others;
                     else
                        return Activation(ActivationOutcome.ActiveElsewhere,
                           others.OrderByDescending(m => m.LastVerified ?? m.Activated).First());

                     foreach (OtherMachine other in vacate)
                     {
                        using Reply deleted = await _client.DeleteMachineAsync(key, other.Id, cancel)
                           .ConfigureAwait(false);

                        if (!deleted.Believed)
                           return Activation(ActivationOutcome.Unreachable);

                        // An unknown refusal is not a deletion: anything but a deleted record never
                        // authorises taking the seat.
                        if (!MachineDeleted(deleted))
                           return Activation(ActivationOutcome.Refused, detail: deleted.ErrorCode ?? ErrorDetail(deleted));
                     }
                  }

                  // This also retries when the list was empty: the service reported the limit but
                  // listed no other machine, and the create is tried once more.
                  continue;
               }

               default:
                  return Activation(ActivationOutcome.Refused, detail: created.ErrorCode ?? ErrorDetail(created));
            }
         }
      }

      // This is reached only after the limit was hit again on the second attempt.
      return Activation(ActivationOutcome.Refused, detail: "MACHINE_LIMIT_EXCEEDED");

      // Every result carries the status read again at the moment it returns, so a caller always
      // sees the file as it stands after this attempt.
      ActivationResult Activation(ActivationOutcome result, OtherMachine? other = null, string? detail = null) =>
         new(result, Status(cancel), other, detail);
   }

   // The terms of the trial, fetched from the service.
   public async Task<LicenceTerms?> TermsAsync(CancellationToken cancel = default)
   {
      try
      {
         return await _trial.TermsAsync(cancel).ConfigureAwait(false);
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         return null;
      }
   }

   // The trial, started from this machine: the service issues a key, which is then activated here.
   //
   // `approval` is the machine's record of the terms accepted: written before the request is sent,
   // and kept.
   public async Task<TrialResult> StartTrialAsync(string email, TrialDetails details, LicenceTerms terms,
      TermsApproval approval, bool consent, string productVersion, CancellationToken cancel = default)
   {
      ArgumentNullException.ThrowIfNull(email);
      ArgumentNullException.ThrowIfNull(details);
      ArgumentNullException.ThrowIfNull(terms);
      ArgumentNullException.ThrowIfNull(approval);
      ArgumentException.ThrowIfNullOrEmpty(productVersion);

      // The approval must be of exactly the terms the trial is started under; any mismatch is
      // rejected before anything is sent.
      if (approval.TermsVersion != terms.TermsVersion)
         throw new ArgumentException("The approval is of other terms than those the trial is started under.", nameof(approval));

      LicenceStatus before = Status(cancel);

      if (!TrialEmail.IsValid(email))
         return new TrialResult(TrialOutcome.InvalidEmail, before, null);

      // The details are validated before anything is sent.
      TrialDetails? prepared = details.Checked(terms);

      if (prepared is null)
         return new TrialResult(TrialOutcome.InvalidDetails, before, null);

      string? fingerprint = _fingerprint();

      if (fingerprint is null)
         return new TrialResult(TrialOutcome.NoFingerprint, before, null);

      try
      {
         // The approval is written before the request. If the write fails, nothing is sent and the
         // result is Unreachable.
         _store.WriteApproval(approval, licenceId: null, cancel);

         (string? key, string? reason) = await _trial
            .StartAsync(TrialEmail.Normalise(email), prepared, fingerprint, terms, approval, consent,
               productVersion, cancel).ConfigureAwait(false);

         if (key is null)
         {
            TrialOutcome outcome = reason switch
            {
               "INVALID_EMAIL" => TrialOutcome.InvalidEmail,
               "INVALID_DETAILS" or "DETAILS_REQUIRED" => TrialOutcome.InvalidDetails,
               "EMAIL_USED" => TrialOutcome.EmailUsed,
               "MACHINE_USED" => TrialOutcome.MachineUsed,
               "TERMS_OUTDATED" => TrialOutcome.TermsOutdated,
               "RATE_LIMITED" => TrialOutcome.RateLimited,
               _ => TrialOutcome.Unreachable,
            };

            return new TrialResult(outcome, Status(cancel), null);
         }

         ActivationResult activation = await ActivateCoreAsync(key, label: null, takeOver: false, cancel)
            .ConfigureAwait(false);

         // The record refers to the newly activated licence.
         if (activation.Outcome == ActivationOutcome.Activated && activation.Status.Details is { } issued)
            _store.WriteApproval(approval, issued.LicenceId, cancel);

         return activation.Outcome switch
         {
            ActivationOutcome.Activated => new TrialResult(TrialOutcome.Started, activation.Status, null),
            ActivationOutcome.TrialUsed => new TrialResult(TrialOutcome.MachineUsed, activation.Status, null),
            ActivationOutcome.Unreachable => new TrialResult(TrialOutcome.Unreachable, activation.Status, null),
            _ => new TrialResult(TrialOutcome.Unreachable, activation.Status, activation.Detail ?? activation.Outcome.ToString()),
         };
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         // The record could not be written, or the request did not complete: the trial is not
         // started.
         return new TrialResult(TrialOutcome.Unreachable, before, null);
      }
   }

   // The machine's record of the accepted terms.
   public TermsApproval? Approval(CancellationToken cancel = default)
   {
      try
      {
         return _store.ReadApproval(cancel)?.Item1;
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         return null;
      }
   }

   // Sends the machine's record of the accepted terms when it has not yet been sent for the
   // licence this machine stands in. Never in CI mode, and only with a valid machine licence.
   public async Task<ApprovalOutcome> RecordApprovalAsync(CancellationToken cancel = default)
   {
      try
      {
         if (CiLicenceGiven)
            return ApprovalOutcome.NotActivated;

         (TermsApproval? approval, string? licenceId)? held = _store.ReadApproval(cancel);

         if (held is not { approval: { } approval })
            return ApprovalOutcome.NothingToRecord;

         string? sent = held.Value.licenceId;

         LicenceStatus status = Status(cancel);

         if (!status.IsValid || status.Details is not { MachineId: not null } details)
            return ApprovalOutcome.NotActivated;

         string? fingerprint = _fingerprint();

         if (fingerprint is null)
            return ApprovalOutcome.NotActivated;

         // An approval already recorded for this licence is not sent twice. A new licence id sends
         // it again.
         if (sent == details.LicenceId)
            return ApprovalOutcome.NothingToRecord;

         ApprovalOutcome outcome = await _trial
            .RecordAcceptanceAsync(details.Key, fingerprint, approval, cancel).ConfigureAwait(false);

         // The record is marked as sent only when the service confirms it, so any other outcome is
         // retried on a later call.
         if (outcome == ApprovalOutcome.Recorded)
            _store.WriteApproval(approval, details.LicenceId, cancel);

         return outcome;
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         return ApprovalOutcome.Unreachable;
      }
   }

   // Accepting new terms: the approval is written the moment it is taken, then recorded with the
   // service when a licence stands.
   public async Task<ApprovalOutcome> ApproveTermsAsync(TermsApproval approval, CancellationToken cancel = default)
   {
      ArgumentNullException.ThrowIfNull(approval);

      try
      {
         _store.WriteApproval(approval, licenceId: null, cancel);
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         return ApprovalOutcome.Unreachable;
      }

      return await RecordApprovalAsync(cancel).ConfigureAwait(false);
   }

   // Terms this machine has yet to accept, for a valid machine licence outside CI mode; where there
   // are none, any unsent approval is recorded.
   public async Task<LicenceTerms?> TermsAwaitingApprovalAsync(CancellationToken cancel = default)
   {
      LicenceStatus held = Status(cancel);

      if (CiLicenceGiven || !held.IsValid || held.Details?.MachineId is null)
         return null;

      LicenceTerms? first = await TermsToApproveFirstAsync(cancel).ConfigureAwait(false);

      if (first is not null)
         return first;

      await RecordApprovalAsync(cancel).ConfigureAwait(false);
      return null;
   }

   // The service's terms when they differ from those this machine approved; null when they could
   // not be fetched or are already approved.
   public async Task<LicenceTerms?> TermsToApproveFirstAsync(CancellationToken cancel = default)
   {
      LicenceTerms? terms = await TermsAsync(cancel).ConfigureAwait(false);

      // A missing approval differs from any fetched terms, so the terms are returned to be
      // approved.
      return terms is not null && Approval(cancel)?.TermsVersion != terms.TermsVersion ? terms : null;
   }

   // ---- The support report ----

   // The exact bytes a send would carry, for showing them first.
   public string? ReportPreview(SupportReport report, string keyShownAs)
   {
      ArgumentNullException.ThrowIfNull(report);
      ArgumentNullException.ThrowIfNull(keyShownAs);

      // The preview uses the cached status and performs no read or network call. It is null until
      // a valid machine status has been seen.
      if (ReportIdentity(_cache.Status) is not { } identity)
         return null;

      return Encoding.UTF8.GetString(SupportClient.Body(keyShownAs, identity.fingerprint, report));
   }

   // Sends a report on the user's word, under the machine's own licence.
   public async Task<SupportResult> SendReportAsync(SupportReport report, CancellationToken cancel = default)
   {
      ArgumentNullException.ThrowIfNull(report);

      try
      {
         if (ReportIdentity(Status(cancel)) is not { } identity)
            return new SupportResult(SupportOutcome.NotActivated, null);

         return await _support.SendReportAsync(identity.key, identity.fingerprint, report, cancel)
            .ConfigureAwait(false);
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         return new SupportResult(SupportOutcome.Unavailable, null);
      }
   }

   // The machine's own licence key and its fingerprint: null where there is no machine licence or
   // no fingerprint to accompany it with.
   private (string key, string fingerprint)? ReportIdentity(LicenceStatus status)
   {
      // Reports go only under a valid machine licence with a machine id and a fingerprint. CI mode
      // never sends one.
      if (CiLicenceGiven || status is null || !status.IsValid || status.Source != LicenceSource.Machine
         || status.Details is not { MachineId: not null } details || _fingerprint() is not { } fingerprint)
         return null;

      return (details.Key, fingerprint);
   }

   // Deactivation: the seat is vacated, then the machine's file, so a failed part can be retried.
   public async Task<DeactivationOutcome> DeactivateAsync(CancellationToken cancel = default)
   {
      if (CiLicenceGiven)
         return DeactivationOutcome.NotActivated;

      try
      {
         string? certificate = _store.ReadMachineFile(cancel);

         // A file is deactivated on this machine: one that does not verify here holds no seat of
         // this machine, and is cleared without asking the service.
         string? fingerprint = certificate is null ? null : _fingerprint();
         LicenceDetails? held = certificate is null || fingerprint is null
            ? null
            : _certificates.VerifyMachineFile(certificate, fingerprint).Details;

         // Only a file that verifies on this machine and carries a machine id has a seat to free.
         // Anything else is cleared locally and reported as not activated.
         if (held?.MachineId is not { } machineId)
         {
            _store.Clear(cancel);
            return DeactivationOutcome.NotActivated;
         }

         using Reply deleted = await _client.DeleteMachineAsync(held.Key, machineId, cancel)
            .ConfigureAwait(false);

         // The file is deleted only after the service confirms the seat is gone, so a failed
         // deletion leaves the file for a retry.
         if (!MachineDeleted(deleted))
            return DeactivationOutcome.Unreachable;

         // The seat is gone; the file goes with it.
         _store.DeleteMachineFile(cancel);
         // Memory is reset as well as disk, so `Status` in this run reports None even if the
         // verdict file below survives.
         _inMemoryVerdict = null;
         _cache = new CachedActivation(null, new LicenceStatus(LicenceState.None, LicenceSource.None,
            LicenceProblem.None, null, null));

         try
         {
            // A verdict about the gone certificate must not outlive this machine's licence.
            _store.ClearVerdict(cancel);
         }
         catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
         {
            // The machine is no longer licensed: a stale verdict left behind says nothing false now.
         }

         return DeactivationOutcome.Deactivated;
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         return DeactivationOutcome.Unreachable;
      }
   }

   // The update check, made as the licensed machine.
   public async Task<UpdateCheck> CheckForUpdateAsync(string version, string? commit, string channel,
      CancellationToken cancel = default)
   {
      ArgumentException.ThrowIfNullOrEmpty(version);
      ArgumentException.ThrowIfNullOrEmpty(channel);

      try
      {
         return await CheckForUpdateCoreAsync(version, commit, channel, cancel).ConfigureAwait(false);
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         return new UpdateCheck(UpdateOutcome.Unreachable, null, null, null);
      }
   }

   // A reply that could not be believed: a differing clock is said so.
   private UpdateOutcome Unbelieved() =>
      ClockDiffers ? UpdateOutcome.ClockDiffers : UpdateOutcome.Unreachable;

   private async Task<UpdateCheck> CheckForUpdateCoreAsync(string version, string? commit, string channel, CancellationToken cancel)
   {
      LicenceStatus status = Status(cancel);

      if (status is not { IsValid: true, Source: LicenceSource.Machine, Details: { } details })
         return new UpdateCheck(UpdateOutcome.NotLicensed, null, null, null);

      // Asking for beta, or a licence opted into beta, listens on beta. Every other channel
      // listens on stable. For example, channel "rc" on a non-beta licence asks for "1.2-rc" on
      // stable.
      string listening = channel == "beta" || details.BetaChannel ? "beta" : "stable";
      string asked = channel == "stable" ? version : version + "-" + channel;

      // The release this copy is, as the service carries it, when it can be asked for by commit.
      string? current = null;

      if (commit is not null)
      {
         using Reply release = await _client.ReleaseAsync(details.Key, commit, cancel)
            .ConfigureAwait(false);

         if (!release.Believed)
         {
            // The release lookup reached the service even though its reply was not believed, so
            // the check time moves.
            _store.RecordUpdateCheck(_clock.GetUtcNow(), cancel);
            return new UpdateCheck(Unbelieved(), null, null, null);
         }

         // A 404 here only means the commit is unknown to the service, and the check continues by
         // version.
         if (release.Status is not 404)
         {
            // Not 2xx and not 404 is neither an answer about the release nor there being none.
            if (release.Status is < 200 or >= 300 || release.Body is not { } found)
               return new UpdateCheck(UpdateOutcome.Unreachable, null, null, null);

            JsonElement foundData = ServiceJson.Member(found.RootElement, "data");
            JsonElement foundAttributes = ServiceJson.Member(foundData, "attributes");
            string? releaseId = ServiceJson.Text(foundData, "id");

            if (releaseId is not { Length: > 0 } || !ReleaseAttributes(foundAttributes))
               return new UpdateCheck(UpdateOutcome.Unreachable, null, null, null);

            // When the service knows this commit, the upgrade is asked from that release's id
            // instead of the version string.
            asked = releaseId;
            current = ServiceJson.Text(ServiceJson.Member(foundAttributes, "metadata"), "productVersion")
               ?? ServiceJson.Text(foundAttributes, "version");

            if (current is null)
               return new UpdateCheck(UpdateOutcome.Unreachable, null, null, null);
         }
      }

      using Reply reply = await _client.UpgradeAsync(details.Key, asked, listening, cancel)
         .ConfigureAwait(false);

      // The check time moves every run that reached the service, whatever it went on to say.
      _store.RecordUpdateCheck(_clock.GetUtcNow(), cancel);

      if (!reply.Believed)
         return new UpdateCheck(Unbelieved(), null, null, null);

      if (reply.Status == 404)
      {
         // A 404 on beta without a beta licence means beta is not offered, not that this copy is
         // current.
         return new UpdateCheck(channel == "beta" && !details.BetaChannel
            ? UpdateOutcome.BetaUnavailable
            : UpdateOutcome.UpToDate, null, null, current);
      }

      // Anything else that is not a release is neither an offer nor its absence.
      if (reply.Status is < 200 or >= 300 || reply.Body is not { } body)
         return new UpdateCheck(UpdateOutcome.Unreachable, null, null, null);

      JsonElement attributes = ServiceJson.Member(ServiceJson.Member(body.RootElement, "data"), "attributes");

      if (!ReleaseAttributes(attributes))
         return new UpdateCheck(UpdateOutcome.Unreachable, null, null, null);

      JsonElement metadata = ServiceJson.Member(attributes, "metadata");
      string? offered = ServiceJson.Text(metadata, "productVersion") ?? ServiceJson.Text(attributes, "version");
      string? file = ServiceJson.Text(metadata, "downloadUrl");
      // Only an absolute https link is offered. Without one, the reply is treated as no answer
      // rather than an update.
      Uri? download = file is not null
         && Uri.TryCreate(file, UriKind.Absolute, out Uri? parsed)
         && parsed.Scheme == Uri.UriSchemeHttps
         ? parsed : null;

      // By commit when both sides have one: the same version under another commit is an offer.
      string? releasedCommit = commit is not null ? ServiceJson.Text(metadata, "commit") : null;
      // For example, the same version "2.1" released under another commit is offered as an update.
      // Without a commit on both sides, versions are compared exactly, case included.
      bool upToDate = releasedCommit is not null
         ? string.Equals(releasedCommit, commit, StringComparison.OrdinalIgnoreCase)
         : string.Equals(offered, version, StringComparison.Ordinal);

      return offered is null || download is null
         ? new UpdateCheck(UpdateOutcome.Unreachable, null, null, null)
         : upToDate
            ? new UpdateCheck(UpdateOutcome.UpToDate, null, null, current)
            : new UpdateCheck(UpdateOutcome.Available, offered, download, current);
   }

   // When an update check last reached the service.
   public DateTimeOffset? LastUpdateCheck => _store.LastUpdateCheck;

   public DateTimeOffset? ReadLastUpdateCheck(CancellationToken cancel = default) =>
      _store.ReadLastUpdateCheck(cancel);

   // A release's attributes must be an object whose version, and metadata when present, are
   // strings or absent.
   private static bool ReleaseAttributes(JsonElement attributes)
   {
      // Attributes must be an object, and version must be a string or absent. Any other shape
      // makes the release unusable.
      if (attributes.ValueKind != JsonValueKind.Object || !ServiceJson.OptionalText(attributes, "version"))
         return false;

      JsonElement metadata = ServiceJson.Member(attributes, "metadata");

      return metadata.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null
         || (metadata.ValueKind == JsonValueKind.Object
            && ServiceJson.OptionalText(metadata, "productVersion")
            && ServiceJson.OptionalText(metadata, "downloadUrl")
            && ServiceJson.OptionalText(metadata, "commit"));
   }

   // ---- The service ----

   // The CI licence: the variable's value, else the file it names. A file that cannot be read is
   // a malformed licence.
   private LicenceStatus CiLicenceStatus()
   {
      string? certificate = _environment(LicenceVariable);

      // An empty variable counts as unset, matching `CiLicenceGiven`, and the file variable is
      // consulted instead.
      certificate = certificate is { Length: > 0 } ? certificate : null;

      if (certificate is null)
      {
         string? path = _environment(LicenceFileVariable);

         if (path is { Length: > 0 })
         {
            try
            {
               certificate = File.ReadAllText(path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
               or ArgumentException or NotSupportedException)
            {
               // An unreadable file is an invalid CI licence. It never falls back to the machine
               // file.
               return new LicenceStatus(LicenceState.Invalid, LicenceSource.CiLicence, LicenceProblem.Malformed, null, null);
            }
         }
      }

      // With neither value usable, verification of an empty text decides the result. It is never
      // None.
      CertificateCheck check = _certificates.VerifyLicenceFile(certificate ?? string.Empty);

      return new LicenceStatus(LicenceStatus.StateOf(check.Problem), LicenceSource.CiLicence, check.Problem, check.Details, null);
   }

   private async Task<bool> RenewAsync(LicenceDetails details, string certificate, CancellationToken cancel)
   {
      string? fingerprint = _fingerprint();

      if (fingerprint is null || details.MachineId is null)
         return false;

      using Reply status = await _client.ValidateKeyAsync(details.Key, fingerprint, cancel)
         .ConfigureAwait(false);

      if (!status.Believed || status.Body is null)
         return false;

      string? code = ValidationCode(status.Body);

      // A believed reply without a code is treated like no reply. Unknown codes also return false,
      // below, and change nothing.
      if (code is null)
         return false;

      switch (code)
      {
         case "VALID":
         {
            using Reply again = await _client.CheckOutAsync(details.Key, details.MachineId, cancel)
               .ConfigureAwait(false);
            string? renewed = Certificate(again);

            // A certificate that will not verify on this machine is not written.
            if (renewed is null || !_certificates.VerifyMachineFile(renewed, fingerprint).IsValid)
               return false;

            // Only while `certificate` is still the stored one; the verdict is cleared with it.
            _store.ApplyIfCurrent(certificate, () =>
            {
               _store.WriteMachineFile(renewed, cancel);
               _store.ClearVerdict(cancel);
               _inMemoryVerdict = null;
            }, cancel);

            return true;
         }

         case "SUSPENDED":
         case "BANNED":
            // The verdict's Overrules is the certificate's own Issued time, so it is upheld for
            // this certificate only. A certificate issued later is not refused by it.
            RecordRenewalVerdict(certificate, new LicenceVerdict(LicenceState.Suspended, details.LicenceId,
               null, details.Issued), cancel);
            return true;

         case "EXPIRED":
            // The term ran out, as the service says.
            RecordRenewalVerdict(certificate, new LicenceVerdict(LicenceState.Expired, details.LicenceId,
               null, details.Issued), cancel);
            return true;

         case "NOT_FOUND":
            // The key no longer resolves: the licence is cleared.
            _store.ApplyIfCurrent(certificate, () => _store.Clear(cancel), cancel);
            return true;

         case "NO_MACHINE":
         case "NO_MACHINES":
         case "FINGERPRINT_SCOPE_MISMATCH":
         {
            // This machine has no seat: the licence moved to the newest machine on it, or, with
            // none, is cleared.
            List<OtherMachine>? others = await OtherMachinesAsync(details.Key, details.LicenceId, cancel)
               .ConfigureAwait(false);

            // A list that could not be read or believed leaves everything as it was. The method
            // returns false, meaning the service gave no answer.
            if (others is null)
               return false;

            // An empty list means the licence has no machines at all, so there is nothing to have
            // moved to and the licence is cleared.
            if (others.Count == 0)
            {
               _store.ApplyIfCurrent(certificate, () => _store.Clear(cancel), cancel);
               return true;
            }

            // The seat is taken to have moved to the most recently activated machine, by
            // `created`. A machine with no parsable creation time sorts as
            // `DateTimeOffset.MinValue` and is never chosen while another has one.
            OtherMachine newest = others.OrderByDescending(m => m.Activated).First();

            // The Moved verdict is written before the file is deleted. Once the file is gone,
            // `MachineStatus` reports Moved from this verdict, and its Overrules is the old
            // certificate's issue time.
            _store.ApplyIfCurrent(certificate, () =>
            {
               _store.WriteVerdict(new LicenceVerdict(LicenceState.Moved, details.LicenceId, newest.Label, details.Issued), cancel);
               _store.DeleteMachineFile(cancel);
            }, cancel);

            return true;
         }

         default:
            return false;
      }
   }

   // A verdict rendered about one certificate, kept in memory for the rest of the run even when
   // it could not be written.
   private InMemoryVerdict? _inMemoryVerdict;

   private void RecordRenewalVerdict(string certificate, LicenceVerdict verdict, CancellationToken cancel)
   {
      // The in-memory verdict is set first, so the refusal applies for the rest of this run even
      // when the write below fails. The write itself happens only while `certificate` is still the
      // stored file.
      _inMemoryVerdict = new InMemoryVerdict(certificate, verdict);

      try
      {
         _store.ApplyIfCurrent(certificate, () => _store.WriteVerdict(verdict, cancel), cancel);
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         // The in-memory verdict above reaches the rest of this run.
      }
   }

   // Keyed by certificate.
   private sealed record CachedActivation(string? Certificate, LicenceStatus Status);
   private sealed record InMemoryVerdict(string? Certificate, LicenceVerdict Verdict);

   // Checks out this machine's certificate and stores it under the activation lock, then builds
   // the status from it.
   private async Task<ActivationResult> CheckOutAndStoreAsync(string key, string machineId, CancellationToken cancel)
   {
      string? certificate;
      string? fingerprint;

      using (Reply checkedOut = await _client.CheckOutAsync(key, machineId, cancel).ConfigureAwait(false))
      {
         certificate = Certificate(checkedOut);

         // A certificate that is not of this machine is not stored.
         if (certificate is null || (fingerprint = _fingerprint()) is null
            || !_certificates.VerifyMachineFile(certificate, fingerprint).IsValid)
            return new ActivationResult(ActivationOutcome.Unreachable, Status(cancel), null, null);

         // The file is written under the activation lock, so two activations do not interleave
         // their writes.
         _store.WithActivationLock(() => _store.WriteMachineFile(certificate, cancel), cancel);

         // A fresh certificate makes any earlier verdict moot, in memory and on disk. A failure to
         // clear the stored one is ignored, because `MachineStatus` upholds a verdict only for a
         // certificate issued no later than it.
         _inMemoryVerdict = null;

         try
         {
            _store.ClearVerdict(cancel);
         }
         catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
         {
         }

         LicenceStatus status;

         try
         {
            status = MachineStatus(certificate, cancel);
         }
         catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
         {
            // The stored state could not be read: the status is the certificate's own.
            CertificateCheck check = _certificates.VerifyMachineFile(certificate, fingerprint);

            status = new LicenceStatus(LicenceStatus.StateOf(check.Problem), LicenceSource.Machine,
               check.Problem, check.Details, null);
         }

         _cache = new CachedActivation(certificate, status);

         // A certificate that verifies but whose status is not valid, for example a licence that
         // is already expired, is reported as a refusal with the problem as its detail.
         return status.IsValid
            ? new ActivationResult(ActivationOutcome.Activated, status, null, null)
            : new ActivationResult(ActivationOutcome.Refused, status, null, status.Problem.ToString());
      }
   }

   private async Task<(bool listed, string? fingerprint)> FindMachineAsync(string key, string licenceId,
      string fingerprint, CancellationToken cancel)
   {
      using Reply reply = await _client.ListMachinesAsync(key, licenceId, cancel).ConfigureAwait(false);

      List<JsonElement>? machines = Machines(reply, requireFingerprint: true);

      if (machines is null)
         return (false, null);

      JsonElement mine = machines.FirstOrDefault(machine =>
         ServiceJson.Text(ServiceJson.Member(machine, "attributes"), "fingerprint") == fingerprint);

      // When no machine matches, `mine` is a default element, its id is null, and the result is
      // (true, null): the list was read and this machine is not on it.
      return (true, ServiceJson.Text(mine, "id"));
   }

   private async Task<List<OtherMachine>?> OtherMachinesAsync(string key, string licenceId, CancellationToken cancel)
   {
      using Reply reply = await _client.ListMachinesAsync(key, licenceId, cancel).ConfigureAwait(false);

      List<JsonElement>? machines = Machines(reply, requireFingerprint: false);

      return machines?.Select(machine =>
         {
            JsonElement attributes = ServiceJson.Member(machine, "attributes");

            return new OtherMachine(
               ServiceJson.Text(machine, "id"),
               ServiceJson.Text(attributes, "name"),
               Time(attributes, "created") ?? DateTimeOffset.MinValue,
               Time(attributes, "lastCheckOut"));
         })
         .ToList();
   }

   private static List<JsonElement>? Machines(Reply reply, bool requireFingerprint)
   {
      if (!reply.Believed || reply.Status is < 200 or >= 300 || reply.Body is not { } body)
         return null;

      JsonElement data = ServiceJson.Member(body.RootElement, "data");

      if (data.ValueKind != JsonValueKind.Array)
         return null;

      List<JsonElement> machines = [];

      foreach (JsonElement machine in data.EnumerateArray())
      {
         JsonElement attributes = ServiceJson.Member(machine, "attributes");
         string? id = ServiceJson.Text(machine, "id");

         // Every attribute read is a string or absent; one machine that is not makes the whole
         // list unusable.
         if (id is not { Length: > 0 } || attributes.ValueKind != JsonValueKind.Object
            || requireFingerprint && ServiceJson.Text(attributes, "fingerprint") is not { Length: > 0 }
            || !ServiceJson.OptionalText(attributes, "fingerprint")
            || !ServiceJson.OptionalText(attributes, "name")
            || !OptionalTime(attributes, "created") || !OptionalTime(attributes, "lastCheckOut"))
            return null;

         machines.Add(machine);
      }

      return machines;
   }

   private static bool MachineDeleted(Reply reply)
   {
      if (!reply.Believed)
         return false;

      // An empty 2xx is a deletion; a 2xx with a body must name the machine.
      if (reply.Status is >= 200 and < 300)
         return reply.Body is null
            || ServiceJson.Member(reply.Body.RootElement, "data") is { ValueKind: JsonValueKind.Object } data
               && ServiceJson.Text(data, "id") is { Length: > 0 };

      JsonElement errors = ServiceJson.Member(reply.Body?.RootElement ?? default, "errors");

      // A 404 counts as a deletion only when the errors name NOT_FOUND, meaning the machine was
      // already gone. Any other 404 is not a confirmed vacancy.
      return reply.Status == 404 && errors.ValueKind == JsonValueKind.Array
         && errors.EnumerateArray().Any(error => ServiceJson.Text(error, "code") == "NOT_FOUND");
   }

   private static string? Certificate(Reply reply)
   {
      if (!reply.Believed || reply.Status is < 200 or >= 300 || reply.Body is not { } body)
         return null;

      return ServiceJson.Text(ServiceJson.Member(ServiceJson.Member(body.RootElement, "data"), "attributes"), "certificate");
   }

   private static string? ValidationCode(JsonDocument body) =>
      ServiceJson.Text(ServiceJson.Member(body.RootElement, "meta"), "code");

   private static string? ErrorDetail(Reply reply)
   {
      JsonElement errors = ServiceJson.Member(reply.Body?.RootElement ?? default, "errors");

      return errors.ValueKind == JsonValueKind.Array && errors.GetArrayLength() > 0
         ? ServiceJson.Text(errors[0], "detail")
         : null;
   }

   // The service returns ISO-8601 instants; one without an offset is taken as UTC.
   private static DateTimeOffset? Time(JsonElement element, string name) =>
      DateTimeOffset.TryParse(ServiceJson.Text(element, name), CultureInfo.InvariantCulture,
         DateTimeStyles.AssumeUniversal, out DateTimeOffset parsed)
         ? parsed
         : null;
}
