using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// Every candidate weighed for one opening, ranked, with the one that covers it (if any) and the
    /// systems the project's policy withheld.
    /// </summary>
    public sealed class MatchOutcome {
        /// <param name="best">The best-ranked clear candidate, or null when none is clear.</param>
        /// <param name="candidates">Every candidate evaluated, best-ranked first; null is read as none.</param>
        /// <param name="consideredCount">How many systems were examined.</param>
        /// <param name="excluded">Systems withheld before matching; null is read as none.</param>
        public MatchOutcome(
            CandidateMatch? best,
            IReadOnlyList<CandidateMatch>? candidates,
            int consideredCount,
            IReadOnlyList<ExcludedCandidate>? excluded = null) {
            if (consideredCount < 0) throw new ArgumentOutOfRangeException(nameof(consideredCount), "A count cannot be negative.");

            Best = best;
            Candidates = candidates ?? Array.Empty<CandidateMatch>();
            ConsideredCount = consideredCount;
            Excluded = excluded ?? Array.Empty<ExcludedCandidate>();
        }

        /// <summary>The best-ranked candidate that covers the opening, or null when none does.</summary>
        public CandidateMatch? Best { get; }

        /// <summary>Every candidate evaluated, best-ranked first. Never null.</summary>
        public IReadOnlyList<CandidateMatch> Candidates { get; }

        /// <summary>How many systems were examined.</summary>
        public int ConsideredCount { get; }

        /// <summary>Systems the project's policy withheld before matching. Never null.</summary>
        public IReadOnlyList<ExcludedCandidate> Excluded { get; }

        /// <summary>The other clear candidates: systems that also cover the opening, in rank order.</summary>
        public IEnumerable<CandidateMatch> AlsoCover {
            get {
                foreach (var candidate in Candidates) {
                    if (candidate != null && candidate.IsClear && !ReferenceEquals(candidate, Best)) yield return candidate;
                }
            }
        }

        /// <summary>
        /// The closest candidates that do not cover the opening, best-ranked first, at most
        /// <paramref name="count"/> of them.
        /// </summary>
        public IReadOnlyList<CandidateMatch> NearMisses(int count) {
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count), "A count cannot be negative.");

            var misses = new List<CandidateMatch>(Math.Min(count, Candidates.Count));
            foreach (var candidate in Candidates) {
                if (misses.Count == count) break;
                if (candidate != null && !candidate.IsClear) misses.Add(candidate);
            }
            return misses;
        }
    }
}
