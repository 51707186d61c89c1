/*
 * Decides whether a licence entitlement lets the user run compliance, run a scan, export, or use a
 * named feature, and derives the trial figures a screen shows. Every gate first calls IsUsable,
 * which checks the declared status and then the start and expiry dates. Compliance then applies
 * the project check; a scan adds the trial verdict and the check count; an export adds the
 * "excelExport" feature switch and the trial verdict before sizing an ExportAllowance. Refusals
 * come back as Permission values carrying a cause, a message and a next step, while a null
 * entitlement throws ArgumentNullException. The class holds no state, and the caller passes now,
 * so one instant governs every comparison.
 */
using System;
using System.Globalization;
using BWICCompliance.Core.Model.Licensing;

namespace BWICCompliance.Core.Services
{
    public static class EntitlementPolicy
    {
        /// <summary>
        /// Licence state is tested before the project, so an expired licence on the wrong model
        /// reports the expiry first.
        /// </summary>
        public static Permission MayRunCompliance(Entitlement entitlement, string currentProjectId, DateTimeOffset now)
        {
            Permission usable = IsUsable(entitlement, now);
            if (!usable.IsAllowed)
            {
                return usable;
            }

            return CoversProject(entitlement, currentProjectId);
        }

        // Running checks uses one from the allowance, so a trial on its last one is refused here
        // even though the store still names it Active. That keeps the refusal the same at every
        // place the API is called, rather than each caller checking the allowance a second time.
        public static Permission MayRunScan(Entitlement entitlement, string currentProjectId, DateTimeOffset now)
        {
            Permission allowed = MayRunCompliance(entitlement, currentProjectId, now);
            if (!allowed.IsAllowed)
            {
                return allowed;
            }

            // Reads only the stored trial status; counting checks is left to the next test.
            Permission trial = TrialVerdict(entitlement);
            if (!trial.IsAllowed)
            {
                return trial;
            }

            // Applies to any plan that sets MaxChecks, not only trials. With MaxChecks 10, a count
            // of 9 passes and 10 is refused with "The trial covers 10 Scan Model runs…". A missing
            // count reads as 0.
            if (!entitlement.MaxChecks.HasValue || Used(entitlement.ChecksUsedTotal) < entitlement.MaxChecks.Value)
            {
                return Permission.Allowed();
            }

            return CheckLimit(entitlement.MaxChecks);
        }

        /// <summary>
        /// Same rules as ForExport, keeping only the verdict and discarding the counts.
        /// </summary>
        public static Permission MayExport(Entitlement entitlement, string currentProjectId, int resultCount, DateTimeOffset now)
        {
            return ForExport(entitlement, currentProjectId, resultCount, now).Permission;
        }

        // How many of a register's openings a user may take out.
        public static ExportAllowance ForExport(Entitlement entitlement, string currentProjectId, int resultCount, DateTimeOffset now)
        {
            // A negative count is treated as zero openings, so every allowance is built from a
            // count of zero or more.
            if (resultCount < 0)
            {
                resultCount = 0;
            }

            Permission allowed = MayRunCompliance(entitlement, currentProjectId, now);
            if (!allowed.IsAllowed)
            {
                return ExportAllowance.Refused(allowed, resultCount);
            }

            // Refuses only when the plan explicitly switches "excelExport" off; a plan that never
            // mentions the key may export.
            Permission feature = MayUseFeature(entitlement, "excelExport", now);
            if (!feature.IsAllowed)
            {
                return ExportAllowance.Refused(feature, resultCount);
            }

            Permission trial = TrialVerdict(entitlement);
            if (!trial.IsAllowed)
            {
                return ExportAllowance.Refused(trial, resultCount);
            }

            // Both a missing limit and a non-positive one mean no cap, the same rule
            // OpeningsPerExport reports.
            if (!entitlement.MaxOpeningsPerExport.HasValue)
            {
                return ExportAllowance.Unmetered(resultCount);
            }

            int limit = entitlement.MaxOpeningsPerExport.Value;
            if (limit <= 0)
            {
                return ExportAllowance.Unmetered(resultCount);
            }

            // With a limit of 50, 50 results come out whole and 120 come out partial, with the
            // limit kept for the allowance to size the part.
            return resultCount <= limit
                ? ExportAllowance.Whole(resultCount, limit)
                : ExportAllowance.Partial(resultCount, limit);
        }

        // Null means the plan does not meter checks; zero means the trial has used the last one
        // and has not been refreshed since.
        public static int? RemainingChecks(Entitlement entitlement)
        {
            // With MaxChecks 25 and 30 recorded, Left returns 0 rather than -5; with no count
            // recorded it returns 25.
            if (entitlement == null)
            {
                throw new ArgumentNullException("entitlement");
            }

            return Left(entitlement.MaxChecks, entitlement.ChecksUsedTotal);
        }

        // Null means the plan does not cap an export.
        public static int? OpeningsPerExport(Entitlement entitlement)
        {
            if (entitlement == null)
            {
                throw new ArgumentNullException("entitlement");
            }

            int? limit = entitlement.MaxOpeningsPerExport;
            // A limit of zero or less is reported as null, so a caller never shows "0 openings per
            // export" for a plan ForExport leaves unmetered.
            return limit.HasValue && limit.Value > 0 ? limit : null;
        }

        // Null outside a trial, because a paid plan has no trial to show.
        public static TrialState TrialStateOf(Entitlement entitlement, DateTimeOffset now)
        {
            if (entitlement == null)
            {
                throw new ArgumentNullException("entitlement");
            }

            // Any type other than Trial, including Unknown, gets no trial state.
            if (entitlement.Type != LicenceType.Trial)
            {
                return null;
            }

            // Status falls back to the clock only when the store gave none. The figures beside it
            // are raw claims, except that the used count is clamped to zero or more and the export
            // cap drops non-positive limits.
            return new TrialState(
                TrialStatusOf(entitlement, now),
                entitlement.StartsUtc,
                entitlement.ExpiresUtc,
                RemainingDays(entitlement, now),
                Used(entitlement.ChecksUsedTotal),
                entitlement.MaxChecks,
                OpeningsPerExport(entitlement));
        }

        // The days left before the Valid To date. Never negative: a lapsed trial reads as ended,
        // which the status already says, rather than as a negative count.
        public static int? RemainingDays(Entitlement entitlement, DateTimeOffset now)
        {
            if (entitlement == null)
            {
                throw new ArgumentNullException("entitlement");
            }

            // Without an expiry the count of days left is unknown, not zero.
            if (!entitlement.ExpiresUtc.HasValue)
            {
                return null;
            }

            double days = (entitlement.ExpiresUtc.Value - now).TotalDays;
            // Whole days only: 2.7 days left reads as 2, 0.3 as 0, and a past expiry also reads as
            // 0.
            return days <= 0 ? 0 : (int)Math.Floor(days);
        }

        // A plan's switch overrides its tier, which is what lets two plans share one.
        public static Permission MayUseFeature(Entitlement entitlement, string featureKey, DateTimeOffset now)
        {
            Permission usable = IsUsable(entitlement, now);
            if (!usable.IsAllowed)
            {
                return usable;
            }

            // A key that is missing, or set to true, allows; only an explicit false refuses.
            if (entitlement.Features.TryGetValue(featureKey, out bool included) && !included)
            {
                return Permission.Refused(
                    PermissionCause.FeatureNotIncluded,
                    "This feature is not included in the " + Describe(entitlement.Type) + " plan.",
                    "See Help for the plans that include it.");
            }

            return Permission.Allowed();
        }

        private static Permission IsUsable(Entitlement entitlement, DateTimeOffset now)
        {
            if (entitlement == null)
            {
                throw new ArgumentNullException("entitlement");
            }

            // Only Active can pass. Every other status refuses with its own cause, and expired
            // alone points to renewal.
            switch (entitlement.Status)
            {
                case LicenceStatus.Expired:
                    return Permission.Refused(
                        PermissionCause.Expired,
                        "This licence has expired.",
                        "Renew it, then use Refresh in Help.");

                case LicenceStatus.Suspended:
                    return Permission.Refused(
                        PermissionCause.NotActive,
                        "This licence is suspended.",
                        "Contact support@vendor.example.");

                case LicenceStatus.Cancelled:
                    return Permission.Refused(
                        PermissionCause.NotActive,
                        "This licence has been cancelled.",
                        "Contact support@vendor.example.");

                // The next step names the start date when one is known, written invariantly as
                // day, month name and year.
                case LicenceStatus.Pending:
                    return Permission.Refused(
                        PermissionCause.NotActive,
                        "This licence has been issued but has not started yet.",
                        entitlement.StartsUtc == null
                            ? "Use Refresh in Help once it has."
                            : "It starts on " + entitlement.StartsUtc.Value.UtcDateTime.ToString("d MMMM yyyy", CultureInfo.InvariantCulture) + ".");

                case LicenceStatus.Active:
                    // The declared status is the authority on lapse, not the date alone: the issuer
                    // can end a licence before its date, and writes that into the status and the
                    // valid-to claim together. The date still catches a licence whose status was
                    // never brought round to match it.
                    if (entitlement.ExpiresUtc.HasValue)
                    {
                        DateTimeOffset expiry = entitlement.ExpiresUtc.Value;
                        // At the exact expiry instant the licence is already refused.
                        if (expiry <= now)
                        {
                            return Permission.Refused(
                                PermissionCause.Expired,
                                "This licence expired on " + expiry.UtcDateTime.ToString("d MMMM yyyy", CultureInfo.InvariantCulture) + ".",
                                "Renew it, then use Refresh in Help.");
                        }
                    }

                    if (entitlement.StartsUtc.HasValue)
                    {
                        DateTimeOffset starts = entitlement.StartsUtc.Value;
                        // At the exact start instant the licence is allowed, the mirror of the
                        // expiry test.
                        if (starts > now)
                        {
                            return Permission.Refused(
                                PermissionCause.NotActive,
                                "This licence does not start until " + starts.UtcDateTime.ToString("d MMMM yyyy", CultureInfo.InvariantCulture) + ".",
                                "Use Refresh in Help on or after that date.");
                        }
                    }

                    return Permission.Allowed();

                default:
                    // Anything this version does not recognise fails closed.
                    return Permission.Refused(
                        PermissionCause.NotActive,
                        "This licence is in a state this version does not recognise.",
                        "Update BWIC Compliance, or contact support@vendor.example.");
            }
        }

        private static Permission CoversProject(Entitlement entitlement, string currentProjectId)
        {
            // A licence with no project id unlocks on any model. A project licence never widens
            // to another one.
            if (string.IsNullOrWhiteSpace(entitlement.ProjectId))
            {
                return Permission.Allowed();
            }

            // A project licence with an unregistered model is refused under its own cause, so the
            // hint can send the user to register the model.
            if (string.IsNullOrWhiteSpace(currentProjectId))
            {
                return Permission.Refused(
                    PermissionCause.ProjectNotRegistered,
                    "This licence covers one project, and the open model has not been registered as that project.",
                    "Open Project Settings and register this model, or open the model this licence covers.");
            }

            // Ordinal, so project ids differing only in letter case count as different projects.
            return string.Equals(entitlement.ProjectId, currentProjectId, StringComparison.Ordinal)
                ? Permission.Allowed()
                : Permission.Refused(
                    PermissionCause.WrongProject,
                    "This licence covers one project, and the open model is a different one.",
                    "Open the model this licence covers, or contact support@vendor.example to move the licence.");
        }

        /// <summary>
        /// Uses the stored status and not the clock, so a trial the store has not yet ruled on
        /// (Unknown) is allowed here and left to the date and count tests.
        /// </summary>
        private static Permission TrialVerdict(Entitlement entitlement)
        {
            switch (entitlement.TrialStatus)
            {
                case TrialStatus.Expired:
                    return Permission.Refused(
                        PermissionCause.Expired,
                        "The trial period has ended.",
                        "See Help for how to obtain a licence.");

                case TrialStatus.CheckLimitReached:
                    return CheckLimit(entitlement.MaxChecks);
            }

            return Permission.Allowed();
        }

        /// <summary>
        /// The number appears in the message only when the plan states a limit.
        /// </summary>
        private static Permission CheckLimit(int? limit)
        {
            return Permission.Refused(
                PermissionCause.TrialLimitReached,
                limit.HasValue
                    ? "The trial covers " + Number(limit.Value) + " Scan Model runs across all projects, and they have all been used."
                    : "The trial's Scan Model runs have all been used.",
                "A licence removes the limit. Everything already assessed stays on the dashboard. See Help for how to obtain a licence.");
        }

        // The store's ruling is the authority; the clock is only the fallback for a claim that
        // predates it, so a store that has ruled is believed rather than re-derived.
        private static TrialStatus TrialStatusOf(Entitlement entitlement, DateTimeOffset now)
        {
            if (entitlement.TrialStatus != TrialStatus.Unknown)
            {
                return entitlement.TrialStatus;
            }

            // Either the declared status or a reached expiry date ends the trial, and ending is
            // checked before the check count.
            if (entitlement.Status == LicenceStatus.Expired
                || (entitlement.ExpiresUtc.HasValue && entitlement.ExpiresUtc.Value <= now))
            {
                return TrialStatus.Expired;
            }

            // With MaxChecks 5 and 5 used, the trial reads CheckLimitReached, which is the same
            // threshold MayRunScan refuses at.
            if (entitlement.MaxChecks.HasValue && Used(entitlement.ChecksUsedTotal) >= entitlement.MaxChecks.Value)
            {
                return TrialStatus.CheckLimitReached;
            }

            return TrialStatus.Active;
        }

        private static int Used(int? total)
        {
            // Missing or negative counts read as zero, so a damaged claim never adds checks back.
            return total.HasValue && total.Value >= 0 ? total.Value : 0;
        }

        private static int? Left(int? limit, int? used)
        {
            if (!limit.HasValue)
            {
                return null;
            }

            int left = limit.Value - Used(used);
            // Clamped at zero, so overuse never shows as a negative allowance.
            return left < 0 ? 0 : left;
        }

        private static string Number(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string Describe(LicenceType type)
        {
            // Unknown reads as "current", giving "not included in the current plan" rather than an
            // enum name.
            return type == LicenceType.Unknown ? "current" : type.ToString();
        }
    }
}
