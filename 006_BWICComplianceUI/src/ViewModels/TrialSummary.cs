using System;
using System.Globalization;

using BWICCompliance.Core.Model.Licensing;

namespace BWICCompliance.UI.ViewModels
{
    /// <summary>
    /// The licence page's remaining-trial block, as the values it shows: the days,
    /// the Scan Model runs used and left, and the openings an export may contain.
    /// <see cref="From"/> is where a trial state is turned into them, so the page
    /// gets rows and has nothing of the trial rules of its own, and so those rules
    /// are testable without a form.
    /// </summary>
    public sealed class TrialSummary
    {
        private TrialSummary(string statusText, string started, string expires,
            string days, string checks, string checksRemaining,
            string exportSize, string exportNote, bool hasEnded)
        {
            StatusText = statusText;
            Started = started;
            Expires = expires;
            Days = days;
            Checks = checks;
            ChecksRemaining = checksRemaining;
            ExportSize = exportSize;
            ExportNote = exportNote;
            HasEnded = hasEnded;
        }

        public string StatusText { get; }

        public string Started { get; }
        public string Expires { get; }

        public string Days { get; }
        public string Checks { get; }
        public string ChecksRemaining { get; }

        public string ExportSize { get; }
        public string ExportNote { get; }

        public bool HasEnded { get; }

        /// <summary>
        /// From whatever <paramref name="trial"/> the license reader found — null when
        /// none stands, in which case the page shows nothing.
        /// </summary>
        public static TrialSummary From(TrialState trial)
        {
            // No trial yields no summary at all, not an empty one; the page shows the block only
            // when this is non-null.
            if (trial == null) return null;

            return new TrialSummary(
                Describe(trial.Status),
                Day(trial.StartsUtc),
                Day(trial.ExpiresUtc),
                trial.DaysRemaining == null
                    ? "no time limit"
                    : Count(trial.DaysRemaining.Value) + " day" + (trial.DaysRemaining.Value == 1 ? "" : "s") + " remaining",
                Allowance(trial.ChecksUsed, trial.MaxChecks),
                Remaining(trial.ChecksRemaining),
                Cap(trial.MaxOpeningsPerExport),
                Note(trial.MaxOpeningsPerExport),
                trial.HasEnded);
        }

        //  Plain words — a reader is an Operator doing a small thing, not a clerk.
        private static string Describe(TrialStatus status) => status switch
        {
            TrialStatus.Active => "Active",
            TrialStatus.Expired => "Ended — the 14 days are up",
            TrialStatus.CheckLimitReached => "Ended — every Scan Model run has been used",
            _ => "Active"
        };

        /// <summary>
        /// A null limit drops the "of" part: 3 used with a limit of 10 reads "3 of 10 used", with
        /// no limit just "3 used".
        /// </summary>
        private static string Allowance(int used, int? limit) =>
            limit == null ? Count(used) + " used" : Count(used) + " of " + Count(limit.Value) + " used";

        private static string Remaining(int? left) =>
            left == null ? "no limit" : Count(left.Value) + " remaining";

        /// <summary>
        /// The opening sentence is always present; only the second half depends on whether a cap
        /// was issued. With 50 it names 50 twice, as the cap and as how far a larger model is
        /// written.
        /// </summary>
        private static string Note(int? openings) =>
            "The trial ends at whichever of the two comes first, and the Scan Model count is for the whole account, across every project. "
            + (openings == null
                ? "No export limit was issued with this licence, so every export carries the whole model. On a trial that normally means a field is missing from the licence record — please report it."
                : "Exporting is unlimited: you may export as often as you like, and it uses nothing up. What is limited is what goes INSIDE each file — at most "
                    + Count(openings.Value)
                    + " openings. A model with more is written up to "
                    + Count(openings.Value)
                    + " and states at the top of the schedule that it is partial; the openings left out stay on the dashboard.");

        /// <summary>
        /// Cap and Note take the same value, so their wording about a missing cap must agree;
        /// change both together.
        /// </summary>
        private static string Cap(int? openings) =>
            openings == null ? "not limited — no cap was issued with this licence" : "limited to " + Count(openings.Value) + " openings";

        /// <summary>
        /// Invariant culture keeps numbers free of locale grouping separators, so 1200 always reads
        /// "1200" whatever the machine's settings.
        /// </summary>
        private static string Count(int value) => value.ToString(CultureInfo.InvariantCulture);

        //  The date only: an expiry clock races the very run being measured.
        private static string Day(DateTimeOffset? moment) =>
            moment == null ? "—" : moment.Value.UtcDateTime.ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
    }
}
