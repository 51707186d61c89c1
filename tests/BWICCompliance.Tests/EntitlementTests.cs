/*
 * Tests EntitlementService, which answers scan, feature and export questions from a LicenceReading
 * and a clock. It also tests MeteredUsage, which asks the service and then a usage consumer before
 * a scan counts. The cases cover readings that are missing or not in force, and then a licensed
 * reading held to its expiry, not-before time, status, trial counts, project id and feature flags.
 * The service is built from a delegate returning a fixed reading and from a clock set to Now, so
 * the claim dates decide each outcome. RecordingConsumer captures every consume call, so the tests
 * can check the call order, the release flag and the consumption id a release reuses.
 */
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// What the licence refuses, and why: nothing is allowed without a reading that says the licence is
/// in force, and a licence in force is held to its claims. Then the meter that counts a Scan Model
/// run and gives it back when the scan fails.
/// </summary>
public class EntitlementTests
{
    /// <summary>
    /// Fixed instant the claim dates are measured against; the expiry and not-before values in the
    /// tests sit either side of it.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 3, 1, 12, 0, 0, TimeSpan.Zero);

    [Fact]
    public void A_reading_that_is_not_in_force_refuses_everything_with_its_own_cause()
    {
        // Claims that would allow use on their own, attached below to the expired reading.
        var active = Claims(("license_status", "active"), ("license_expires", "2030-01-01T00:00:00Z"));
        var cases = new (LicenceReading? Reading, PermissionCause Cause)[]
        {
            (null, PermissionCause.NotLicensed),
            (LicenceReading.NotActivated("Not activated."), PermissionCause.NotLicensed),
            (LicenceReading.Unconfirmed("Grace has run out."), PermissionCause.NotConfirmed),
            // Claims that still say active do not outweigh a reading that says expired.
            (LicenceReading.Expired("Expired.", active), PermissionCause.Expired),
        };

        // Every case must refuse scans, features and exports with the same cause, and the export
        // must grant nothing.
        foreach (var (reading, cause) in cases)
        {
            var service = Service(reading);
            Assert.Equal(cause, service.MayRunScan(null).Cause);
            Assert.Equal(cause, service.MayUseFeature(FeatureKeys.ExcelExport).Cause);
            // Twelve openings are asked for and none are granted.
            var allowance = service.AllowanceForExport(null, 12);
            Assert.False(allowance.Permission.IsAllowed);
            Assert.Equal(cause, allowance.Permission.Cause);
            Assert.Equal(0, allowance.Granted);
        }
    }

    [Fact]
    public void A_licence_in_force_is_held_to_its_dates()
    {
        // An active licence whose expiry is already past at Now reads as expired.
        var lapsed = Service(LicenceReading.Licensed(
            Claims(("license_status", "active"), ("license_expires", "2026-02-28T00:00:00Z")), "Licensed."));
        Assert.Equal(PermissionCause.Expired, lapsed.MayRunScan(null).Cause);

        // A not-before time later than Now means the licence is not yet active.
        var notStarted = Service(LicenceReading.Licensed(
            Claims(("license_status", "active"), ("nbf", "2026-04-01T00:00:00Z")), "Licensed."));
        Assert.Equal(PermissionCause.NotActive, notStarted.MayRunScan(null).Cause);

        // A suspended status reads as not active even though the reading itself is licensed.
        var suspended = Service(LicenceReading.Licensed(Claims(("license_status", "suspended")), "Licensed."));
        Assert.Equal(PermissionCause.NotActive, suspended.MayUseFeature(FeatureKeys.ExcelExport).Cause);
    }

    [Fact]
    public void A_trial_on_its_last_check_may_scan_and_one_past_it_may_not()
    {
        // Nine of ten checks used leaves one, so the scan is allowed. ChecksUsed stays at 9, so
        // asking does not use a check.
        var lastOne = Service(Trial(maxChecks: 10, used: 9));
        Assert.True(lastOne.MayRunScan(null).IsAllowed);
        Assert.Equal(1, lastOne.RemainingChecks());
        Assert.Equal(9, lastOne.Trial!.ChecksUsed);

        // Ten of ten used leaves zero remaining, the trial counts as ended, and the cause is the
        // trial limit.
        var spent = Service(Trial(maxChecks: 10, used: 10));
        Assert.Equal(PermissionCause.TrialLimitReached, spent.MayRunScan(null).Cause);
        Assert.Equal(0, spent.RemainingChecks());
        Assert.True(spent.Trial!.HasEnded);
    }

    [Fact]
    public void A_project_licence_covers_only_its_registered_project()
    {
        // A licence bound to project P-1.
        var service = Service(LicenceReading.Licensed(
            Claims(("license_status", "active"), ("project_id", "P-1")), "Licensed."));

        // Giving no project id is a different cause from giving the wrong one.
        Assert.Equal(PermissionCause.ProjectNotRegistered, service.MayRunScan(null).Cause);
        Assert.Equal(PermissionCause.WrongProject, service.MayRunScan("P-2").Cause);
        // The id comparison is case-sensitive: p-1 does not match P-1.
        Assert.Equal(PermissionCause.WrongProject, service.AllowanceForExport("p-1", 3).Permission.Cause);
        Assert.True(service.MayRunScan("P-1").IsAllowed);
    }

    [Fact]
    public void A_feature_switched_off_refuses_the_feature_and_the_export_that_needs_it()
    {
        // Feature flags are the fifth LicenceClaims argument, and here ExcelExport is switched
        // off.
        var service = Service(LicenceReading.Licensed(new LicenceClaims(
            Strings(("sub", "user-1"), ("license_status", "active")), null, null, null,
            new Dictionary<string, bool> { [FeatureKeys.ExcelExport] = false }), "Licensed."));

        Assert.Equal(PermissionCause.FeatureNotIncluded, service.MayUseFeature(FeatureKeys.ExcelExport).Cause);
        // The export needs the ExcelExport feature, so it is refused with the same cause.
        Assert.Equal(PermissionCause.FeatureNotIncluded, service.AllowanceForExport(null, 5).Permission.Cause);
        // AnnularGap is not mentioned in the flags and is allowed.
        Assert.True(service.MayUseFeature(FeatureKeys.AnnularGap).IsAllowed);
    }

    [Fact]
    public void An_export_over_the_trial_cap_is_cut_to_the_cap()
    {
        // A trial whose export cap is 200 openings.
        var service = Service(Trial(maxChecks: 10, used: 1, maxExport: 200));

        // A request for 201 is allowed but cut to 200 and marked as truncated.
        var over = service.AllowanceForExport(null, 201);
        Assert.True(over.Permission.IsAllowed);
        Assert.True(over.IsTruncated);
        Assert.Equal(200, over.Granted);

        // Asking for exactly the cap is not truncated.
        Assert.False(service.AllowanceForExport(null, 200).IsTruncated);
    }

    [Fact]
    public async Task A_counted_scan_that_fails_is_given_back_under_the_id_it_was_counted_under()
    {
        // This consumer grants every call.
        var consumer = new RecordingConsumer(UsageAnswer.Granted());
        var meter = new MeteredUsage(Service(Trial(maxChecks: 10, used: 3)), consumer, new SilentLogger());

        // Counting the scan makes the first consume call under a consumption id.
        var grant = await meter.ForScanAsync("P-1");
        Assert.True(grant.IsGranted);

        // The scan fails here; the command gives the run back before rethrowing.
        await meter.ReleaseAsync(grant);

        // Two calls: the consume, then a release carrying the same kind, project and consumption
        // id.
        Assert.Equal(2, consumer.Calls.Count);
        Assert.False(consumer.Calls[0].Release);
        Assert.True(consumer.Calls[1].Release);
        Assert.Equal(UsageKind.Check, consumer.Calls[1].Kind);
        Assert.Equal(consumer.Calls[0].ConsumptionId, consumer.Calls[1].ConsumptionId);
        Assert.Equal("P-1", consumer.Calls[1].ProjectId);
    }

    [Fact]
    public async Task A_scan_the_licence_or_the_server_refuses_is_never_granted()
    {
        // Consumer that must stay empty through both the local refusal and the release of a
        // refused grant.
        var untouched = new RecordingConsumer(UsageAnswer.Granted());
        // The trial is spent, so the service refuses and the consumer is never called.
        var refusedLocally = await new MeteredUsage(
            Service(Trial(maxChecks: 10, used: 10)), untouched, new SilentLogger()).ForScanAsync(null);
        Assert.False(refusedLocally.IsGranted);
        Assert.Equal(PermissionCause.TrialLimitReached, refusedLocally.Permission.Cause);
        Assert.Empty(untouched.Calls);

        // When the server cannot be reached the scan is refused as not confirmed; it is not
        // allowed offline.
        var unreachable = await new MeteredUsage(
            Service(Trial(maxChecks: 10, used: 1)), new RecordingConsumer(UsageAnswer.Unreachable("offline")), new SilentLogger())
            .ForScanAsync(null);
        Assert.False(unreachable.IsGranted);
        Assert.Equal(PermissionCause.NotConfirmed, unreachable.Permission.Cause);

        // A server refusal carries its own cause through to the grant.
        var refused = await new MeteredUsage(
            Service(Trial(maxChecks: 10, used: 1)),
            new RecordingConsumer(UsageAnswer.Refused(PermissionCause.ServerRefusal, "No.")), new SilentLogger())
            .ForScanAsync(null);
        Assert.False(refused.IsGranted);
        Assert.Equal(PermissionCause.ServerRefusal, refused.Permission.Cause);

        // A refused grant has nothing to give back.
        await new MeteredUsage(Service(Trial(maxChecks: 10, used: 1)), untouched, new SilentLogger()).ReleaseAsync(refused);
        Assert.Empty(untouched.Calls);
    }

    /// <summary>
    /// The delegate returns the reading as given; the null-forgiving operator lets the null case
    /// reach the service.
    /// </summary>
    private static EntitlementService Service(LicenceReading? reading) =>
        new(() => reading!, new FixedClock(Now));

    /// <summary>
    /// Builds a licensed trial reading whose numeric claims hold the check limit, the checks used
    /// and, when given, the export cap. Its expiry lies after Now.
    /// </summary>
    private static LicenceReading Trial(int maxChecks, int used, int? maxExport = null)
    {
        var numbers = new Dictionary<string, long>
        {
            ["max_checks"] = maxChecks,
            ["checks_used_total"] = used,
        };
        // The export-cap claim is present only when a cap is given.
        if (maxExport.HasValue)
        {
            numbers["max_export_openings"] = maxExport.Value;
        }

        return LicenceReading.Licensed(new LicenceClaims(
            Strings(("sub", "user-1"), ("license_type", "trial"), ("license_status", "active"),
                ("license_expires", "2026-03-15T00:00:00Z")),
            numbers, null, null, null), "Trial.");
    }

    /// <summary>
    /// String-only claims with a fixed subject put first; the other four LicenceClaims arguments
    /// are null.
    /// </summary>
    private static LicenceClaims Claims(params (string Name, string Value)[] strings) =>
        new(Strings(strings.Prepend(("sub", "user-1")).ToArray()), null, null, null, null);

    /// <summary>
    /// ToDictionary throws on a repeated name, so each claim name may appear only once.
    /// </summary>
    private static IReadOnlyDictionary<string, string> Strings(params (string Name, string Value)[] strings) =>
        strings.ToDictionary(s => s.Name, s => s.Value);

    /// <summary>
    /// Clock that returns the instant it was built with.
    /// </summary>
    private sealed class FixedClock(DateTimeOffset now) : IClock
    {
        public DateTimeOffset UtcNow { get; } = now;
    }

    /// <summary>
    /// Answers every call with the same UsageAnswer and records the kind, project, consumption id
    /// and release flag; the amount is not recorded.
    /// </summary>
    private sealed class RecordingConsumer(UsageAnswer answer) : IUsageConsumer
    {
        public List<(UsageKind Kind, string ProjectId, string ConsumptionId, bool Release)> Calls { get; } = new();

        public Task<UsageAnswer> ConsumeAsync(
            UsageKind kind, int amount, string projectId, string consumptionId, bool release = false,
            CancellationToken cancellationToken = default)
        {
            Calls.Add((kind, projectId, consumptionId, release));
            return Task.FromResult(answer);
        }
    }

    /// <summary>
    /// Discards all log output; ForScope returns the same instance.
    /// </summary>
    private sealed class SilentLogger : IAppLogger
    {
        public void Debug(string message) { }
        public void Info(string message) { }
        public void Warn(string message) { }
        public void Error(string message, Exception? exception = null) { }
        public IAppLogger ForScope(string scope) => this;
    }
}
