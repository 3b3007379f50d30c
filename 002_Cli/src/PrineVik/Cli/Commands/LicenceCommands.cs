/*
 * Shows, activates and deactivates this machine's licence from the command line, and turns an
 * unusable licence into a problem and a hint. Gate and Status both go through Renewed, which gives
 * the service three seconds to renew a stored licence that is due before its state is judged. Run
 * checks the action and its arguments, then dispatches to Status, Activate or Deactivate. Activate
 * and Deactivate each share one 30-second cancellation across their service calls and send a
 * missing answer to Unreachable. Write turns a status into a LicenceResult through ToResult and
 * prints it as JSON or labelled lines, using Explain when the status is not valid.
 */
using System.Globalization;
using PrineVik.Cli.CommandLine;
using PrineVik.Cli.Json;
using PrineVik.Cli.Output;
using PrineVik.Licensing;

namespace PrineVik.Cli.Commands;

/// <summary>
/// <c>prinevik-cli license</c>: shows, activates and deactivates this machine's licence, and holds
/// the licence gate that the other commands run through first.
/// </summary>
public static class LicenceCommands
{
    /// <summary>
    /// Each renewal attempt made by Renewed gets its own source with this timeout, both in the gate
    /// before every non-exempt command and in 'license status'.
    /// </summary>
    private static readonly TimeSpan RenewalPatience = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Bounds everything Activate or Deactivate asks of the service, since each of them puts its
    /// calls under one token.
    /// </summary>
    private static readonly TimeSpan ServicePatience = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Passed to RenewIfDueAsync by both Gate and Status as the age that decides whether a renewal
    /// is due.
    /// </summary>
    private static readonly TimeSpan RenewalAge = TimeSpan.FromDays(1);

    // Each hint names the prinevik-cli command that puts the licence right.

    private static readonly string NoLicenceHint =
        $"Start a 30-day trial from the Licence window of the desktop application (Help > Licence), buy a licence at {Shop.BuyPage.AbsoluteUri}, or activate this machine with 'prinevik-cli license activate <key>'.";

    /// <summary>
    /// Used for an ended trial, where Activate shows that a machine can hold one trial only.
    /// </summary>
    private static readonly string BuyHint =
        $"Buy a licence at {Shop.BuyPage.AbsoluteUri}, then run 'prinevik-cli license activate <key>'.";

    /// <summary>Whether the command runs without the licence gate: help, schema and license.</summary>
    public static bool IsExempt(string command)
    {
        // Lowercased so that "HELP" or "License" are exempt too; only the spelling "license"
        // matches, not "licence".
        var name = command.ToLowerInvariant();
        return name is "help" or "schema" or "license";
    }

    /// <summary>The licence gate: null if the licence is usable; otherwise the problem is reported and 5 returned.</summary>
    /// <remarks>The stored licence is renewed first if it is due.</remarks>
    public static int? Gate(OutputFormat format)
    {
        // The state judged is the one RenewIfDueAsync returns, so a due renewal is attempted
        // before validity is checked.
        var status = Renewed(LicenceService.ForThisMachine(), RenewalAge);
        if (status.IsValid)
        {
            // Null tells the caller to go on to the command itself.
            return null;
        }

        var (problem, hint) = Explain(status);
        CliOutput.Error("LICENSE_REQUIRED", problem, hint, format);
        // 5 is the exit code of every licence failure in this class, shared with Status, Activate
        // and Unreachable.
        return 5;
    }

    /// <summary>'prinevik-cli license [status|activate|deactivate]'.</summary>
    public static int Run(ArgumentList args, OutputFormat format)
    {
        // Positional[0] is the command word, so the action is at index 1 and defaults to status;
        // for example 'license Activate KEY' gives "activate".
        var action = args.Positional.Count > 1 ? args.Positional[1].ToLowerInvariant() : "status";
        var takeOver = args.HasFlag("take-over");
        var label = args.GetValue("label");

        if (action is not ("status" or "activate" or "deactivate"))
        {
            // Reached only when an action was given, since the default is valid; the message
            // quotes the argument as typed, not lowercased.
            throw new ArgumentParseException($"Unknown license action '{args.Positional[1]}'. Expected status, activate or deactivate.");
        }
        // The activation flags are refused on status and deactivate rather than silently ignored.
        if (action != "activate" && (takeOver || label is not null))
        {
            throw new ArgumentParseException("--take-over and --label apply to 'license activate' only.");
        }
        // Activate takes the key at index 2, so it allows three positionals and the others two;
        // 'license status extra' has three and names 'extra'.
        var allowed = action == "activate" ? 3 : 2;
        if (args.Positional.Count > allowed)
        {
            throw new ArgumentParseException($"Unexpected argument '{args.Positional[allowed]}' for 'license {action}'.");
        }

        var service = LicenceService.ForThisMachine();

        return action switch
        {
            "activate" => Activate(service, args, label, takeOver, format),
            "deactivate" => Deactivate(service, args, format),
            _ => Status(service, args, format),
        };
    }

    /// <summary>
    /// The status is printed even when it is not valid, and the exit code follows validity: 0 or 5.
    /// </summary>
    private static int Status(LicenceService service, ArgumentList args, OutputFormat format)
    {
        var status = Renewed(service, RenewalAge);
        Write(service, status, args, format);
        return status.IsValid ? 0 : 5;
    }

    private static int Activate(LicenceService service, ArgumentList args, string? label, bool takeOver, OutputFormat format)
    {
        // The key is checked before the CI check and before any service call, so a missing key is
        // an argument error in every case.
        if (args.Positional.Count < 3 || string.IsNullOrWhiteSpace(args.Positional[2]))
        {
            throw new ArgumentParseException("'license activate' needs the licence key: prinevik-cli license activate <key>.");
        }

        // While a CI licence is given in the environment it is the only licence used, so the
        // service is not called.
        if (service.CiLicenceGiven)
        {
            throw new ArgumentParseException("A CI licence is given in PRINEVIK_LICENSE or PRINEVIK_LICENSE_FILE, and while it is, it is the only licence used. Unset it to activate this machine.");
        }

        // The terms check and the activation share this one token, so together they get 30
        // seconds, not 30 each.
        using var cancellation = new CancellationTokenSource(ServicePatience);

        // Terms that still need approval are approved in the desktop application; this command
        // only says so and names where.
        var terms = service.TermsToApproveFirstAsync(cancellation.Token).GetAwaiter().GetResult();
        // A non-null result means terms are still awaiting approval on this machine, and nothing
        // is activated.
        if (terms is not null)
        {
            CliOutput.Error(
                "TERMS_APPROVAL_REQUIRED",
                $"The licence terms of {terms.TermsVersion} have not been accepted, nor their clauses approved, on this machine.",
                $"Activate the key in the desktop application, Help > Licence > Enter a licence key, which shows the terms and the clauses to approve ({terms.TermsUrl.AbsoluteUri}). Once they are approved on this machine, 'prinevik-cli license activate' works too.",
                format);
            return 5;
        }

        // The key is passed as typed; --label and --take-over reach the service unchanged.
        var result = service.ActivateAsync(args.Positional[2], label, takeOver, cancellation.Token)
            .GetAwaiter().GetResult();

        switch (result.Outcome)
        {
            case ActivationOutcome.Activated:
                // Prints the status the activation returned rather than reading it again.
                Write(service, result.Status, args, format);
                return 0;

            case ActivationOutcome.ActiveElsewhere:
                // For this outcome the result's Other is taken to be set, hence the null-forgiving
                // operator.
                CliOutput.Error(
                    "LICENSE_ACTIVE_ELSEWHERE",
                    $"The licence is active on another machine: {Describe(result.Other!)}.",
                    "Run the same command with --take-over to move it here. The other machine stops being licensed at its next online verification.",
                    format);
                return 5;

            case ActivationOutcome.Unreachable:
                return Unreachable(service, format);

            default:
                // The remaining outcomes become a problem and a fix; the discard arm covers any
                // outcome not named, quoting result.Detail or "no reason given".
                var (problem, fix) = result.Outcome switch
                {
                    ActivationOutcome.UnknownKey => ("The licensing service knows no licence with this key.", "Check the key, as it was sent to you, and try again."),
                    ActivationOutcome.Suspended => ("This licence is suspended.", "Write to support@licensing.example."),
                    ActivationOutcome.Expired => ("This licence's subscription has ended.", "Renew the subscription, then run 'prinevik-cli license status' to verify the licence again."),
                    ActivationOutcome.TrialUsed => ("This machine has already had a trial, and a machine can hold one trial only.", "Activate a subscription licence instead."),
                    ActivationOutcome.NoFingerprint => ("This computer or Windows user cannot be identified, so it cannot be activated.", "Write to support@licensing.example."),
                    _ => ($"The licensing service refused the activation ({result.Detail ?? "no reason given"}).", "Write to support@licensing.example."),
                };
                // All these refusals share the LICENSE_REQUIRED code that the gate also uses.
                CliOutput.Error("LICENSE_REQUIRED", problem, fix, format);
                return 5;
        }
    }

    private static int Deactivate(LicenceService service, ArgumentList args, OutputFormat format)
    {
        using var cancellation = new CancellationTokenSource(ServicePatience);
        // Only Unreachable counts as failure; any other deactivation outcome goes on to print the
        // status and return 0.
        if (service.DeactivateAsync(cancellation.Token).GetAwaiter().GetResult() == DeactivationOutcome.Unreachable)
        {
            return Unreachable(service, format);
        }

        // Read with the same token, so it gets whatever is left of the 30 seconds after the
        // deactivation call.
        var status = service.Status(cancellation.Token);
        Write(service, status, args, format);
        return 0;
    }

    /// <summary>No answer from the service: either it could not be reached, or it cannot be believed about it.</summary>
    private static int Unreachable(LicenceService service, OutputFormat format)
    {
        // Both branches use the LICENSING_UNREACHABLE code; ClockDiffers only chooses the message,
        // telling a clock more than five minutes off apart from no answer at all.
        if (service.ClockDiffers)
        {
            CliOutput.Error(
                "LICENSING_UNREACHABLE",
                "The licensing service answered, but this computer's clock differs from the service's by more than five minutes, so the answer cannot be trusted. Nothing was changed.",
                "Set this computer's date and time correctly, and try again.",
                format);
            return 5;
        }

        // The hint names the host of the current licensing instance, the one the service was to
        // reach.
        CliOutput.Error(
            "LICENSING_UNREACHABLE",
            "The licensing service could not be reached, or gave no answer this build can verify. Nothing was changed.",
            $"Check the connection to https://{LicensingInstance.Current.Host} and try again.",
            format);
        return 5;
    }

    private static LicenceStatus Renewed(LicenceService service, TimeSpan age)
    {
        // Disposed when Renewed returns, which is after the result has been obtained
        // synchronously.
        using var cancellation = new CancellationTokenSource(RenewalPatience);
        // GetAwaiter().GetResult() blocks until the task ends and rethrows a failure as itself
        // rather than wrapped in an AggregateException.
        return service.RenewIfDueAsync(age, cancellation.Token).GetAwaiter().GetResult();
    }

    /// <summary>Why the licence is not usable, and what to do about it.</summary>
    internal static (string Problem, string Hint) Explain(LicenceStatus status)
    {
        // Only the CI source changes the wording; every other source is worded as this machine's
        // licence.
        var ci = status.Source == LicenceSource.CiLicence;
        var subject = ci ? "The CI licence" : "This machine's licence";

        // Arms are tried in order. The trial arm must stay above the general Expired arm, and the
        // CI Unverified arm above the general Unverified arm, or those cases would get the wrong
        // message.
        return status.State switch
        {
            LicenceState.None => ("prinevik-cli needs a licence, and this machine has none.", NoLicenceHint),
            LicenceState.Expired when status.Details?.Kind == LicenceKind.Trial
                => ($"This machine's trial ended{On(status.Details?.Expiry)}.", BuyHint),
            LicenceState.Expired
                => ($"{subject} has expired{On(status.Details?.Expiry)}.", "Renew the subscription, then run 'prinevik-cli license status' to verify the licence again."),
            LicenceState.Suspended
                => ($"{subject} is suspended.", "Write to support@licensing.example."),
            LicenceState.Moved
                => (status.MovedTo is { } moved ? $"This machine's licence was moved to another machine, \"{moved}\"." : "This machine's licence was moved to another machine.",
                    "Run 'prinevik-cli license activate <key> --take-over' to move it back here."),
            LicenceState.Unverified when ci
                => ("The CI licence file has passed the end of its validity.", "Ask for a renewed licence file, and give it in its place."),
            LicenceState.Unverified
                => ($"{subject} has not been verified online for 7 days{Since(status.Details?.Issued)}.", "Connect to the Internet and run 'prinevik-cli license status'."),
            _ => status.Problem switch
            {
                LicenceProblem.IssuedInFuture => ($"{subject} was issued in the future: this computer's clock is wrong.", "Set the clock right and try again."),
                LicenceProblem.OtherMachine => (
                    "The stored licence was activated on another computer or for another Windows user.",
                    "Activate this machine with 'prinevik-cli license activate <key>', or give a CI licence in PRINEVIK_LICENSE or PRINEVIK_LICENSE_FILE."),
                _ when ci => (
                    "The CI licence given in PRINEVIK_LICENSE or PRINEVIK_LICENSE_FILE is not a valid licence for this build of prinevik.",
                    "Unset PRINEVIK_LICENSE and PRINEVIK_LICENSE_FILE to use this machine's licence, or use prinevik-ci, which needs none."),
                _ => (
                    "The stored licence is not valid for this build of prinevik.",
                    "Activate this machine with 'prinevik-cli license activate <key>', or give a CI licence in PRINEVIK_LICENSE or PRINEVIK_LICENSE_FILE."),
            },
        };
    }

    /// <summary>
    /// Null gives an empty string, so "has expired." still reads as a whole sentence; otherwise the
    /// UTC date in yyyy-MM-dd form follows " on ".
    /// </summary>
    private static string On(DateTimeOffset? when) =>
        when is not { } value ? string.Empty : " on " + value.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Built like On, with the issue date shown as the last verification.
    /// </summary>
    private static string Since(DateTimeOffset? when) =>
        when is not { } value ? string.Empty : " (last verified " + value.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ")";

    private static string Describe(OtherMachine machine)
    {
        // The activation gives only a date, while the last verification below also gives the UTC
        // time of day.
        var when = "activated " + machine.Activated.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        string? verified = machine.LastVerified is not { } value
            ? null
            : ", last verified " + value.UtcDateTime.ToString("yyyy-MM-dd HH:mm 'UTC'", CultureInfo.InvariantCulture);

        // With no label the text starts "one", so the message reads "active on another machine:
        // one activated ..."; a label is quoted instead.
        return machine.Label is null
            ? $"one {when}{verified}"
            : $"\"{machine.Label}\", {when}{verified}";
    }

    private static void Write(LicenceService service, LicenceStatus status, ArgumentList args, OutputFormat format)
    {
        // Output goes to --out or -o when given, else wherever CliOutput chooses; every path below
        // ends with Commit before disposal.
        using var output = new CliOutput(
            format,
            args.GetValue("out", "o"),
            args.HasFlag("quiet"),
            args.HasFlag("verbose"));

        // Both the JSON and the text forms are built from the same LicenceResult, so they show the
        // same camelCased values.
        var result = ToResult(service, status);
        if (output.IsJson)
        {
            output.Json(result, LicenceJsonContext.Default.LicenceResult);
            output.Commit();
            return;
        }

        // The kind is shown in parentheses only when the status has details.
        output.Line($"Licence:  {result.State}{(result.Kind is null ? string.Empty : $" ({result.Kind})")}");
        if (!status.IsValid)
        {
            // Explain depends only on the status, so this call and the Hint one further down give
            // matching text.
            output.Line($"Why:      {Explain(status).Problem}");
        }
        if (result.Holder is not null)
        {
            output.Line($"Holder:   {result.Holder}");
        }
        if (result.ExpiresUtc is not null)
        {
            output.Line($"Expires:  {result.ExpiresUtc}");
        }
        // The beta note is indented to sit under the value column of the lines above.
        if (status.Details?.Kind == LicenceKind.Beta)
        {
            output.Line("          A beta licence, for testing prinevik.");
        }
        // Compares with the string ToResult writes for a CI source, not with the enum.
        if (result.Source == "ciLicence")
        {
            output.Line("Source:   CI licence from the environment");
        }
        // Present only when the licence details carry a machine id; "verified" is the issue time,
        // and the offline limit is shown when known.
        if (result.Machine is { } machine)
        {
            output.Line($"Machine:  {machine.Label ?? "(no label)"}, verified {machine.VerifiedUtc}"
                + (machine.ValidUntilUtc is null ? string.Empty : $", licensed offline until {machine.ValidUntilUtc}"));
        }
        output.Line($"Service:  {service.Instance.Host}");
        if (!status.IsValid)
        {
            output.Line($"Hint:     {Explain(status).Hint}");
        }
        output.Commit();
    }

    private static LicenceResult ToResult(LicenceService service, LicenceStatus status)
    {
        var details = status.Details;

        // Enum values are camelCased and dates formatted as UTC text, so the JSON does not depend
        // on culture or the local time zone.
        return new LicenceResult(
            SchemaVersion: 1,
            State: Camel(status.State.ToString()),
            Reason: status.State == LicenceState.Valid || status.Problem == LicenceProblem.None ? null : Camel(status.Problem.ToString()),
            Source: status.Source switch { LicenceSource.Machine => "machine", LicenceSource.CiLicence => "ciLicence", _ => "none" },
            Instance: service.Instance.Name,
            Holder: details?.Holder,
            Kind: details is null ? null : Camel(details.Kind.ToString()),
            BetaChannel: details?.BetaChannel ?? false,
            ExpiresUtc: Utc(details?.Expiry),
            Machine: details?.MachineId is null
                ? null
                : new LicenceMachineDto(details.MachineLabel, Utc(details.Issued), Utc(details.ValidUntil)),
            MovedTo: status.MovedTo);
    }

    /// <summary>
    /// Null stays null, so absent dates are left out of the result instead of becoming empty
    /// strings.
    /// </summary>
    private static string? Utc(DateTimeOffset? value) =>
        value?.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

    /// <summary>
    /// This needs a non-empty name, and enum names are never empty. For example "IssuedInFuture"
    /// becomes "issuedInFuture". Only the first character changes, so "CiLicence" becomes
    /// "ciLicence".
    /// </summary>
    private static string Camel(string name) =>
        char.ToLowerInvariant(name[0]) + name[1..];
}
