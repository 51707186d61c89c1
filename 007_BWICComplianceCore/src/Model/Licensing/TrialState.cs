using System;

namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>
    /// Where a trial stands: its status, its dates, the Scan Model runs used and left, and the
    /// openings an export may carry.
    /// </summary>
    public sealed class TrialState {
        /// <summary>Creates a trial's position.</summary>
        /// <param name="status">The trial's status.</param>
        /// <param name="startsUtc">When it started, or null when not stated.</param>
        /// <param name="expiresUtc">When it ends, or null when not stated.</param>
        /// <param name="daysRemaining">Whole days left, or null when it has no end date.</param>
        /// <param name="checksUsed">Scan Model runs used so far.</param>
        /// <param name="maxChecks">Scan Model runs allowed, or null when not metered.</param>
        /// <param name="maxOpeningsPerExport">Openings one export may carry, or null when not capped.</param>
        public TrialState(
            TrialStatus status,
            DateTimeOffset? startsUtc,
            DateTimeOffset? expiresUtc,
            int? daysRemaining,
            int checksUsed,
            int? maxChecks,
            int? maxOpeningsPerExport) {
            Status = status;
            StartsUtc = startsUtc;
            ExpiresUtc = expiresUtc;
            DaysRemaining = daysRemaining.HasValue && daysRemaining.Value < 0 ? 0 : daysRemaining;
            ChecksUsed = checksUsed < 0 ? 0 : checksUsed;
            MaxChecks = maxChecks;
            MaxOpeningsPerExport = maxOpeningsPerExport;
        }

        /// <summary>The trial's status.</summary>
        public TrialStatus Status { get; }

        /// <summary>When it started, or null when not stated.</summary>
        public DateTimeOffset? StartsUtc { get; }

        /// <summary>When it ends, or null when not stated.</summary>
        public DateTimeOffset? ExpiresUtc { get; }

        /// <summary>Whole days left, or null when it has no end date.</summary>
        public int? DaysRemaining { get; }

        /// <summary>Scan Model runs used so far.</summary>
        public int ChecksUsed { get; }

        /// <summary>Scan Model runs allowed, or null when not metered.</summary>
        public int? MaxChecks { get; }

        /// <summary>Scan Model runs left, never below zero; null when not metered.</summary>
        public int? ChecksRemaining => MaxChecks.HasValue ? Math.Max(0, MaxChecks.Value - ChecksUsed) : (int?)null;

        /// <summary>Openings one export may carry, or null when not capped.</summary>
        public int? MaxOpeningsPerExport { get; }

        /// <summary>Whether the trial is over, by time or by runs used.</summary>
        public bool HasEnded => Status == TrialStatus.Expired || Status == TrialStatus.CheckLimitReached;
    }
}
