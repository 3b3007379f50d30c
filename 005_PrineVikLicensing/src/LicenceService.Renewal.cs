using System.IO;
using System.Text.Json;

namespace PrineVik.Licensing;

public sealed partial class LicenceService
{
   // Renewal behind `RenewIfDueAsync` and `CheckNowAsync`. Never throws. Only a machine file that
   // is this machine's, with a machine id, is renewed, and only once it is at least `maxAge` old
   // (always, when `maxAge` is null); a file past its validity is renewed too, since that is the
   // one way it comes back. CI mode and a machine with no file make no call.
   private async Task<LicenceStatus> RenewWhenAsync(TimeSpan? maxAge, CancellationToken cancel)
   {
      LicenceStatus status = Status(cancel);
      CachedActivation held = _cache;
      LastRenewalReachedService = null;

      if (CiLicenceGiven || held.Certificate is not { } certificate || held.Status.State == LicenceState.Invalid
         || held.Status.Details is not { MachineId: not null } details)
         return status;

      if (maxAge is { } age && _clock.GetUtcNow() - details.Issued < age)
         return status;

      try
      {
         LastRenewalReachedService = await RenewAsync(details, certificate, cancel).ConfigureAwait(false);
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
      {
         // The store could not be updated, or time ran out: the licence stays as it was read.
         LastRenewalReachedService = false;
      }

      return Status(cancel);
   }

   // Absent, null, or an ISO-8601 instant `Time` reads.
   private static bool OptionalTime(JsonElement element, string name) =>
      ServiceJson.Member(element, name).ValueKind is JsonValueKind.Undefined or JsonValueKind.Null
      || Time(element, name) is not null;
}
